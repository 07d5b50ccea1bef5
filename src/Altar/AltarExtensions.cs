/*
 * Registers two Rune Altar extensions (the Ark of Sindri and the Runic Vault), the items they are
 * built from, and the boss drops that start that chain. Everything is set up in Add once the
 * vanilla prefabs exist: boss materials first, then the forge recipes that consume them, then the
 * hammer pieces that consume the restored items, and finally the drops on the boss prefabs. Built
 * pieces carry an ExtensionActivation component that keeps a per-instance flag in the ZDO. Two
 * Harmony postfixes read that flag: one hides an inactive piece from station extension searches,
 * and the other adds an activate prompt to its hover text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Altar;

/// <summary>
/// Extensões do Altar Rúnico: a Arca de Sindri e o Cofre Rúnico.
///   · os itens de restauração vêm de peças deixadas por chefes e são
///     restaurados na forja;
///   · as peças construídas NÃO nascem ativadas: enquanto inativas não contam
///     como extensão da estação e mostram um feixe de luz.
/// </summary>
internal static class AltarExtensions
{
    /// <summary>
    /// Prefab names shared with other code. Has, Find and ExtensionActivation.Start compare them
    /// against Utils.GetPrefabName, so renaming one changes which pieces are recognised. ActiveKey
    /// is the ZDO bool that marks an extension as activated.
    /// </summary>
    public const string DamagedArk = "RdY_ArcaDanificada";
    public const string ArkPrefab = "RdY_ArcaSindri";
    public const string VaultPrefab = "RdY_CofreRunico";
    public const string VaultParts = "RdY_PecasCofre";
    public const string ArkItem = "RdY_ArcaSindriItem";
    public const string VaultItem = "RdY_CofreRunicoItem";
    public const string ActiveKey = "RdY_Ativada";

    /// <summary>Cor de cada extensão e a cor do feixe do Cofre.</summary>
    public static readonly Color ArkColor = new(0.95f, 0.72f, 0.40f);
    /// <summary>
    /// Colors are multiplied into the fallback icon and materials. For example, a white material
    /// times VaultColor becomes (0.70, 0.85, 1.00).
    /// </summary>
    public static readonly Color VaultColor = new(0.70f, 0.85f, 1.00f);
    /// <summary>
    /// The beam shown over an unactivated Vault uses this stronger blue instead of VaultColor. The
    /// Ark keeps its own tint for its beam.
    /// </summary>
    public static readonly Color VaultBeam = new(0.20f, 0.45f, 1.00f);

    /// <summary>
    /// Must run before vanilla prefabs are available, otherwise Add never fires.
    /// </summary>
    public static void Register()
    {
        // os chefes são prefabs vanilla, só disponíveis depois de carregados
        PrefabManager.OnVanillaPrefabsAvailable += Add;
    }

    /// <summary>
    /// Order matters here: the recipes reference the boss items by name, the pieces reference the
    /// restored items, and AddBossDrop looks the item prefabs up after they have been added.
    /// </summary>
    private static void Add()
    {
        // Unsubscribing first makes the event run Add once, even if it is raised again later.
        PrefabManager.OnVanillaPrefabsAvailable -= Add;

        // — os itens de restauração: a peça do chefe e o item restaurado na forja —
        AddBossItem(VaultParts, "IronScrap", "runas_item_pecas_cofre",
            new Color(0.55f, 0.75f, 1.00f), 10f);       // Elder
        // Heavier than most materials; the weight argument goes straight to m_weight.
        AddBossItem(DamagedArk, "Thunderstone", "runas_item_arca_danificada",
            new Color(0.80f, 0.55f, 0.30f), 8f);        // Bonemass
        // Restoring the Vault at the forge costs the boss parts plus ingredients, and each
        // requirement is recoverable on dismantle (last flag true).
        AddRestoredItem(VaultItem, "IronScrap", "runas_cofre",
            "runas_item_cofre_desc", VaultColor,
            new RequirementConfig(VaultParts, 1, 0, true),
            new RequirementConfig("Bronze", 10, 0, true),
            new RequirementConfig("Tin", 5, 0, true),
            new RequirementConfig("Ruby", 2, 0, true),
            new RequirementConfig("RdY_EitrVolatil", 10, 0, true));
        // The same pattern applies to the Ark, built on the damaged chest that Bonemass drops.
        AddRestoredItem(ArkItem, "Thunderstone", "runas_arca",
            "runas_item_arca_desc", ArkColor,
            new RequirementConfig(DamagedArk, 1, 0, true),
            new RequirementConfig("Iron", 10, 0, true),
            new RequirementConfig("FineWood", 10, 0, true),
            new RequirementConfig("RdY_EitrVolatil", 20, 0, true));

        // — as peças: extensões do Altar Rúnico —
        AddExtension(VaultPrefab, "piece_chest", Piece.UsageTagFlags.Container,
            "$runas_cofre", "$runas_cofre_desc", VaultColor, "runas_cofre_activated",
            new RequirementConfig(VaultItem, 1, 0, true));
        // The Ark is cloned from the private chest and the Vault from the plain chest. Each is
        // registered with a different usage tag.
        AddExtension(ArkPrefab, "piece_chest_private", Piece.UsageTagFlags.Dresser,
            "$runas_arca", "$runas_arca_desc", ArkColor, "runas_arca_activated",
            new RequirementConfig(ArkItem, 1, 0, true));

        // Each boss gets one guaranteed copy of its part. See AddBossDrop.
        AddBossDrop("gd_king", VaultParts);
        AddBossDrop("Bonemass", DamagedArk);
    }

    /// <summary>
    /// Clones baseModel into a stackable material (stacks of up to 5) that can be teleported. The
    /// icon comes from the embedded sprite if there is one. Otherwise it is the base model's first
    /// icon, grayscaled and then tinted. If the base has no icon, the cloned icons are left
    /// unchanged.
    /// </summary>
    private static void AddBossItem(string prefab, string baseModel, string token,
        Color tint, float weight)
    {
        CustomItem item = new(prefab, baseModel);
        ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
        shared.m_name = "$" + token;
        shared.m_description = "$" + token + "_desc";
        shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
        shared.m_maxStackSize = 5;
        shared.m_weight = weight;
        shared.m_teleportable = true;
        // ícone embutido; sem ele, o ícone do modelo em tons de cinza e tingido.
        Sprite fabricado = EmbeddedSprites.ItemIcon(prefab);
        if (fabricado != null)
        {
            shared.m_icons = new[] { fabricado };
        }
        else if (shared.m_icons is { Length: > 0 })
        {
            shared.m_icons = new[] { IconFactory.Tinted(IconFactory.Grayscale(shared.m_icons[0]), tint) };
        }
        // The loot beam makes the dropped part easy to spot on the ground, in the same tint as its
        // fallback icon.
        LootBeam beam = item.ItemPrefab.AddComponent<LootBeam>();
        beam.m_color = tint;
        beam.m_height = 3f;
        ItemManager.Instance.AddItem(item);
    }

    /// <summary>
    /// Same setup as AddBossItem, but this item is crafted at the forge, yields 1 per craft, does
    /// not stack (max 1), and weighs a fixed 30. Its recipe is the params array passed in.
    /// </summary>
    private static void AddRestoredItem(string prefab, string baseModel, string nameToken,
        string descToken, Color tint, params RequirementConfig[] recipe)
    {
        CustomItem item = new(prefab, baseModel, new ItemConfig
        {
            CraftingStation = "forge",
            Amount = 1,
            Requirements = recipe,
        });
        ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
        shared.m_name = "$" + nameToken;
        shared.m_description = "$" + descToken;
        shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
        shared.m_maxStackSize = 1;
        shared.m_weight = 30f;
        shared.m_teleportable = true;
        // ícone embutido; sem ele, o ícone do modelo em tons de cinza e tingido.
        Sprite fabricado = EmbeddedSprites.ItemIcon(prefab);
        if (fabricado != null)
        {
            shared.m_icons = new[] { fabricado };
        }
        else if (shared.m_icons is { Length: > 0 })
        {
            shared.m_icons = new[] { IconFactory.Tinted(IconFactory.Grayscale(shared.m_icons[0]), tint) };
        }
        LootBeam beam = item.ItemPrefab.AddComponent<LootBeam>();
        beam.m_color = tint;
        beam.m_height = 3f;
        ItemManager.Instance.AddItem(item);
    }

    /// <summary>
    /// Builds a hammer piece in the Crafting category. It can only be placed next to the Rune
    /// Altar, which is both its required crafting station and the station it extends.
    /// </summary>
    private static void AddExtension(string prefab, string basePrefab, Piece.UsageTagFlags usage,
        string name, string desc, Color tint, string activatedToken,
        params RequirementConfig[] requirements)
    {
        PieceConfig cfg = new()
        {
            Name = name,
            Description = desc,
            PieceTable = "Hammer",
            Category = "Crafting",
            CraftingStation = "RdY_AltarRunico",
            ExtendStation = "RdY_AltarRunico",
            Requirements = requirements,
        };
        CustomPiece piece = new(prefab, basePrefab, cfg);
        GameObject prefabRoot = piece.PiecePrefab;

        // a extensão não guarda nada: o baú de origem perde o seu Container
        foreach (Container container in prefabRoot.GetComponentsInChildren<Container>(true))
        {
            // DestroyImmediate strips the component from the prefab right away, so no placed copy
            // ever has storage. The true flag on the search also catches containers on inactive
            // children.
            UnityEngine.Object.DestroyImmediate(container);
        }

        // troca o modelo pelo próprio; se não carregar, tinge o visual do baú.
        string modelo = prefab == ArkPrefab
            ? "RdY_Modelo_Arca" : "RdY_Modelo_Cofre";
        // The tint fallback below runs only when the custom model cannot be swapped in.
        if (!ModModels.SwapPieceModel(prefabRoot, modelo))
        {
            foreach (Renderer renderer in prefabRoot.GetComponentsInChildren<Renderer>(true))
            {
                Material[] mats = renderer.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i] == null) continue;
                    // Each material is copied before tinting, so the original chest's shared
                    // materials are left untouched. Materials without a _Color property are still
                    // copied but keep their color.
                    Material copia = new(mats[i]);
                    if (copia.HasProperty("_Color")) copia.color *= tint;
                    mats[i] = copia;
                }
                renderer.sharedMaterials = mats;
            }
        }

        // Marking the piece as an upgrade and setting the usage tag happen on the prefab, so every
        // placed copy inherits them.
        piece.Piece.m_isUpgrade = true;
        piece.Piece.m_usage = usage;
        ExtensionActivation activation = prefabRoot.AddComponent<ExtensionActivation>();
        // This color is used for the beam shown while the piece is inactive. The Vault uses
        // VaultBeam and the Ark its tint.
        activation.m_color = prefab == VaultPrefab ? VaultBeam : tint;
        activation.m_activatedToken = activatedToken;
        piece.Piece.m_icon = EmbeddedSprites.ItemIcon(prefab) ?? piece.Piece.m_icon;

        PieceManager.Instance.AddPiece(piece);
    }

    /// <summary>
    /// Adds one guaranteed drop (amount 1 to 1, chance 1, not scaled) of itemPrefab to the boss's
    /// CharacterDrop. If the boss, its CharacterDrop or the item cannot be found, it logs a warning
    /// and does nothing.
    /// </summary>
    private static void AddBossDrop(string boss, string itemPrefab)
    {
        GameObject bossPrefab = PrefabManager.Instance.GetPrefab(boss);
        CharacterDrop drops = bossPrefab != null ? bossPrefab.GetComponent<CharacterDrop>() : null;
        GameObject item = PrefabManager.Instance.GetPrefab(itemPrefab);
        if (drops == null || item == null)
        {
            Jotunn.Logger.LogWarning($"{itemPrefab}: o chefe {boss} não foi encontrado; o drop não foi adicionado.");
            return;
        }
        // If the same prefab is already in the list, it returns, so running this again never
        // stacks a second drop.
        if (drops.m_drops.Any(d => d.m_prefab == item))
        {
            return;                                    // reload
        }
        drops.m_drops.Add(new CharacterDrop.Drop
        {
            m_prefab = item,
            m_amountMin = 1,
            m_amountMax = 1,
            m_chance = 1f,
            m_dontScale = true,
        });
    }

    /// <summary>Extensão do Altar Rúnico ainda não ativada.</summary>
    public static bool IsInactive(Component extension)
    {
        // Null counts as not inactive, and so does any extension without ExtensionActivation, such
        // as vanilla ones. Only our pieces with the ZDO flag unset return true.
        if (extension == null)
        {
            return false;
        }
        ExtensionActivation activation = extension.GetComponent<ExtensionActivation>();
        return activation != null && !activation.IsActive;
    }

    public static bool HasArk(CraftingStation station)
    {
        // Checks by prefab name among the station's attached extensions. A null station gives
        // false.
        return Has(station, ArkPrefab);
    }

    public static bool HasVault(CraftingStation station)
    {
        return Has(station, VaultPrefab);
    }

    private static bool Has(CraftingStation station, string prefab)
    {
        // Null entries in the list are skipped rather than throwing.
        return station != null && station.m_attachedExtensions.Any(e => e != null &&
            global::Utils.GetPrefabName(e.gameObject) == prefab);
    }

    public static StationExtension Find(CraftingStation station, string prefab)
    {
        // Returns the first matching extension, or null when the station is null or nothing
        // matches.
        return station == null ? null : station.m_attachedExtensions.FirstOrDefault(e => e != null &&
            global::Utils.GetPrefabName(e.gameObject) == prefab);
    }

    /// <summary>
    /// A new dictionary is built on every call. The keys match TextsPt one for one, and $KEY_Use is
    /// left for Localization to replace with the bound key.
    /// </summary>
    public static Dictionary<string, string> TextsEn() => new()
    {
        ["runas_item_arca_danificada"] = "Damaged Ark",
        ["runas_item_arca_danificada_desc"] =
            "A chest of Sindri's craft, cracked and covered in moss, swallowed by Bonemass. " +
            "Restored at the forge, it becomes the Ark of Sindri.",
        ["runas_item_arca_desc"] =
            "The Ark of Sindri, restored. Build it next to the Rune Altar (it adds the Reforge tab); " +
            "dismantled or destroyed, it comes back whole.",
        ["runas_item_pecas_cofre"] = "Runic Vault Parts",
        ["runas_item_pecas_cofre_desc"] =
            "Iron plates and locks from an old vault, kept by the Elder. Restored at the forge, " +
            "they become the Runic Vault.",
        ["runas_item_cofre_desc"] =
            "The Runic Vault, restored. Build it next to the Rune Altar (it adds the Storage tab); " +
            "dismantled or destroyed, it comes back whole, sealed with its contents if anything is stored.",
        ["runas_arca"] = "Ark of Sindri",
        ["runas_arca_desc"] = "Extension of the Rune Altar: adds the Reforge tab. Activate it after building.",
        ["runas_cofre"] = "Runic Vault",
        ["runas_cofre_desc"] = "Extension of the Rune Altar: adds the Storage tab (trophies, runes and materials). Activate it after building.",
        ["runas_ext_activate"] = "[<color=yellow><b>$KEY_Use</b></color>] Activate",
        ["runas_arca_activated"] = "Rune Altar upgraded: the Reforge is now available.",
        ["runas_cofre_activated"] = "Rune Altar upgraded: the Storage is now available.",
    };

    public static Dictionary<string, string> TextsPt() => new()
    {
        ["runas_item_arca_danificada"] = "Arca Danificada",
        ["runas_item_arca_danificada_desc"] =
            "Uma arca feita por Sindri, rachada e coberta de musgo, engolida pelo Bonemass. " +
            "Restaurada na forja, vira a Arca de Sindri.",
        ["runas_item_arca_desc"] =
            "A Arca de Sindri, restaurada. Construa-a perto do Altar Rúnico (acrescenta a aba Reforja); " +
            "desmontada ou destruída, volta inteira.",
        ["runas_item_pecas_cofre"] = "Peças do Cofre Rúnico",
        ["runas_item_pecas_cofre_desc"] =
            "Placas de ferro e fechaduras de um cofre antigo, guardadas pelo Elder. Restauradas na forja, " +
            "viram o Cofre Rúnico.",
        ["runas_item_cofre_desc"] =
            "O Cofre Rúnico, restaurado. Construa-o perto do Altar Rúnico (acrescenta a aba Armazém); " +
            "desmontado ou destruído, volta inteiro, selado com o conteúdo se houver algo guardado.",
        ["runas_arca"] = "Arca de Sindri",
        ["runas_arca_desc"] = "Extensão do Altar Rúnico: acrescenta a aba Reforja. Ative-a depois de construir.",
        ["runas_cofre"] = "Cofre Rúnico",
        ["runas_cofre_desc"] = "Extensão do Altar Rúnico: acrescenta a aba Armazém (troféus, runas e materiais). Ative-o depois de construir.",
        ["runas_ext_activate"] = "[<color=yellow><b>$KEY_Use</b></color>] Ativar",
        ["runas_arca_activated"] = "Altar Rúnico aprimorado: a Reforja está disponível.",
        ["runas_cofre_activated"] = "Altar Rúnico aprimorado: o Armazém está disponível.",
    };

    // — a extensão não ativada não conta como extensão da estação —
    [HarmonyPatch(typeof(StationExtension), nameof(StationExtension.FindExtensions))]
    private static class FindExtensionsPatch
    {
        /// <summary>
        /// Runs after the vanilla search and drops unactivated pieces from its result, so stations
        /// treat them as absent.
        /// </summary>
        private static void Postfix(List<StationExtension> extensions)
        {
            extensions.RemoveAll(e => IsInactive(e));
        }
    }

    [HarmonyPatch(typeof(StationExtension), nameof(StationExtension.GetHoverText))]
    private static class HoverPatch
    {
        private static void Postfix(StationExtension __instance, ref string __result)
        {
            // Only inactive extensions get the extra prompt line. It is localized here so the
            // $KEY_Use placeholder is resolved.
            if (IsInactive(__instance))
            {
                __result += "\n" + Localization.instance.Localize(Texts.T("runas_ext_activate"));
            }
        }
    }
}

/// <summary>
/// Ativação das extensões do Altar Rúnico: a extensão não ativada mostra um
/// feixe de luz; ao ativar (interação do jogador), o estado vai para o ZDO, o
/// feixe some, as runas acendem e a extensão passa a contar para o Altar.
/// </summary>
internal sealed class ExtensionActivation : MonoBehaviour, Interactable
{
    /// <summary>
    /// Set on the prefab by AddExtension, so every placed copy starts with the extension's beam
    /// color and message token.
    /// </summary>
    public Color m_color = Color.white;
    public string m_activatedToken;

    private ZNetView _view;
    private LootBeam _beam;

    // Troca as runas apagadas do modelo pelo material da runa acesa.
    private void SetRunesGlow()
    {
        // If the glow material could not be loaded, the runes stay unlit and activation still
        // works.
        Material acesa = RuneGlow.Material;
        if (acesa == null)
        {
            return;
        }
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            Material[] materials = renderer.sharedMaterials;
            bool changed = false;
            for (int i = 0; i < materials.Length; i++)
            {
                // Only slots whose material name starts with RuneGlow.Off are replaced, and the
                // array is written back only when something changed.
                if (materials[i] != null && materials[i].name.StartsWith(RuneGlow.Off))
                {
                    materials[i] = acesa;
                    changed = true;
                }
            }
            if (changed)
            {
                renderer.sharedMaterials = materials;
            }
        }
    }

    /// <summary>
    /// Reads the networked flag, defaulting to false, so unactivated pieces, unsaved pieces and
    /// pieces with an invalid view all count as inactive.
    /// </summary>
    public bool IsActive => _view != null && _view.IsValid() && _view.GetZDO().GetBool(AltarExtensions.ActiveKey, false);

    private void Awake()
    {
        _view = GetComponent<ZNetView>();
    }

    /// <summary>
    /// Start runs on every client that loads the piece. An active piece only lights its runes. An
    /// inactive one gets a beam and a once-per-second check.
    /// </summary>
    private void Start()
    {
        if (_view == null || !_view.IsValid())
        {
            return;
        }
        if (_view.IsOwner() && global::Utils.GetPrefabName(gameObject) == AltarExtensions.VaultPrefab)
        {
            // This is done only by the ZDO owner and only for the Vault prefab.
            SealedVaultGuard.EnsureId(_view);
        }
        if (IsActive)
        {
            SetRunesGlow();
            return;
        }
        _beam = gameObject.AddComponent<LootBeam>();
        _beam.m_color = m_color;
        _beam.m_height = 2.5f;
        // Polling is what lets a client notice when another player activates the piece.
        InvokeRepeating(nameof(CheckActive), 1f, 1f);
    }

    /// <summary>Acompanha a ativação, também quando outro jogador ativou.</summary>
    private void CheckActive()
    {
        if (!IsActive)
        {
            return;
        }
        // Polling stops on the first pass that sees the flag set. After that the beam is removed
        // and the runes are lit.
        CancelInvoke(nameof(CheckActive));
        if (_beam != null)
        {
            UnityEngine.Object.Destroy(_beam);
        }
        _beam = null;
        SetRunesGlow();
    }

    /// <summary>Ativa a extensão, se o jogador tiver acesso à área.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        // Holding the key, other humanoids and already active pieces are all rejected.
        if (hold || user != Player.m_localPlayer || _view == null || !_view.IsValid() || IsActive)
        {
            return false;
        }
        // em área protegida sem acesso, o aviso vanilla já foi mostrado
        if (!PrivateArea.CheckAccess(transform.position, 0f, true, false))
        {
            // Returning true consumes the interaction without activating the piece.
            return true;
        }
        if (!_view.IsOwner())
        {
            // Ownership is claimed before the ZDO write, so this client is the owner when it sets
            // the flag.
            _view.ClaimOwnership();
        }
        _view.GetZDO().Set(AltarExtensions.ActiveKey, true);
        // Called directly so the beam disappears at once, instead of waiting for the next poll.
        CheckActive();
        AltarFx.Play(AltarFx.Action.Activate, transform.position);
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
            Texts.T(m_activatedToken), 0, null, false, true);
        return true;
    }

    /// <summary>
    /// No item can be used on an extension.
    /// </summary>
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        return false;
    }
}
