// Stand-in for Unity's Gradient, GradientColorKey, GradientAlphaKey, AnimationCurve and Keyframe: keys are kept and
// evaluated as Unity does (colours blended between keys, curves as Hermite splines through their keyframes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>Colour and alpha keys over 0..1; white and opaque until keys are set.</summary>
    [Serializable]
    public partial class Gradient
    {
        private GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            if (colorKeys != null)
            {
                m_colorKeys = (GradientColorKey[])colorKeys.Clone();
                Array.Sort(m_colorKeys, (a, b) => a.time.CompareTo(b.time));
            }
            if (alphaKeys != null)
            {
                m_alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
                Array.Sort(m_alphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>A curve through keyframes, evaluated as a Hermite spline using each key's tangents; flat outside its keys.</summary>
    [Serializable]
    public partial class AnimationCurve
    {
        private List<Keyframe> m_keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null) m_keys.AddRange(keys);
            m_keys.Sort((a, b) => a.time.CompareTo(b.time));
        }

        public AnimationCurve() { }

        public Keyframe[] keys
        {
            get => m_keys.ToArray();
            set
            {
                m_keys = new List<Keyframe>(value ?? Array.Empty<Keyframe>());
                m_keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }
}
