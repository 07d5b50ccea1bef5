// Stands in for the game's CameraEffects: the camera's post-processing settings.
using UnityEngine;
using UnityEngine.PostProcessing;

public partial class CameraEffects : MonoBehaviour
{
    private static CameraEffects m_instance;

    public static CameraEffects instance => m_instance;

    public PostProcessingBehaviour m_postProcessing;

    public void Awake()
    {
        m_instance = this;
        if (m_postProcessing == null) m_postProcessing = GetComponent<PostProcessingBehaviour>();
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }
}
