/*
 * Saves and loads where a rune sits on an item, one text entry per socket in the item's
 * m_customData dictionary. Set writes ten numbers (position, normal, up vector, size) joined by
 * ';' in invariant culture. TryGet parses them back with the same culture and checks them.
 * Signature returns the stored text unchanged.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    // Lugar de uma runa no item: ponto + normal + orientação vertical + tamanho,
    // guardados em m_customData por engaste (RdY.Lugar.<i>).
    internal struct RunePlacement
    {
        public Vector3 Pos;
        public Vector3 Normal;
        public Vector3 Up;
        public float Size;

        private const string KeyPrefix = "RdY.Lugar.";
        public const float DefaultSize = 0.25f;
        public const float MinSize = 0.1f;
        public const float MaxSize = 0.4f;

        /// <summary>
        /// Fails if the key is missing, if there are fewer than ten fields, or if any field is not
        /// a float; fields past the tenth are ignored. Size is clamped to 0.1–0.4.
        /// </summary>
        public static bool TryGet(ItemDrop.ItemData item, int socket, out RunePlacement placement)
        {
            placement = default;
            if (item?.m_customData == null ||
                !item.m_customData.TryGetValue(KeyPrefix + socket, out var raw))
                return false;
            var parts = raw.Split(';');
            if (parts.Length < 10) return false;
            var v = new float[10];
            for (int i = 0; i < 10; i++)
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return false;
            placement = new RunePlacement
            {
                Pos = new Vector3(v[0], v[1], v[2]),
                Normal = new Vector3(v[3], v[4], v[5]).normalized,
                Up = new Vector3(v[6], v[7], v[8]).normalized,
                Size = Mathf.Clamp(v[9], MinSize, MaxSize)
            };
            // A zero vector normalizes to zero length, so this rejects a stored normal or up
            // vector of zero. placement is still filled in when false is returned.
            return placement.Normal.sqrMagnitude > 0.5f && placement.Up.sqrMagnitude > 0.5f;
        }

        public static void Set(ItemDrop.ItemData item, int socket, RunePlacement p)
        {
            if (item == null) return;
            item.m_customData ??= new Dictionary<string, string>();
            // Keeps at most five decimals, so a loaded value can differ from the saved one by
            // rounding. Invariant culture matches the parse in TryGet.
            string F(float v) => v.ToString("0.#####", CultureInfo.InvariantCulture);
            item.m_customData[KeyPrefix + socket] = string.Join(";",
                F(p.Pos.x), F(p.Pos.y), F(p.Pos.z),
                F(p.Normal.x), F(p.Normal.y), F(p.Normal.z),
                F(p.Up.x), F(p.Up.y), F(p.Up.z),
                F(p.Size));
        }

        // Texto guardado do lugar de um engaste; vazio se não houver.
        public static string Signature(ItemDrop.ItemData item, int socket)
        {
            return item?.m_customData != null &&
                   item.m_customData.TryGetValue(KeyPrefix + socket, out var raw)
                ? raw
                : "";
        }
    }
}
