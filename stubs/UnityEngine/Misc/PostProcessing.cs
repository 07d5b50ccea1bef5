// Stand-in for the post-processing stack (UnityEngine.PostProcessing): a camera behaviour with a profile whose colour
// grading settings are kept as set; nothing is drawn.
using System;

namespace UnityEngine.PostProcessing
{
    public partial class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public partial class PostProcessingProfile : ScriptableObject
    {
        public ColorGradingModel colorGrading = new ColorGradingModel();
    }

    [Serializable]
    public partial class ColorGradingModel
    {
        [Serializable]
        public struct BasicSettings
        {
            public float postExposure;
            public float temperature;
            public float saturation;
            public float contrast;
        }

        [Serializable]
        public partial struct Settings
        {
            public BasicSettings basic;
        }

        [SerializeField] private bool m_Enabled;
        [SerializeField] private Settings m_Settings = new Settings { basic = new BasicSettings { saturation = 1f, contrast = 1f } };

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Settings settings { get => m_Settings; set => m_Settings = value; }
    }
}
