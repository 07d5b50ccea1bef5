// Stand-in for Unity's Mask and RectMask2D: children outside the rectangle are clipped (here: not hit by pointer rays).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public bool showMaskGraphic
        {
            get => m_ShowMaskGraphic;
            set => m_ShowMaskGraphic = value;
        }
    }

    public partial class RectMask2D : UIBehaviour
    {
    }
}
