// Stands in for the game's AudioMan: holds the mixers sounds are routed through (no sound is played here).
using UnityEngine;
using UnityEngine.Audio;

public partial class AudioMan : MonoBehaviour
{
    private static AudioMan m_instance;

    public static AudioMan instance => m_instance;

    public AudioMixer m_masterMixer;
    public AudioMixerGroup m_guiMixer;

    public void Awake()
    {
        m_instance = this;
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }
}
