// Stand-in for the game's effect list (EffectList): effect prefabs made at a place when the effect plays, gone after a while.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class EffectList
{
    [Serializable]
    public partial class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;

        /// <summary>Whether the effect follows the parent it was made under.</summary>
        public bool m_attach;

        public bool m_scale;
    }

    /// <summary>Seconds an effect object stays before it is removed.</summary>
    public const float c_lifetime = 10f;

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public bool HasEffects()
    {
        if (m_effectPrefabs == null) return false;
        foreach (EffectData e in m_effectPrefabs)
            if (e != null && e.m_enabled && e.m_prefab != null) return true;
        return false;
    }

    /// <summary>Makes every enabled effect at the place (of the variant asked, when it has one); returns what was made.</summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID owner = default)
    {
        var made = new List<GameObject>();
        if (m_effectPrefabs == null) return made.ToArray();
        foreach (EffectData e in m_effectPrefabs)
        {
            if (e == null || !e.m_enabled || e.m_prefab == null) continue;
            if (variant >= 0 && e.m_variant >= 0 && e.m_variant != variant) continue;
            bool saved = ZNetView.m_forceDisableInit;
            ZNetView.m_forceDisableInit = true;
            GameObject go;
            try { go = UnityEngine.Object.Instantiate(e.m_prefab, basePos, baseRot); }
            finally { ZNetView.m_forceDisableInit = saved; }
            if (e.m_attach && baseParent != null) go.transform.SetParent(baseParent, true);
            if (e.m_scale && scale != 1f) go.transform.localScale *= scale;
            UnityEngine.Object.Destroy(go, c_lifetime);
            made.Add(go);
        }
        return made.ToArray();
    }
}
