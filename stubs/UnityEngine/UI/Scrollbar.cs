// Stand-in for Unity's Scrollbar: a selectable bar with its handle.
namespace UnityEngine.UI
{
    public partial class Scrollbar : Selectable
    {
        [SerializeField] private RectTransform m_HandleRect;

        public RectTransform handleRect
        {
            get => m_HandleRect;
            set => m_HandleRect = value;
        }
    }
}
