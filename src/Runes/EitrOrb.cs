using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Orbe de Éitr: o jogador local o absorve ao chegar perto. Com éitr
/// próprio, recarrega 15 de éitr; sem ele, cria um sobre-estoque
/// temporário de até 50 éitr.
/// </summary>
internal static class EitrOrb
{
    public const string PrefabName = "RdY_OrbeEitr";
    public const float Eitr = 15f;
    /// <summary>Teto do sobre-estoque temporário do éitr.</summary>
    public const float TemporaryMax = 50f;
    public const float Reach = 2.5f;

    /// <summary>
    /// Sobre-estoque atual: somado ao éitr máximo do jogador local enquanto
    /// ele não tem éitr próprio; cai junto com o éitr gasto.
    /// </summary>
    private static float _temporary;
    private static bool _onlyTemporary;

    /// <summary>
    /// Enquanto só o sobre-estoque está em uso, zera a regeneração de éitr
    /// do jogador local.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyEitrRegen))]
    private static class NoRegenPatch
    {
        private static void Postfix(SEMan __instance, ref float eitrMultiplier)
        {
            // Regeneration is cut only for the local player, and only while the overstock is the
            // sole eitr source.
            if (_onlyTemporary && _temporary > 0f && __instance.m_character == Player.m_localPlayer)
                eitrMultiplier = 0f;
        }
    }

    /// <summary>
    /// Soma o sobre-estoque ao éitr máximo do jogador local; se a comida já
    /// dá éitr próprio, o sobre-estoque é descartado.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
    private static class MaxEitrPatch
    {
        private static void Postfix(Player __instance, ref float eitr)
        {
            if (__instance != Player.m_localPlayer || _temporary <= 0f) return;
            // Food now gives eitr of its own, so the overstock is dropped and the maximum is no
            // longer raised. The 0.5 threshold matches the one used in Absorb and Tick.
            if (eitr > 0.5f)
            {
                _temporary = 0f;
                _onlyTemporary = false;
            }
            else
            {
                _onlyTemporary = true;
                // For example, with no eitr food and 30 overstock, the reported maximum becomes
                // 30.
                eitr += _temporary;
            }
        }
    }

    /// <summary>
    /// Faz o orbe flutuar e girar acima do chão; o jogador local o absorve
    /// ao chegar perto.
    /// </summary>
    private sealed class Floating : MonoBehaviour
    {
        private ZNetView _nview;
        private Vector3 _base;
        private bool _placed;

        private void Start()
        {
            _nview = GetComponent<ZNetView>();
            // Corpo cinemático e sem gravidade: o orbe fica onde foi posto.
            var body = GetComponent<Rigidbody>();
            if (body != null) { body.isKinematic = true; body.useGravity = false; }
        }

        private void Update()
        {
            if (_nview == null || !_nview.IsValid()) return;
            if (_nview.IsOwner())
            {
                // The base height is fixed once, on the owner's first frame. After that the orb
                // only bobs around it.
                if (!_placed)
                {
                    _placed = true;
                    _base = transform.position;
                    // Flutua 1 m acima do chão.
                    if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(_base, out float groundY))
                        _base.y = groundY + 1f;
                }
                // Bobs 0.15 m up and down around the base, with a period of about 3.1 s, and turns
                // 90 degrees per second.
                transform.position = _base + Vector3.up * (Mathf.Sin(Time.time * 2f) * 0.15f);
                transform.Rotate(0f, 90f * Time.deltaTime, 0f, Space.World);
            }
            var local = Player.m_localPlayer;
            // The distance test runs on every client against that client's own local player, so
            // whoever comes close absorbs the orb.
            if (local != null && Vector3.Distance(local.GetCenterPoint(), transform.position) <= Reach)
                Absorb(local, gameObject);
        }
    }

    public static void Register()
    {
        PrefabManager.OnVanillaPrefabsAvailable += AddItem;
    }

    private static void AddItem()
    {
        // Unsubscribing ensures the item is built only once, even if the event fires again.
        PrefabManager.OnVanillaPrefabsAvailable -= AddItem;

        var item = new CustomItem(PrefabName, "Eitr", new ItemConfig
        {
            Name = "$runas_item_orb",
            Description = "$runas_item_orb_desc",
            Weight = 0f,
            StackSize = 1,
        });
        var drop = item.ItemDrop;
        drop.m_autoPickup = false;  // é absorvido pelo personagem, não no inventário
        drop.m_autoDestroy = true;
        var prefab = item.ItemPrefab;
        prefab.transform.localScale *= 0.7f;

        // Uma cópia de cada material, tingida do azul do éitr.
        var blue = new Color(0.3f, 0.55f, 1f);
        // Tinted copies are made so the source item's shared materials keep their colour.
        foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
        {
            var materials = renderer.sharedMaterials;
            for (int m = 0; m < materials.Length; m++)
            {
                if (materials[m] == null) continue;
                var tinted = new Material(materials[m]) { name = materials[m].name + "_RdYAzul" };
                if (tinted.HasProperty("_Color")) tinted.SetColor("_Color", blue);
                if (tinted.HasProperty("_EmissionColor")) tinted.SetColor("_EmissionColor", blue * 2f);
                materials[m] = tinted;
            }
            renderer.sharedMaterials = materials;
        }
        prefab.AddComponent<Floating>();
        var light = new GameObject("Brilho");
        light.transform.SetParent(prefab.transform, false);
        var glow = light.AddComponent<Light>();
        glow.type = LightType.Point;
        glow.color = new Color(0.45f, 0.65f, 1f);
        glow.range = 3f;
        glow.intensity = 2f;
        glow.shadows = LightShadows.None;

        ItemManager.Instance.AddItem(item);
    }

    /// <summary>Absorve o orbe no éitr do jogador. True se absorveu.</summary>
    public static bool Absorb(Player player, GameObject orb)
    {
        if (player == null || player.IsDead() || orb == null) return false;
        var nview = orb.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid()) return false;
        // The overstock is already counted in the maximum by MaxEitrPatch, so it is subtracted to
        // see only food eitr. For example, a maximum of 30 made entirely of overstock gives 0, so
        // the overstock path is taken.
        if (player.GetMaxEitr() - (_onlyTemporary ? _temporary : 0f) > 0.5f)
        {
            // Com éitr próprio, o orbe simplesmente o recarrega.
            player.AddEitr(Eitr);
        }
        else
        {
            // Caps the overstock at 50. With 40 stored, the next orb adds 10. At 50 nothing is
            // added, and the orb stays in the world.
            float added = Mathf.Min(Eitr, TemporaryMax - _temporary);
            if (added <= 0f) return false;
            _temporary += added;
            _onlyTemporary = true;
            // Eleva o máximo do éitr para caber o sobre-estoque.
            player.m_maxEitr = Mathf.Max(player.m_maxEitr, _temporary);
            player.AddEitr(added);
        }
        // Ownership is claimed first so this client is allowed to destroy the orb.
        if (!nview.IsOwner()) nview.ClaimOwnership();
        ZNetScene.instance.Destroy(orb);
        return true;
    }

    /// <summary>
    /// Acompanha o sobre-estoque ao éitr atual e o desliga quando se esgota.
    /// </summary>
    public static void Tick()
    {
        var player = Player.m_localPlayer;
        if (player == null || !_onlyTemporary || _temporary <= 0f) return;
        // The overstock never exceeds current eitr. Spending 20 of a 30 overstock leaves 10.
        _temporary = Mathf.Min(_temporary, player.GetEitr());
        // Anything below 0.5 counts as empty, the same threshold used elsewhere in this class.
        if (_temporary < 0.5f)
        {
            _temporary = 0f;
            _onlyTemporary = false;
        }
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Pickup))]
    private static class PickupPatch
    {
        private static bool Prefix(Humanoid __instance, object[] __args, ref bool __result)
        {
            var go = __args != null && __args.Length > 0 ? __args[0] as GameObject : null;
            if (go == null || Utils.GetPrefabName(go) != PrefabName) return true;
            // The orb never enters an inventory. Pickup reports success only when the local player
            // actually absorbs it.
            __result = __instance is Player p && p == Player.m_localPlayer && Absorb(p, go);
            return false;
        }
    }
}
