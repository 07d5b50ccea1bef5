/*
 * When a non-player character dies on the peer that owns it, the prefix on Character.OnDeath packs
 * the last hit's attacker, the victim's ZDOID, prefab name, position, faction and level into a
 * ZPackage and routes it to every peer. Each peer registers Receive when the game starts. Receive
 * reads the fields back in the same order and passes the kill to RunewordEffects.OnKill only on
 * the peer whose local player is the attacker. An exception thrown by that handler is logged as a
 * warning and goes no further.
 */
using HarmonyLib;
using Jotunn.Extensions;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Aviso do abate: enviado a todos; só o atacante aplica os efeitos da
/// palavra rúnica. O Character.OnDeath é prefixado para ler m_lastHit
/// ainda intacto.
/// </summary>
internal static class KillFeed
{
    /// <summary>
    /// The same name is used to register the handler and to send the message, so both must stay
    /// equal.
    /// </summary>
    private const string Rpc = "RdY_Abate";

    public struct Kill
    {
        public ZDOID Attacker;
        public ZDOID Target;
        public string Prefab;
        public Vector3 Position;
        public Character.Faction Faction;
        public int Level;
    }

    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    private static class RegisterPatch
    {
        private static void Postfix()
        {
            ZRoutedRpc.instance?.Register<ZPackage>(Rpc, Receive);
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
    private static class DeathPatch
    {
        private static void Prefix(Character __instance)
        {
            // Only the owner sends, so each death is announced once and not by every peer that
            // sees it. Player deaths never are.
            if (__instance.IsPlayer() || __instance.m_nview == null || !__instance.m_nview.IsOwner()) return;
            var hit = __instance.m_lastHit;
            // With no recorded attacker there is nobody to credit, so nothing is sent.
            if (hit == null || hit.m_attacker.IsNone() || ZRoutedRpc.instance == null) return;
            // The write order here must match the read order in Receive exactly. The faction
            // travels as an int.
            var package = new ZPackage();
            package.Write(hit.m_attacker);
            package.Write(__instance.GetZDOID());
            package.Write(Utils.GetPrefabName(__instance.gameObject));
            package.Write(__instance.transform.position);
            package.Write((int)__instance.m_faction);
            package.Write(__instance.GetLevel());
            // Target 0 routes the message to every peer, so it reaches the attacker wherever that
            // attacker runs.
            ZRoutedRpc.instance.InvokeRoutedRPC(0, Rpc, package);
        }
    }

    private static void Receive(long sender, ZPackage package)
    {
        var player = Player.m_localPlayer;
        if (player == null) return;
        var kill = new Kill
        {
            Attacker = package.ReadZDOID(),
            Target = package.ReadZDOID(),
            Prefab = package.ReadString(),
            Position = package.ReadVector3(),
            Faction = (Character.Faction)package.ReadInt(),
            Level = package.ReadInt(),
        };
        if (kill.Attacker != player.GetZDOID()) return;
        try { RunewordEffects.OnKill(kill); }
        catch (System.Exception ex) { Jotunn.Logger.LogWarning($"Efeito de abate da palavra rúnica: {ex.Message}"); }
    }
}
