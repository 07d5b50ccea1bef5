using System.Linq;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Feixe vertical de luz sobre o item caído no mundo: núcleo fino + halo largo,
    /// ambos se dissolvendo até a ponta, com uma luz pontual da cor na base que tremula devagar.
    /// A cor do feixe é a do item, em plena saturação.
    /// </summary>
    internal class LootBeam : MonoBehaviour
    {
        public Color m_color = Color.white;
        public float m_height = 1.6f;            // metros acima da posição do item
        public float m_lightRange = 4.5f;
        public float m_lightIntensity = 1.8f;    // intensidade base da luz da cor

        private LineRenderer _core;
        private LineRenderer _halo;
        private Light _light;
        private Transform _lightTransform;
        private Color _vivid;

        private static Material _material;

        private void Start()
        {
            ZNetView nview = GetComponent<ZNetView>();
            // Without a ZNetView the beam is still built; only an instance whose ZNetView is
            // invalid turns itself off, which also stops LateUpdate.
            if (nview != null && !nview.IsValid()) { enabled = false; return; }   // instâncias de exemplo

            _vivid = Saturated(m_color);
            // Width grows with beam height: at 3.2 m the halo base is 0.32 + 0.096 = 0.416 and the
            // core base is 0.06 + 0.0192 = 0.0792.
            _halo = CreateLine("RdY_LootBeamHalo", 0.32f + m_height * 0.03f, 0.06f, 0.35f);   // halo largo
            _core = CreateLine("RdY_LootBeamCore", 0.06f + m_height * 0.006f, 0.01f, 0.9f);   // núcleo fino

            // Luz pontual da cor, sem sombras.
            GameObject glow = new GameObject("RdY_LootGlow");
            glow.transform.SetParent(transform, false);
            _lightTransform = glow.transform;
            _light = glow.AddComponent<Light>();
            _light.type = LightType.Point;
            _light.color = _vivid;
            _light.range = m_lightRange;
            _light.intensity = m_lightIntensity;
            _light.shadows = LightShadows.None;
        }

        private void OnDestroy()
        {
            // The null checks cover the case where Start returned early and never created these
            // objects.
            if (_core != null) Destroy(_core.gameObject);
            if (_halo != null) Destroy(_halo.gameObject);
            if (_lightTransform != null) Destroy(_lightTransform.gameObject);
        }

        private LineRenderer CreateLine(string name, float baseWidth, float topWidth, float strength)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);

            LineRenderer lr = go.AddComponent<LineRenderer>();
            // The points are in world space, so LateUpdate must rewrite both ends every frame for
            // the beam to follow the item.
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.material = BeamMaterial();
            lr.textureMode = LineTextureMode.Stretch;
            lr.alignment = LineAlignment.View;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;

            // Key 0 is the item end (position 0) and key 1 is the tip, so the beam narrows as it
            // rises.
            lr.widthCurve = new AnimationCurve(
                new Keyframe(0f, baseWidth),
                new Keyframe(1f, topWidth));

            Gradient grad = new Gradient();
            grad.SetKeys(
                new[]
                {
                    new GradientColorKey(_vivid * strength, 0f),              // base — onde está o item, vivido
                    new GradientColorKey(_vivid * strength * 0.55f, 0.45f),   // corpo
                    new GradientColorKey(Color.black, 1f)                     // pontinha — preta
                },
                new[]
                {
                    new GradientAlphaKey(strength, 0f),
                    new GradientAlphaKey(0f, 1f)                              // pontinha morre no ar
                });
            lr.colorGradient = grad;
            return lr;
        }

        private void LateUpdate()
        {
            if (_core == null) return;             // Start ainda não criou as linhas
            Vector3 from = transform.position;    // posição do item
            Vector3 to = from + Vector3.up * m_height;

            _core.SetPosition(0, from);
            _core.SetPosition(1, to);
            _halo.SetPosition(0, from);
            _halo.SetPosition(1, to);

            // A luz acompanha a base; tremula devagar para a coluna parecer viva.
            _lightTransform.position = from + Vector3.up * 0.6f;
            // Sine in [-1, 1] swings the default 1.8 between 1.5 and 2.1, with a period of about
            // 2.9 s.
            float flicker = Mathf.Sin(Time.time * 2.2f);
            _light.intensity = m_lightIntensity + flicker * 0.3f;
        }

        /// <summary>Leva a cor à plena saturação e brilho (HSV), mantendo só o matiz.</summary>
        private static Color Saturated(Color color)
        {
            // Saturation and value are discarded, so grey, white or black input gives hue 0 and
            // comes out pure red.
            Color.RGBToHSV(color, out float h, out float s, out float v);
            return Color.HSVToRGB(h, 1f, 1f);
        }

        /// <summary>Material aditivo compartilhado, com uma textura de borda macia gerada em código.</summary>
        private static Material BeamMaterial()
        {
            // One material is shared by every beam and is never destroyed.
            if (_material != null) return _material;

            Shader shader = FindAdditiveShader();
            _material = new Material(shader) { mainTexture = SoftEdgeTexture() };

            if (_material.HasProperty("_TintColor"))
                _material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));

            Jotunn.Logger.LogInfo($"Feixe dos itens usando o shader '{shader.name}'.");
            return _material;
        }

        private static Shader FindAdditiveShader()
        {
            string[] known = {
                "Legacy Shaders/Particles/Additive",
                "Particles/Additive",
                "Mobile/Particles/Additive"
            };
            foreach (string name in known)
            {
                Shader s = Shader.Find(name);
                if (s != null) return s;
            }
            Shader found = Resources.FindObjectsOfTypeAll<Shader>()
                .FirstOrDefault(s => s.name.Contains("Particles") && s.name.Contains("Additive"));
            // This last fallback is alpha-blended, not additive, so the black tip would show.
            return found != null ? found : Shader.Find("Sprites/Default");
        }

        /// <summary>Faixa 4×64 (ao longo × através): borda transparente, nervura branca ao centro. A cor vem do gradiente da linha.</summary>
        private static Texture2D SoftEdgeTexture()
        {
            const int length = 64;
            // Width 4 runs along the line and height 64 runs across it, matching Stretch mode.
            // Clamp keeps one edge from bleeding into the other.
            Texture2D tex = new Texture2D(4, length, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            for (int y = 0; y < length; y++)
            {
                // For example, y = 0 gives -0.492 and y = 63 gives 0.492.
                float across = (y + 0.5f) / length - 0.5f;        // -0.5 (borda) .. 0.5 (outra borda)
                // Alpha is 1 at the centre, about 0.61 at ±0.16 and about 0.009 at the edges.
                float core = Mathf.Exp(-(across * across) / 0.0512f); // sino: nervura firme e borda sem aresta
                for (int x = 0; x < 4; x++)
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, core));
            }
            tex.Apply();
            return tex;
        }
    }
}
