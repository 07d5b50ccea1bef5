// Stand-in for Unity's AudioSource, AudioClip (with its PCM reader and position callbacks), AudioMixer and
// AudioMixerGroup: clips hold their samples and sources their settings and playing state; nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed partial class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        private float[] m_data = Array.Empty<float>();
        private int m_samples;
        private int m_channels;
        private int m_frequency;
        private bool m_stream;
        [NonSerialized] private PCMReaderCallback m_reader;
        [NonSerialized] private PCMSetPositionCallback m_setPosition;

        private AudioClip() { }

        /// <summary>A clip of <paramref name="lengthSamples"/> samples per channel. A clip that is not streamed asks the
        /// reader for all its samples at once, from position 0; a streamed one would ask while playing, which never
        /// happens here.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
            PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            var clip = new AudioClip
            {
                name = name,
                m_samples = lengthSamples,
                m_channels = channels,
                m_frequency = frequency,
                m_stream = stream,
                m_reader = pcmreadercallback,
                m_setPosition = pcmsetpositioncallback,
                m_data = new float[lengthSamples * channels]
            };
            if (!stream && pcmreadercallback != null)
            {
                pcmsetpositioncallback?.Invoke(0);
                const int chunk = 4096;
                for (int at = 0; at < clip.m_data.Length; at += chunk)
                {
                    var part = new float[Math.Min(chunk, clip.m_data.Length - at)];
                    pcmreadercallback(part);
                    Array.Copy(part, 0, clip.m_data, at, part.Length);
                }
            }
            return clip;
        }

        /// <summary>Seconds.</summary>
        public float length => m_frequency > 0 ? (float)m_samples / m_frequency : 0f;
        public int channels => m_channels;
    }

    public sealed partial class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        private float m_Pitch = 1f;
        private bool m_Loop;
        private bool m_PlayOnAwake = true;
        private float m_SpatialBlend;
        private float m_MinDistance = 1f;
        private float m_MaxDistance = 500f;
        private AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        private AudioMixerGroup m_OutputAudioMixerGroup;
        [NonSerialized] private bool m_playing;
        [NonSerialized] private float m_startedAt;
        [NonSerialized] private float m_oneShotsUntil = float.MinValue;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public float minDistance { get => m_MinDistance; set => m_MinDistance = Mathf.Max(0f, value); }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = Mathf.Max(m_MinDistance, value); }
        public AudioRolloffMode rolloffMode { get => m_RolloffMode; set => m_RolloffMode = value; }
        public AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }

        public void Play()
        {
            m_playing = m_Clip != null;
            m_startedAt = Time.time;
        }

        /// <summary>
        /// Unlike Unity, where PlayOneShot plays the clip with its volume scaled by volumeScale,
        /// this stub ignores volumeScale and plays nothing. It only pushes forward the time until
        /// which one-shots count as sounding, by the clip's length divided by the pitch's magnitude
        /// (floored at 0.01). For example, a 2-second clip at pitch 1 started at 10 s runs to 12 s,
        /// unless an earlier one-shot ends later.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            m_oneShotsUntil = Mathf.Max(m_oneShotsUntil, Time.time + clip.length / Mathf.Max(0.01f, Mathf.Abs(m_Pitch)));
        }

        internal override void RunAwakeAndEnable()
        {
            bool wasEnabled = m_enableCalled;
            base.RunAwakeAndEnable();
            if (!wasEnabled && m_enableCalled && m_PlayOnAwake && m_Clip != null) Play();
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer: named groups sounds are routed to.</summary>
    public partial class AudioMixer : Object
    {
        private List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        private AudioMixer() { }

        /// <summary>The groups whose path contains <paramref name="subPath"/>.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup g in m_groups)
                if (string.IsNullOrEmpty(subPath) || g.m_path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0) found.Add(g);
            return found.ToArray();
        }
    }

    public partial class AudioMixerGroup : Object
    {
        internal string m_path;

        private AudioMixerGroup() { }
    }
}
