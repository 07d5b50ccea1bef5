using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace RunasDeYggdrasil.Altar
{
    /// Altar Rúnico — ponto de interação para a Mesa de Runas.
    /// A peça é construída em cima da Mesa de Corte (piece_stonecutter) com nome próprio:
    /// assim, na tecla E, abre a Mesa de Runas (prefixo de Interact abaixo) em vez do menu
    /// de corte de pedra.
    internal static class AltarPiece
    {
        public const string Prefab = "RdY_AltarRunico";
        public const string NameToken = "$runas_altar";
        private const string BasePrefab = "piece_stonecutter";

        public static void Register()
        {
            // Vanilla prefabs are needed to clone piece_stonecutter, so the piece is built only
            // once they exist.
            PrefabManager.OnVanillaPrefabsAvailable += AddPiece;
        }

        private static void AddPiece()
        {
            // Unsubscribing first means the piece is added only once, even if the event fires
            // again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddPiece;
            var config = new PieceConfig
            {
                Name = NameToken,
                Description = "$runas_altar_desc",
                PieceTable = "Hammer",
                Category = "Crafting",
                CraftingStation = "piece_workbench",
                Requirements = new[]
                {
                    new RequirementConfig("Stone", 10),
                    new RequirementConfig("Wood", 5),
                    new RequirementConfig("Flint", 3),
                },
            };
            var piece = new CustomPiece(Prefab, BasePrefab, config);
            ModModels.SwapPieceModel(piece.PiecePrefab, "RdY_Modelo_Altar");
            piece.Piece.m_icon = Items.EmbeddedSprites.ItemIcon(Prefab) ?? piece.Piece.m_icon;
            var station = piece.PiecePrefab.GetComponent<CraftingStation>();
            if (station != null)
            {
                // IsAltar recognises the altar only by this name; without it the clone keeps the
                // stonecutter's name and opens its menu.
                station.m_name = NameToken;
                station.m_craftRequireRoof = false;
                station.m_craftRequireFire = false;
            }
            PieceManager.Instance.AddPiece(piece);
        }

        public static bool IsAltar(CraftingStation station) =>
            station != null && station.m_name == NameToken;

        /// <summary>No altar, interagir abre a Mesa de Runas (só para o jogador local e sem
        /// repetição) em vez do menu de crafting do jogo.</summary>
        [HarmonyPatch(typeof(CraftingStation), "Interact")]
        private static class InteractPatch
        {
            private static bool Prefix(CraftingStation __instance, Humanoid user, bool repeat, ref bool __result)
            {
                if (!IsAltar(__instance))
                {
                    return true;
                }
                // Returning false skips the original Interact, so the stonecutter menu never opens
                // here, not even for repeats or other users.
                __result = false;
                // Holding the key sends repeated calls; ignoring them stops the table from
                // reopening every frame.
                if (repeat || user != Player.m_localPlayer)
                {
                    return false;
                }
                RunasDeYggdrasil.UI.RuneTable.Open(__instance);
                __result = true;
                return false;
            }
        }
    }
}
