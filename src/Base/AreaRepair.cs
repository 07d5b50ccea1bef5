using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Base;

// Reparar com o martelo conserta a peca da mira e tambem as pecas danificadas em volta
// dela, dentro do raio, cobrando estamina por peca consertada.
internal static class AreaRepair
{
    public const float Radius = 5f;

    private static bool CanRepair(Player player, Piece piece)
    {
        // Any one of these permits the repair: no placement cost, a piece that needs no station, a
        // matching station in range, or the no-workbench world key.
        return player.m_noPlacementCost || piece.m_craftingStation == null ||
               CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, player.transform.position) ||
               ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench);
    }

    public static Dictionary<string, string> TextsEn() => new()
    {
        ["runas_repair_area"] = "{0} pieces repaired"
    };

    public static Dictionary<string, string> TextsPt() => new()
    {
        ["runas_repair_area"] = "{0} peças consertadas"
    };

    [HarmonyPatch(typeof(Player), nameof(Player.Repair))]
    private static class RepairPatch
    {
        private static bool Prefix(Player __instance, ItemDrop.ItemData toolItem)
        {
            Player player = __instance;
            // Returning true lets the game's own Repair run, with its own messages, whenever this
            // path does not apply.
            if (!player.InPlaceMode()) return true;
            Piece target = player.GetHoveringPiece();
            if (target == null || !player.CheckCanRemovePiece(target) ||
                !PrivateArea.CheckAccess(target.transform.position, 0f))
                return true;

            // O da mira vai primeiro, o resto em ordem de distancia do centro (que eh o mesmo).
            List<Piece> near = [];
            Piece.GetAllPiecesInRadius(target.transform.position, Radius, near);
            List<Piece> pieces = [target];
            // Nulls and the target are filtered out so the target is never repaired twice.
            pieces.AddRange(near.Where(p => p != null && p != target)
                .OrderBy(p => (p.transform.position - target.transform.position).sqrMagnitude));

            float stamina = player.GetBuildStamina();
            int done = 0;
            // Records whether the aimed piece itself was repaired, which decides the name shown
            // when exactly one piece was fixed.
            bool hitHad = false;
            foreach (Piece piece in pieces)
            {
                WearNTear wnt = piece.GetComponent<WearNTear>();
                if (wnt == null) continue;
                if (piece != target)
                {
                    // A peca da mira ja passou pelas checagens do jogo; as vizinhas precisam
                    // de estacao por perto e de acesso a area.
                    if (!CanRepair(player, piece) ||
                        !PrivateArea.CheckAccess(piece.transform.position, 0f, false)) continue;
                    // O primeiro reparo sempre passa; a estamina dele eh cobrada no fim.
                    if (done > 0 && !player.HaveStamina(stamina)) break;
                }
                // Pieces that need no repair cost nothing and are not counted.
                if (!wnt.Repair()) continue;
                if (piece == target) hitHad = true;
                // The first successful repair is not charged inside the loop; it is charged once
                // after the loop. Four repairs therefore cost 3 charges here plus 1 at the end.
                if (done > 0) player.UseStamina(stamina);
                done++;
                piece.m_placeEffect.Create(piece.transform.position, piece.transform.rotation,
                    null, 1f, -1, player.GetZDOID());
            }

            if (done == 0)
            {
                player.Message(MessageHud.MessageType.TopLeft,
                    target.m_name + " $msg_doesnotneedrepair");
                // Every path past the target checks returns false, so the game's Repair never also
                // runs.
                return false;
            }

            player.FaceLookDirection();
            player.m_zanim.SetTrigger(toolItem.m_shared.m_attack.m_attackAnimation);
            string msg = done == 1
                ? Localization.instance.Localize("$msg_repaired",
                    hitHad ? target.m_name : pieces.First(p => p != target).m_name)
                : Texts.T("runas_repair_area", done);
            player.Message(MessageHud.MessageType.TopLeft, msg);
            player.UseStamina(stamina);
            player.UseEitr(toolItem.m_shared.m_attack.m_attackEitr);
            if (toolItem.m_shared.m_useDurability)
                toolItem.m_durability -= toolItem.m_shared.m_useDurabilityDrain * Game.m_durabilityRate;
            return false;
        }
    }
}
