// Stand-in for Unity's Animator: it keeps its parameters (triggers, bools, floats, integers) and speed; with no
// animation controller here it never changes state, so its state info stays empty.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>What an animator layer is playing: nothing here (no state, no length).</summary>
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal float m_Length;

        public int fullPathHash => m_FullPath;
        public float length => m_Length;
    }

    public partial class Animator : Behaviour
    {
        [Serializable]
        internal sealed class Parameters
        {
            public HashSet<int> Triggers = new HashSet<int>();
        }

        private float m_Speed = 1f;
        [NonSerialized] private Parameters m_params = new Parameters();

        /// <summary>The hash Unity gives names: the CRC-32 of the UTF-8 text.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public float speed { get => m_Speed; set => m_Speed = value; }

        // A trigger stays set until reset: no state machine consumes it here.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_params.Triggers.Add(id);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        /// <summary>Never: there are no transitions without a controller.</summary>
        public bool IsInTransition(int layerIndex) => false;
    }
}
