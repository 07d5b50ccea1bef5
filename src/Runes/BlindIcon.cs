/*
 * Shows a crossed-out eye icon beside an enemy's health bar while it is blind, using the
 * creature's ZDO to pass the state from its owner to every player's HUD. The owner calls SyncState
 * on each AI update to store a bool under ZdoKey. The EnemyHud postfix reads that bool for each
 * displayed creature, creates the icon under the slow health bar when first needed, lays it out
 * and hides the alert and awareness markers. The sprite is loaded once, either from an embedded
 * PNG or drawn as a 64×64 texture, and then cached.
 */
using HarmonyLib;
using RunasDeYggdrasil.Items;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// Ícone de olho riscado à esquerda da barra de vida do inimigo cego. O dono da criatura grava
    /// a cegueira no ZDO; o HUD de cada jogador a lê dali.
    /// </summary>
    internal static class BlindIcon
    {
        /// <summary>
        /// This is the key of the networked blindness flag, separate from the status effect's hash
        /// in BlindEffect.
        /// </summary>
        public static readonly int ZdoKey = ("RdY_Cego").GetStableHashCode();
        /// <summary>
        /// Bars are searched for a child with this name, and an icon is created only when that
        /// search fails, so this code adds one icon per bar.
        /// </summary>
        private const string IconName = "RdY_BlindIcon";

        /// <summary>
        /// Filled on the first Sprite() call and shared by every icon afterwards.
        /// </summary>
        private static Sprite _sprite;

        /// <summary>Largura do olho em relação ao tamanho do ícone.</summary>
        private const float EyeWidthRatio = 0.78f;

        /// <summary>Grava a cegueira no ZDO da criatura, só quando ela muda.</summary>
        public static void SyncState(Character character, bool blind)
        {
            // Skips the write when the stored value already matches, so the per-update call
            // changes the ZDO only when blindness begins or ends.
            ZDO zdo = character?.m_nview?.GetZDO();
            if (zdo == null || zdo.GetBool(ZdoKey) == blind)
            {
                return;
            }

            zdo.Set(ZdoKey, blind);
        }

        private static bool IsBlind(Character character)
        {
            // Reads the networked flag instead of the status effect, so every client can see it. A
            // missing view or ZDO counts as not blind.
            ZDO zdo = character?.m_nview?.GetZDO();
            return zdo != null && zdo.GetBool(ZdoKey, false);
        }

        /// <summary>Cria o ícone como filho da barra, ancorado na sua borda esquerda.</summary>
        private static RectTransform CreateIcon(RectTransform bar)
        {
            var go = new GameObject(IconName, typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)go.transform;
            rect.SetParent(bar, false);
            // Both anchors sit at the bar's left edge at mid-height, so anchoredPosition in Layout
            // is measured from that point.
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 0.5f);   // borda esquerda da barra
            rect.pivot = new Vector2(0.5f, 0.5f);

            Image image = go.GetComponent<Image>();
            image.sprite = Sprite();
            image.preserveAspect = true;
            // The icon is decorative and does not receive pointer raycasts.
            image.raycastTarget = false;
            return rect;
        }

        /// <summary>O ícone tem o dobro da altura da barra e fica à esquerda dela, afastado pela largura do olho.</summary>
        private static void Layout(RectTransform icon, RectTransform bar)
        {
            // Example: a bar 10 units high gives a 20×20 icon. The eye is 20 × 0.78 = 15.6 wide,
            // and the two half-widths added together put the icon's centre 15.6 units left of the
            // bar's edge. Bars under 4 units high still get the 8-unit minimum.
            float size = Mathf.Max(8f, bar.rect.height * 2f);

            float halfEye = size * EyeWidthRatio * 0.5f;
            icon.sizeDelta = new Vector2(size, size);
            icon.anchoredPosition = new Vector2(-(halfEye + size * EyeWidthRatio * 0.5f), 0f);
        }

        private static Sprite Sprite()
        {
            if (_sprite != null)
            {
                return _sprite;
            }

            // DrawFallback is used when the embedded resource yields null.
            _sprite = LoadEmbedded("RunasDeYggdrasil.icones.cegueira.png") ?? DrawFallback();
            return _sprite;
        }

        private static Sprite LoadEmbedded(string resource)
        {
            return EmbeddedSprites.Load(resource);
        }

        /// <summary>Ícone desenhado quando o PNG não vem embutido: olho riscado na diagonal, com sombra escura em volta.</summary>
        private static Sprite DrawFallback()
        {
            // Builds a mask from pixel centres measured around (32, 32). It combines an almond
            // outline, whose half-height is 13 at the centre and falls to 0 at ±25 and which is
            // drawn 2.4 px to either side; a round pupil of radius 9; and a diagonal slash. Pixels
            // within 4.6 of the slash are cut out of the eye and those within 2.6 are filled,
            // which leaves a 2 px gap along each side of the stroke.
            var color = new Color(1f, 0.83f, 0.12f, 1f);
            var mask = new bool[64, 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    float rx = p.x - 32f;
                    float ry = p.y - 32f;
                    bool inLens = false;
                    if (Mathf.Abs(rx) <= 25f)
                    {
                        float limit = 13f * (1f - (rx / 25f) * (rx / 25f));
                        inLens = Mathf.Abs(Mathf.Abs(ry) - limit) <= 2.4f;
                    }

                    bool inBody = rx * rx + ry * ry <= 9f * 9f;
                    float diagonal = SegmentDistance(p, new Vector2(15f, 12f), new Vector2(49f, 52f));
                    bool slash = diagonal <= 4.6f;
                    bool carve = diagonal <= 2.6f;
                    mask[x, y] = carve || (inLens || inBody) && !slash;
                }
            }
            var texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    if (mask[x, y])
                    {
                        texture.SetPixel(x, y, color);
                    }
                    else
                    {
                        // Pixels outside the mask get a black halo whose alpha falls with distance
                        // to the nearest mask pixel: 0.65 at distance 1, 0.325 at 2 and 0 at 3.
                        // Farther pixels stay transparent.
                        float distance = NearestMask(mask, x, y, 3);
                        float shade = distance <= 3f ? Mathf.Lerp(0.65f, 0f, (distance - 1f) / 2f) : 0f;
                        texture.SetPixel(x, y, new Color(0f, 0f, 0f, Mathf.Clamp01(shade)));
                    }
                }
            }
            texture.Apply();
            return UnityEngine.Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100);
        }

        /// <summary>
        /// Checks the (2·radius+1)² square around the pixel. It returns float.MaxValue when no mask
        /// pixel lies inside that square, and the caller treats that as no shade.
        /// </summary>
        private static float NearestMask(bool[,] mask, int x, int y, int radius)
        {
            float nearest = float.MaxValue;
            int w = mask.GetLength(0);
            int h = mask.GetLength(1);
            for (int dy = -radius; dy <= radius; dy++)
            {
                for (int dx = -radius; dx <= radius; dx++)
                {
                    int nx = x + dx;
                    int ny = y + dy;
                    if (nx >= 0 && ny >= 0 && nx < w && ny < h && mask[nx, ny])
                    {
                        float d = Mathf.Sqrt(dx * dx + dy * dy);
                        if (d < nearest)
                        {
                            nearest = d;
                        }
                    }
                }
            }

            return nearest;
        }

        private static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            // Projects p onto the line through a and b and clamps the parameter to [0, 1], so
            // points beyond either end are measured to that endpoint.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
            return Vector2.Distance(p, a + ab * t);
        }

        /// <summary>HUD de criatura: ícone de cegueira à esquerda da barra de vida, escondendo os avisos de alerta.</summary>
        [HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.UpdateHuds))]
        private static class EnemyHudPatch
        {
            /// <summary>
            /// Runs after every HUD update and visits each displayed creature; entries without a
            /// slow health bar are skipped.
            /// </summary>
            private static void Postfix(EnemyHud __instance)
            {
                foreach (System.Collections.Generic.KeyValuePair<Character, EnemyHud.HudData> pair in __instance.m_huds)
                {
                    EnemyHud.HudData hudData = pair.Value;
                    RectTransform bar = hudData?.m_healthSlow != null
                        ? hudData.m_healthSlow.transform as RectTransform : null;
                    if (bar == null)
                    {
                        continue;
                    }

                    var icon = bar.Find(IconName) as RectTransform;
                    bool blind = IsBlind(pair.Key);
                    if (!blind)
                    {
                        // The active state is changed only when it differs, here and when showing
                        // the icon below.
                        if (icon != null && icon.gameObject.activeSelf)
                        {
                            icon.gameObject.SetActive(false);
                        }

                        continue;
                    }

                    if (icon == null)
                    {
                        icon = CreateIcon(bar);
                    }

                    // Layout runs on every update rather than only at creation, so the icon
                    // follows changes in bar height. The alert and awareness markers are hidden
                    // again on each update while the creature is blind.
                    Layout(icon, bar);
                    hudData.m_alerted?.gameObject.SetActive(false);
                    hudData.m_aware?.gameObject.SetActive(false);
                    if (!icon.gameObject.activeSelf)
                    {
                        icon.gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}
