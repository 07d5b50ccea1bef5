// Stand-in for Unity's Sprite: a rectangle of a texture with its pivot, pixels per unit and border.
using System;

namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public sealed partial class Sprite : Object
    {
        private Texture2D m_texture;
        private Rect m_rect;
        private Vector2 m_pivot;
        private float m_pixelsPerUnit = 100f;
        private Vector4 m_border;
        private SpriteMeshType m_meshType;

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);

        /// <summary>A sprite over <paramref name="rect"/> of the texture; <paramref name="pivot"/> is relative (0..1) to the rect.
        /// Null (with an error, as Unity does) when the rect does not fit in the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            if (rect.x < 0f || rect.y < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            if (pixelsPerUnit <= 0f)
            {
                Debug.LogError("Could not create sprite because pixelsPerUnit is not positive.");
                return null;
            }
            return new Sprite
            {
                m_texture = texture,
                m_rect = rect,
                m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_pixelsPerUnit = pixelsPerUnit,
                m_border = border,
                m_meshType = meshType
            };
        }

        public Texture2D texture => m_texture;

        public Rect rect => m_rect;

        /// <summary>Where the sprite sits in its texture (the whole rect: sprites are not packed here).</summary>
        public Rect textureRect => m_rect;

        public float pixelsPerUnit => m_pixelsPerUnit;

        /// <summary>Left, bottom, right, top border in pixels (for sliced drawing).</summary>
        public Vector4 border => m_border;

        /// <summary>The sprite's extent in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_rect.size / m_pixelsPerUnit;
                Vector2 center = (m_rect.size * 0.5f - m_pivot) / m_pixelsPerUnit;
                return new Bounds(center, size);
            }
        }
    }
}
