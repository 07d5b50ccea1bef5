using HarmonyLib;
using UnityEngine;

namespace RunasDeYggdrasil.Base
{
    /// <summary>
    /// Mostra, sem o martelo, o alcance de cada bancada de trabalho (o que delimita a base) e o
    /// raio das construções que produzem sozinhas.
    /// </summary>
    internal static class WorkbenchAreas
    {
        private const string ProductionMarker = "RdY_RaioProducao";
        /// <summary>
        /// Global switch, also read by the HideMarker and Start patches.
        /// </summary>
        public static bool Visible;

        public static void Toggle()
        {
            // Flipped first, so Apply and ApplyProduction read the new state.
            Visible = !Visible;
            foreach (CraftingStation s in CraftingStation.m_allStations)
            {
                if (s != null && s.m_name == "$piece_workbench")
                {
                    Apply(s);
                }
            }

            foreach (Smelter smelter in Object.FindObjectsOfType<Smelter>())
            {
                ApplyProduction(smelter);
            }
        }

        /// <summary>
        /// O raio de uma construção que produz sozinha. Vale só com a produção automática ligada —
        /// sem ela a construção não faz nada por conta própria, e não há por que marcar o que não vai usar.
        /// </summary>
        public static void ApplyProduction(Smelter smelter)
        {
            if (smelter == null)
            {
                return;
            }

            // Looked up by name so the copy is created once and reused. Repeated toggles never
            // stack rings.
            Transform marker = smelter.transform.Find(ProductionMarker);
            if (!Visible || !AutoProduction.IsOn(smelter))
            {
                // Only hidden, never destroyed, so turning it on again reuses the same object.
                if (marker != null)
                {
                    marker.gameObject.SetActive(false);
                }

                return;
            }

            if (marker == null)
            {
                // O anel da bancada é igual e já existe no jogo; buscar em `m_allStations` falha
                // para uma fornalha se não houver bancada por perto, e o raio não apareceria nunca
                // onde mais importa.
                GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("piece_workbench") : null;
                CraftingStation pattern = prefab != null ? prefab.GetComponent<CraftingStation>() : null;
                GameObject template = pattern != null ? pattern.m_areaMarker : null;
                if (template == null)
                {
                    return;
                }

                // Parented to the smelter so the ring moves and is destroyed with it.
                GameObject copy = Object.Instantiate(template, smelter.transform);
                copy.name = ProductionMarker;
                // Centred on the smelter, whatever offset the template carried.
                copy.transform.localPosition = Vector3.zero;
                marker = copy.transform;
            }

            CircleProjector projector = marker.GetComponent<CircleProjector>();
            if (projector != null)
            {
                // At least 1, and 15 when settings are absent. A setting of 0 draws a radius of 1.
                projector.m_radius = Mathf.Max(1f, Plugin.Settings?.RaioProducao?.Value ?? 15f);
            }

            marker.gameObject.SetActive(true);
        }

        private static void Apply(CraftingStation station)
        {
            if (station.m_areaMarker == null)
            {
                return;
            }

            if (Visible)
            {
                station.GetStationBuildRange(); // recalcula o alcance
                station.ShowAreaMarker();
            }
            else
            {
                // Hidden directly. With Visible off, the HideMarker prefix lets the game's own
                // hiding run again.
                station.m_areaMarker.SetActive(false);
            }
        }

        /// <summary>O jogo esconde a área ao deixar o martelo; com a tecla ligada ela fica.</summary>
        [HarmonyPatch(typeof(CraftingStation), "HideMarker")]
        private static class KeepPatch
        {
            /// <summary>
            /// Returning false skips the game's HideMarker. This happens only for workbenches and
            /// only while Visible is on.
            /// </summary>
            private static bool Prefix(CraftingStation __instance) =>
                !Visible || __instance.m_name != "$piece_workbench";
        }

        /// <summary>Bancada posta depois de ligar a tecla também mostra a própria área.</summary>
        [HarmonyPatch(typeof(CraftingStation), "Start")]
        private static class NewStationPatch
        {
            private static void Postfix(CraftingStation __instance)
            {
                if (Visible && __instance.m_name == "$piece_workbench")
                {
                    Apply(__instance);
                }
            }
        }
    }

    internal class WorkbenchAreasCommand : Jotunn.Entities.ConsoleCommand
    {
        public override string Name => "runas_areas";
        public override string Help => "Mostra ou esconde o alcance das bancadas de trabalho (a área da base) e o raio das construções com produção automática, sem segurar o martelo.";

        public override void Run(string[] args)
        {
            WorkbenchAreas.Toggle();
            // Toggle has already flipped Visible, so the message shows the new state.
            Console.instance.Print(WorkbenchAreas.Visible ? "Áreas das bancadas: à mostra." : "Áreas das bancadas: escondidas.");
        }
    }
}
