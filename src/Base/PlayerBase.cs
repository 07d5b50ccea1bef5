using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace RunasDeYggdrasil.Base
{
    /// <summary>
    /// A base do jogador: pelo centro da área de uma bancada, o mod descobre as outras bancadas
    /// e as caixas ao alcance delas.
    /// </summary>
    internal static class PlayerBase
    {
        private const string Workbench = "$piece_workbench";
        /// <summary>
        /// Filled by the Awake postfix and never cleared. Destroyed containers stay in the set
        /// until a query purges them.
        /// </summary>
        private static readonly HashSet<Container> Containers = new HashSet<Container>();

        /// <summary>Registra cada caixa que aparece no mundo.</summary>
        [HarmonyPatch(typeof(Container), "Awake")]
        private static class RegisterPatch
        {
            private static void Postfix(Container __instance) => Containers.Add(__instance);
        }

        /// <summary>Distância só no plano do chão — as bancadas ficam em níveis diferentes.</summary>
        private static float DistanceXZ(Vector3 a, Vector3 b)
        {
            // Vector3 is a struct, so a and b are copies and the caller's vectors keep their
            // heights. (0,10,0) to (3,0,4) gives 5.
            a.y = b.y = 0f;
            return Vector3.Distance(a, b);
        }

        /// <summary>Toda bancada de trabalho posta no mundo.</summary>
        private static IEnumerable<CraftingStation> Workbenches() =>
            CraftingStation.m_allStations.Where(s => s != null && s.m_name == Workbench);

        /// <summary>
        /// As bancadas da base onde o ponto está. Uma bancada pertence à base quando está dentro
        /// do alcance de outra; e uma bancada dentro do alcance de uma que já pertence vale também
        /// — as áreas se encostam.
        /// </summary>
        public static List<CraftingStation> At(Vector3 point)
        {
            List<CraftingStation> all = Workbenches().ToList();
            // Seed: the benches whose own range covers the point.
            List<CraftingStation> results = all
                .Where(s => DistanceXZ(s.transform.position, point) <= s.GetStationBuildRange()).ToList();

            // A for loop that re-reads Count, because results grows inside it. Each added bench is
            // expanded in turn, flood-fill style. A foreach would throw on the modification.
            for (int i = 0; i < results.Count; i++)
            {
                CraftingStation s = results[i];
                foreach (CraftingStation o in all)
                {
                    // Two benches link when their areas touch or overlap: the distance is at most
                    // the sum of their ranges. With ranges of 20 and 20 they link up to 40 apart.
                    if (results.Contains(o) || DistanceXZ(s.transform.position, o.transform.position) > s.GetStationBuildRange() + o.GetStationBuildRange())
                    {
                        continue;
                    }

                    results.Add(o);
                }
            }

            // Empty when no bench range covers the point. Callers treat that as "not in a base".
            return results;
        }

        public static bool Contains(List<CraftingStation> benches, Vector3 point) =>
            benches.Any(s => DistanceXZ(s.transform.position, point) <= s.GetStationBuildRange());

        /// <summary>Caixa de verdade: posta pelo jogador. Carroça, túmulo e incinerador não.</summary>
        internal static bool IsStorage(Container c) =>
            c != null && c.m_nview != null && c.m_nview.IsValid() && c.m_wagon == null
            && c.GetComponent<TombStone>() == null && c.GetComponentInParent<Incinerator>() == null
            && c.GetComponentInChildren<Incinerator>() == null
            && c.GetComponent<Piece>() != null && c.GetComponent<Piece>().IsPlacedByPlayer();

        /// <summary>Mesmo critério de `Chests`, mas pela distância ao ponto em vez de precisar de uma bancada.</summary>
        public static List<Container> ContainersNear(Vector3 point, float radius)
        {
            // Unity's overloaded null check also matches destroyed containers, so they are dropped
            // here.
            Containers.RemoveWhere(c => c == null);
            // Nearest first.
            return Containers.Where(c => IsStorage(c) && Vector3.Distance(c.transform.position, point) <= radius)
                .OrderBy(c => Vector3.Distance(c.transform.position, point)).ToList();
        }

        /// <summary>
        /// As caixas da base: as registradas que ficam ao alcance de alguma das bancadas.
        /// </summary>
        public static List<Container> Chests(List<CraftingStation> benches)
        {
            Containers.RemoveWhere(c => c == null);
            return Containers.Where(c =>
                c.m_nview != null && c.m_nview.IsValid() && c.m_wagon == null
                && c.GetComponent<TombStone>() == null && c.GetComponentInParent<Incinerator>() == null
                && c.GetComponentInChildren<Incinerator>() == null
                && c.GetComponent<Piece>() != null && c.GetComponent<Piece>().IsPlacedByPlayer()
                && Contains(benches, c.transform.position)).ToList();
        }
    }
}
