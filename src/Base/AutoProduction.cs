/*
 * Keeps smelters and refillable fireplaces supplied from nearby containers while a per-object
 * on/off flag is set in the synced ZDO. Shift plus a configured key toggles the flag on the
 * hovered object, and the hover texts gain a status line showing the radius. Smelters are fed from
 * their UpdateSmelter postfix at most once per Interval, one ore and one fuel unit per round.
 * Fireplaces are fed from their UpdateFireplace postfix. Both paths run only on the ZDO owner.
 * Both go through Take, which pulls items from containers within Radius, claiming a container's
 * ownership when needed, and plays a flying-item effect per container.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Base;

// Forja e fogueira abastecidas sozinhas a partir dos baus no alcance configuravel
// (padrao 15m, minimo 1m). Liga e desliga com Shift + tecla configuravel (padrao U)
// em cima da peca.
internal static class AutoProduction
{
    /// <summary>
    /// Bool stored on the object's ZDO, so the on/off state travels with the object for every
    /// client instead of living in this process.
    /// </summary>
    private const string Key = "RdY.Automatico";
    /// <summary>
    /// Seconds between two feed rounds of the same smelter.
    /// </summary>
    private const float Interval = 1f;

    /// <summary>
    /// Missing settings fall back to 15; any configured value below 1 is raised to 1, so 0.4 gives
    /// a 1 m search radius.
    /// </summary>
    private static float Radius => Mathf.Max(1f, Plugin.Settings?.RaioProducao?.Value ?? 15f);

    public static bool IsOn(Smelter smelter)
    {
        // Null or invalid network views count as off, so callers can pass any hovered component.
        return smelter != null && smelter.m_nview != null && smelter.m_nview.IsValid() &&
               smelter.m_nview.GetZDO().GetBool(Key);
    }

    private static bool CanAuto(Fireplace fire)
    {
        // Only fireplaces that actually consume a refillable fuel item qualify; infinite-fuel ones
        // are excluded.
        return fire != null && fire.m_nview != null && fire.m_nview.IsValid() &&
               !fire.m_infiniteFuel && fire.m_canRefill && fire.m_fuelItem != null;
    }

    public static bool IsOn(Fireplace fire)
    {
        return CanAuto(fire) && fire.m_nview.GetZDO().GetBool(Key);
    }

    // Combustivel que nao eh lenha enche a fogueira inteira com uma unidade.
    private static bool OneUnitFills(Fireplace fire)
    {
        // Compares the fuel prefab's name, so every fuel other than that prefab takes the lump
        // path in FireFeedPatch.
        return fire.m_fuelItem.gameObject.name != "Wood";
    }

    private static void ToggleFire(Player player, Fireplace fire)
    {
        bool on = !IsOn(fire);
        // Ownership is claimed before the write, as in the smelter branch of TogglePatch.
        fire.m_nview.ClaimOwnership();
        fire.m_nview.GetZDO().Set(Key, on);
        player.Message(MessageHud.MessageType.Center,
            Texts.T(on ? "runas_auto_on_msg" : "runas_auto_off_msg",
                Localization.instance.Localize(fire.m_name), Radius.ToString("0")));
    }

    private static string HoverLine(Smelter smelter)
    {
        return "\n" + Texts.T(IsOn(smelter) ? "runas_auto_on" : "runas_auto_off", Radius.ToString("0"));
    }

    // Uma unidade de minerio e uma de combustivel por rodada: enche aos poucos.
    private static void Feed(Smelter smelter)
    {
        List<Container> chests = PlayerBase.ContainersNear(smelter.transform.position, Radius);
        if (chests.Count == 0) return;
        // Capped at one ore per round: maxOre 10 with 9 queued gives 1, with 10 queued gives 0 and
        // the recipe loop is skipped.
        int space = Mathf.Min(1, smelter.m_maxOre - smelter.GetQueueSize());
        if (space > 0)
        {
            foreach (Smelter.ItemConversion recipe in smelter.m_conversion)
            {
                if (space <= 0) break;
                if (recipe?.m_from == null) continue;
                string name = recipe.m_from.m_itemData.m_shared.m_name;
                // Recipes are tried in m_conversion order, so the first recipe whose input is in a
                // container wins the single slot.
                int given = Take(chests, name, space, recipe.m_from.gameObject, InputPoint(smelter));
                // Queues one entry per unit actually removed, by prefab name, so the queue matches
                // what left the containers.
                for (int i = 0; i < given; i++) smelter.QueueOre(recipe.m_from.gameObject.name, false);
                space -= given;
            }
        }
        if (smelter.m_fuelItem == null) return;
        float fuel = smelter.GetFuel();
        // Also capped at one unit and floored: maxFuel 20 with 19.5 fuel gives floor(0.5) = 0 and
        // nothing is taken; 18.7 gives 1.
        int gap = Mathf.Min(1, Mathf.FloorToInt(smelter.m_maxFuel - fuel));
        if (gap <= 0) return;
        int taken = Take(chests, smelter.m_fuelItem.m_itemData.m_shared.m_name,
            gap, smelter.m_fuelItem.gameObject, FuelPoint(smelter));
        if (taken > 0) smelter.SetFuel(fuel + taken);
    }

    private static Vector3 InputPoint(Smelter s)
    {
        // Only the destination of the flying-item effect; falls back to one unit above the smelter
        // when it has no ore switch.
        return s.m_addOreSwitch != null ? s.m_addOreSwitch.transform.position : s.transform.position + Vector3.up;
    }

    private static Vector3 FuelPoint(Smelter s)
    {
        return s.m_addWoodSwitch != null ? s.m_addWoodSwitch.transform.position : InputPoint(s);
    }

    /// <summary>
    /// Walks the containers in list order until amount is reached; may return less than amount, and
    /// the caller only credits what it got.
    /// </summary>
    private static int Take(List<Container> chests, string itemName, int amount, GameObject prefab, Vector3 target)
    {
        int got = 0;
        foreach (Container c in chests)
        {
            if (got >= amount) break;
            Inventory inv = c.GetInventory();
            // Counts by the shared display-name token, the same name RemoveItem uses below.
            int has = inv.CountItems(itemName);
            if (has <= 0) continue;
            // Bau de outro jogador so anda se ninguem estiver olhando; o meu assume na hora.
            if (!c.m_nview.IsOwner())
            {
                // A foreign container that is open is skipped; ownership is claimed only when this
                // one will be changed.
                if (c.IsInUse()) continue;
                c.m_nview.ClaimOwnership();
            }
            // Takes what this container can give: needing 3 with 2 here removes 2 and the next
            // container is asked for 1.
            int takeNow = Mathf.Min(has, amount - got);
            inv.RemoveItem(itemName, takeNow);
            got += takeNow;
            // One flight and one chest effect per container touched, not one per unit.
            FlyingItem.Play(prefab, c.transform.position + Vector3.up * 0.6f, target, null);
            ChestFx.Send(c);
        }
        return got;
    }

    // Uma vez por intervalo basta: senao cada forja ligada refaz a lista de baus
    // a cada atualizacao.
    private static readonly Dictionary<Smelter, float> NextFeed = [];

    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    private static class TogglePatch
    {
        /// <summary>
        /// Runs on every Player.Update, so the early return keeps it to the local player and away
        /// from any focused text field.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer || Console.IsVisible() || TextInput.IsVisible() ||
                Minimap.InTextInput() || (Chat.instance != null && Chat.instance.HasFocus()) ||
                UI.InventoryButtons.SearchFocused) return;
            // KeyCode.None disables toggling; the key must be pressed this frame while either
            // Shift is held.
            KeyCode key = Plugin.Settings?.TeclaAutomatico?.Value ?? KeyCode.U;
            if (key == KeyCode.None || !Input.GetKeyDown(key) ||
                (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))) return;
            GameObject hover = __instance.GetHoverObject();
            // GetComponentInParent lets hovering a child switch of the smelter still find it.
            Smelter smelter = hover != null ? hover.GetComponentInParent<Smelter>() : null;
            if (smelter == null)
            {
                Fireplace fire = hover != null ? hover.GetComponentInParent<Fireplace>() : null;
                // Fireplaces are checked only when no smelter is hovered, and only those CanAuto
                // accepts.
                if (CanAuto(fire)) ToggleFire(__instance, fire);
                return;
            }
            if (smelter.m_nview == null || !smelter.m_nview.IsValid()) return;
            bool on = !IsOn(smelter);
            smelter.m_nview.ClaimOwnership();
            smelter.m_nview.GetZDO().Set(Key, on);
            // Called after the new flag is stored.
            WorkbenchAreas.ApplyProduction(smelter);
            __instance.Message(MessageHud.MessageType.Center,
                Texts.T(on ? "runas_auto_on_msg" : "runas_auto_off_msg",
                    Localization.instance.Localize(smelter.m_name), Radius.ToString("0")));
        }
    }

    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.GetHoverText))]
    private static class FireHoverPatch
    {
        private static void Postfix(Fireplace __instance, ref string __result)
        {
            // Appends only when the game produced hover text.
            if (!CanAuto(__instance) || string.IsNullOrEmpty(__result)) return;
            __result += "\n" + Texts.T(IsOn(__instance) ? "runas_auto_on" : "runas_auto_off",
                Radius.ToString("0"));
        }
    }

    // Abastece na atualizacao da propria fogueira: lenha de uma em uma, sem passar de
    // maxFuel; outro combustivel so quando acaba, e enche de vez.
    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.UpdateFireplace))]
    private static class FireFeedPatch
    {
        private static void Postfix(Fireplace __instance)
        {
            // Only the ZDO owner feeds, so clients seeing the same fire don't each pull fuel for
            // it.
            if (!IsOn(__instance) || !__instance.m_nview.IsOwner()) return;
            try
            {
                ZDO zdo = __instance.m_nview.GetZDO();
                float fuel = zdo.GetFloat(ZDOVars.s_fuel, 0f);
                bool lump = OneUnitFills(__instance);
                // Wood is topped up one at a time while fuel is at most maxFuel minus 1 (maxFuel
                // 10: 8.9 becomes 9.9, 9.2 waits); lump fuel waits until below 1.
                if (lump ? fuel >= 1f : fuel > __instance.m_maxFuel - 1) return;
                List<Container> chests = PlayerBase.ContainersNear(__instance.transform.position, Radius);
                if (chests.Count == 0) return;
                ItemDrop fuelItem = __instance.m_fuelItem;
                int got = Take(chests, fuelItem.m_itemData.m_shared.m_name, 1,
                    fuelItem.gameObject, __instance.transform.position + Vector3.up * 0.5f);
                if (got <= 0) return;
                // Lump fuel sets the fire straight to maxFuel; wood adds 1 but never exceeds
                // maxFuel.
                zdo.Set(ZDOVars.s_fuel, lump ? __instance.m_maxFuel
                    : Mathf.Min(__instance.m_maxFuel, fuel + 1f));
                __instance.m_fuelAddedEffects.Create(__instance.transform.position, __instance.transform.rotation);
            }
            catch (System.Exception e) { Jotunn.Logger.LogWarning("Fogo automático: " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.OnHoverAddOre))]
    private static class HoverOrePatch
    {
        private static void Postfix(Smelter __instance, ref string __result)
        {
            __result += HoverLine(__instance);
        }
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.OnHoverAddFuel))]
    private static class HoverFuelPatch
    {
        private static void Postfix(Smelter __instance, ref string __result)
        {
            __result += HoverLine(__instance);
        }
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.UpdateSmelter))]
    private static class FeedPatch
    {
        private static void Postfix(Smelter __instance)
        {
            if (!IsOn(__instance) || !__instance.m_nview.IsOwner()) return;
            // Throttle: a smelter seen again before its stored time is skipped.
            if (NextFeed.TryGetValue(__instance, out float next) && Time.time < next) return;
            // The next time is stored before Feed, so a throwing feed is retried only after
            // Interval, not every update.
            NextFeed[__instance] = Time.time + Interval;
            if (NextFeed.Count > 256) // forjas destruidas ficam como chave nula; limpa de vez em quando
                foreach (Smelter dead in NextFeed.Keys.Where(k => k == null).ToList())
                    NextFeed.Remove(dead);
            // Failures are logged as warnings and do not escape into the game's update.
            try { Feed(__instance); }
            catch (System.Exception e) { Jotunn.Logger.LogWarning("Produção automática: " + e.Message); }
        }
    }
}
