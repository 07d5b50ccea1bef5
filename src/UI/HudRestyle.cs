using HarmonyLib;
using TMPro;
using UnityEngine;

namespace RunasDeYggdrasil.UI
{
    internal static class HudRestyle
    {
        /// <summary>
        /// Ceiling given to every requirement name's auto-size, replacing whatever maximum it had
        /// before.
        /// </summary>
        private const float NameSize = 10.5f;

        // Com auto-size encolhe o teto (o tamanho proprio nao passa disto); sem ele, o tamanho fixo.
        private static void Shrink(TMP_Text text, float factor)
        {
            if (text == null)
            {
                return;
            }
            if (text.enableAutoSizing)
            {
                text.fontSizeMax *= factor;
            }
            else
            {
                text.fontSize *= factor;
            }
        }

        private static void Body(TMP_Text text)
        {
            if (text != null)
            {
                text.font = ModFonts.Get("Roboto.ttf", text.font);
            }
        }

        // O titulo da construcao recebe a fonte de titulos; a descricao e os requisitos, a do corpo.
        // O nome do requisito passa a usar auto-size com teto igual ao da quantidade.
        [HarmonyPatch(typeof(Hud), nameof(Hud.Awake))]
        private static class AwakePatch
        {
            private static void Postfix(Hud __instance)
            {
                // An exception escaping a postfix would reach Hud.Awake; here it is logged, and
                // only the remaining restyle steps are skipped.
                try
                {
                    InventoryRestyle.TitleFont(__instance.m_buildSelection);
                    // A descricao da construcao vira o corpo que o resto da experiencia usa (Roboto).
                    Body(__instance.m_pieceDescription);
                    // Scales the size the Hud already has, so 20pt becomes 17pt; with auto-size
                    // on, only the ceiling drops.
                    Shrink(__instance.m_pieceDescription, 0.85f);
                    foreach (GameObject itemRoot in __instance.m_requirementItems)
                    {
                        if (itemRoot == null)
                        {
                            continue;
                        }
                        TMP_Text name = itemRoot.transform.Find("res_name")?.GetComponent<TMP_Text>();
                        // Body ignores null, so the amount below is still restyled when the name
                        // is missing.
                        Body(name);
                        Body(itemRoot.transform.Find("res_amount")?.GetComponent<TMP_Text>());
                        if (name == null)
                        {
                            continue;
                        }

                        // Only text without auto-size gets a new floor; an existing fontSizeMin is
                        // kept.
                        if (!name.enableAutoSizing)
                        {
                            // Piso de 8f (ou o tamanho atual, se menor): nomes de muitas letras encolhem.
                            name.fontSizeMin = Mathf.Min(8f, name.fontSize);
                            name.enableAutoSizing = true;
                        }
                        // O teto limita o nome; o auto-size encolhe o texto em vez de truncar.
                        name.fontSizeMax = NameSize;
                    }
                }
                catch (System.Exception e)
                {
                    Jotunn.Logger.LogWarning($"Fontes do painel de construção: {e.Message}");
                }
            }
        }
    }
}
