using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Text;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace RunasDeYggdrasil.Altar;

/// <summary>
/// Cofre selado: Cofres Rúnicos guardam o conteúdo no ZDO "RdY_Armazem". Desmontado ou
/// destruído com algo dentro, o Cofre vira um item que carrega esse conteúdo, e o item,
/// construído de novo, devolve tudo.
/// </summary>
internal static class SealedVault
{
    /// <summary>
    /// Key in the sealed item's customData that holds the vault contents as Base64 of the raw
    /// "RdY_Armazem" bytes.
    /// </summary>
    public const string SealedItem = "RdY_CofreSeladoItem";
    public const string SealedPiece = "RdY_CofreRunicoSelado";
    public const string ContentKey = "RdY.CofreConteudo";
    /// <summary>
    /// Continuous hold needed to reactivate, and the number shown in the hold prompt and used for
    /// the progress percentage.
    /// </summary>
    public const float ReactivateSeconds = 10f;

    public static void Register()
    {
        PrefabManager.OnVanillaPrefabsAvailable += Add;
    }

    private static void Add()
    {
        // Unsubscribing makes the item and piece register once, even if the event fires again
        // later.
        PrefabManager.OnVanillaPrefabsAvailable -= Add;

        Color themed = AltarExtensions.VaultColor;

        CustomItem sealed_ = new(SealedItem, "IronScrap");
        ItemDrop.ItemData.SharedData item = sealed_.ItemDrop.m_itemData.m_shared;
        item.m_name = "$runas_item_cofre_selado";
        item.m_description = "$runas_item_cofre_selado_desc";
        item.m_itemType = ItemDrop.ItemData.ItemType.Material;
        // Each item carries one vault's contents in its customData, so two sealed items must never
        // merge into one stack.
        item.m_maxStackSize = 1;
        item.m_weight = 25f;
        item.m_teleportable = true;

        // ícone próprio; sem ele, o ícone da base tingido na cor do Cofre
        Sprite own = EmbeddedSprites.ItemIcon(SealedItem);
        if (own != null)
        {
            item.m_icons = [own];
        }
        else if (item.m_icons != null && item.m_icons.Length > 0)
        {
            item.m_icons = [IconFactory.Tinted(IconFactory.Grayscale(item.m_icons[0]), themed)];
        }

        LootBeam holder = sealed_.ItemPrefab.AddComponent<LootBeam>();
        holder.m_color = themed;
        holder.m_height = 4f;

        ItemManager.Instance.AddItem(sealed_);

        // Sem custo: o dono já trouxe o cofre inteiro.
        PieceConfig config = new()
        {
            Name = "$runas_cofre_selado",
            Description = "$runas_cofre_selado_desc",
            PieceTable = "Hammer",
            Category = "Crafting",
            CraftingStation = "RdY_AltarRunico",
            Requirements = [new RequirementConfig(SealedItem, 1, 0, false)],
        };
        CustomPiece piece = new(SealedPiece, "piece_chest", config);
        foreach (Container container in piece.PiecePrefab.GetComponentsInChildren<Container>(true))
        {
            // DestroyImmediate takes effect at once, so the piece is registered without a
            // Container and holds no chest inventory of its own.
            UnityEngine.Object.DestroyImmediate(container);
        }
        // o mesmo modelo do Cofre
        ModModels.SwapPieceModel(piece.PiecePrefab, "RdY_Modelo_Cofre");
        // escurece os materiais do modelo
        foreach (Renderer renderer in piece.PiecePrefab.GetComponentsInChildren<Renderer>(true))
        {
            Material[] materials = renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i] == null) continue;
                // A new material per slot, because tinting the shared one would also darken every
                // piece that uses the base chest materials.
                Material material = new(materials[i]);
                // The tint is multiplied, so white (1, 1, 1) becomes (0.35, 0.4, 0.45).
                if (material.HasProperty("_Color")) material.color *= new Color(0.35f, 0.4f, 0.45f);
                materials[i] = material;
            }
            renderer.sharedMaterials = materials;
        }
        piece.Piece.m_usage = Piece.UsageTagFlags.DisallowCover;
        piece.Piece.m_isUpgrade = true;
        piece.PiecePrefab.AddComponent<SealedVaultPiece>();
        piece.Piece.m_icon = EmbeddedSprites.ItemIcon(SealedPiece) ?? piece.Piece.m_icon;
        PieceManager.Instance.AddPiece(piece);
    }

    private static bool IsVault(GameObject go)
    {
        return go != null && Utils.GetPrefabName(go) == "RdY_CofreRunico";
    }

    private static bool IsSealed(GameObject go)
    {
        return go != null && Utils.GetPrefabName(go) == SealedPiece;
    }

    private static bool HasContent(ZNetView view)
    {
        // An invalid view counts as empty.
        return view != null && view.IsValid()
            && VaultStorage.Decode(view.GetZDO().GetByteArray("RdY_Armazem")).Count > 0;
    }

    public static Dictionary<string, string> TextsEn()
    {
        return new Dictionary<string, string>
        {
            ["runas_item_cofre_selado"] = "Sealed Runic Vault",
            ["runas_item_cofre_selado_desc"] = "Everything that was stored in the Vault is sealed inside. Build it again next to the Rune Altar and hold E on it for 10 seconds to bring it back.",
            ["runas_cofre_selado"] = "Sealed Runic Vault",
            ["runas_cofre_selado_desc"] = "Rebuilds a sealed Vault (no other cost). Hold E on it for 10 seconds to reactivate it, with everything that was stored.",
            ["runas_cofre_sealed_move"] = "The Vault was sealed with everything inside: build the Sealed Vault next to a Rune Altar and hold E for 10 seconds.",
            ["runas_cofre_hold"] = "[<color=yellow><b>$KEY_Use</b></color>] Hold to reactivate ({0} s)",
            ["runas_cofre_progress"] = "Reactivating... {0}%",
            ["runas_cofre_reactivated"] = "The Runic Vault is active again.",
            ["runas_cofre_no_access"] = "The Vault is in a protected area: only permitted players can use the Storage.",
            ["runas_cofre_in_use"] = "Another player is using the Vault: the Storage is locked for now.",
            ["runas_arca_no_access"] = "The Ark is in a protected area: only permitted players can use the Reforge.",
        };
    }

    public static Dictionary<string, string> TextsPt()
    {
        return new Dictionary<string, string>
        {
            ["runas_item_cofre_selado"] = "Cofre Rúnico Selado",
            ["runas_item_cofre_selado_desc"] = "Tudo o que estava guardado no Cofre está selado aqui dentro. Construa-o de novo perto do Altar Rúnico e segure E nele por 10 segundos para trazê-lo de volta.",
            ["runas_cofre_selado"] = "Cofre Rúnico Selado",
            ["runas_cofre_selado_desc"] = "Reconstrói um Cofre selado (sem outro custo). Segure E nele por 10 segundos para reativá-lo, com tudo o que estava guardado.",
            ["runas_cofre_sealed_move"] = "O Cofre foi selado com tudo dentro: construa o Cofre Selado perto de um Altar Rúnico e segure E por 10 segundos.",
            ["runas_cofre_hold"] = "[<color=yellow><b>$KEY_Use</b></color>] Segure para reativar ({0} s)",
            ["runas_cofre_progress"] = "Reativando... {0}%",
            ["runas_cofre_reactivated"] = "O Cofre Rúnico está ativo de novo.",
            ["runas_cofre_no_access"] = "O Cofre está numa área protegida: só jogadores com permissão usam o Armazém.",
            ["runas_cofre_in_use"] = "Outro jogador está usando o Cofre: o Armazém fica bloqueado por enquanto.",
            ["runas_arca_no_access"] = "A Arca está numa área protegida: só jogadores com permissão usam a Reforja.",
        };
    }

    /// <summary>
    /// Flags shared by the RemovePiece and CanBeRemoved patches. _sealing is set only while a
    /// RemovePiece call is running, and both flags are cleared afterwards.
    /// </summary>
    private static bool _removing;
    private static bool _sealing;

    [HarmonyPatch(typeof(Player), nameof(Player.RemovePiece))]
    private static class RemovePiecePatch
    {
        /// <summary>
        /// Clearing _sealing here keeps a flag left over from an earlier call from showing the
        /// message.
        /// </summary>
        private static void Prefix() { _removing = true; _sealing = false; }
        private static void Postfix(bool __result)
        {
            _removing = false;
            // The message appears only if the removal succeeded and the piece was a vault with
            // content.
            if (__result && _sealing)
            {
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
                    Texts.T("runas_cofre_sealed_move"), 0, null);
            }
            _sealing = false;
        }
    }

    [HarmonyPatch(typeof(Piece), nameof(Piece.CanBeRemoved))]
    private static class CanRemovePatch
    {
        private static void Postfix(Piece __instance, bool __result)
        {
            // CanBeRemoved consultado fora do RemovePiece não sela nada.
            if (__result && _removing && IsVault(__instance.gameObject)
                && HasContent(__instance.GetComponent<ZNetView>()))
            {
                _sealing = true;
            }
        }
    }

    // Desmontado ou derrubado, WearNTear.Destroy remove a peça e o conteúdo sumiria com ela.
    // Aqui o item passa a carregar o conteúdo do cofre, e o blockDrop impede que a peça
    // solte os materiais da receita.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Destroy))]
    private static class DestroyPatch
    {
        private static void Prefix(WearNTear __instance, ref bool blockDrop)
        {
            // On an exception the destroy goes on with blockDrop unchanged.
            try
            {
                if (!IsVault(__instance.gameObject) && !IsSealed(__instance.gameObject)) return;

                ZNetView view = __instance.GetComponent<ZNetView>();
                // Only the ZDO owner acts, so exactly one client drops the item and clears the
                // ZDO.
                if (view == null || !view.IsValid() || !view.IsOwner()) return;

                byte[] contents = view.GetZDO().GetByteArray("RdY_Armazem");
                Transform spot = __instance.transform;

                if (VaultStorage.Decode(contents).Count == 0)
                {
                    // An empty vault falls through with the normal drop. Only an empty sealed
                    // piece is turned back into a vault item.
                    if (!IsSealed(__instance.gameObject)) return;
                    // Vazio não vira Selado: volta ao próprio Cofre, para ele poder guardar.
                    GameObject vault = ObjectDB.instance.GetItemPrefab("RdY_CofreRunicoItem");
                    if (vault == null) return;
                    ItemDrop.DropItem(ModItems.Create(vault, 1), 1, spot.position + Vector3.up * 0.6f, spot.rotation);
                    blockDrop = true;
                    return;
                }

                GameObject prefab = ObjectDB.instance.GetItemPrefab(SealedItem);
                if (prefab == null) return;

                ItemDrop.ItemData sealed_ = ModItems.Create(prefab, 1);
                if (sealed_.m_customData == null) sealed_.m_customData = new Dictionary<string, string>();
                sealed_.m_customData[ContentKey] = Convert.ToBase64String(contents);
                // The item takes the vault's id, creating one if needed. While any vault or sealed
                // piece in the world still has this id, the server treats the item as a copy.
                sealed_.m_customData[SealedVaultGuard.ItemIdKey] = SealedVaultGuard.EnsureId(view);

                Transform origem = __instance.transform;
                ItemDrop.DropItem(sealed_, 1, origem.position + Vector3.up * 0.6f, origem.rotation);
                // Já dentro do item: o ZDO não fica com uma segunda cópia do conteúdo.
                view.GetZDO().Set("RdY_Armazem", new byte[0]);
                blockDrop = true;
                Logger.LogInfo("Cofre Rúnico desmontado ou destruído: o conteúdo foi para o Cofre Selado.");
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Cofre Selado: " + ex.Message);
            }
        }
    }
}

/// <summary>
/// Não guarda nada: existe só para trazer o conteúdo de volta. A reconstrução sempre sai
/// ativada, com tudo o que estava guardado.
/// </summary>
internal sealed class SealedVaultPiece : MonoBehaviour, Interactable, Hoverable, IPlaced
{
    /// <summary>
    /// Taken in Awake so OnPlaced, which can run before Start, already has it.
    /// </summary>
    private ZNetView _view;

    private void Awake()
    {
        _view = GetComponent<ZNetView>();
    }

    private void Start()
    {
        if (_view == null || !_view.IsValid()) return;

        // Brilho para o cofre selado chamar a atenção no mundo.
        LootBeam beam = gameObject.AddComponent<LootBeam>();
        beam.m_color = AltarExtensions.VaultBeam;
        // peça baixa: feixe mais curto que o do item.
        beam.m_height = 2.5f;
    }

    // Chamado na colocação da peça.
    public void OnPlaced()
    {
        // Only the placing client has the item in its inventory, so only it fills the ZDO.
        Player player = Player.m_localPlayer;
        if (player == null || _view == null || !_view.IsValid()) return;

        foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
        {
            // The first sealed item with contents in the inventory supplies both the contents and
            // the id. The return after the match keeps a second item's contents from overwriting
            // it.
            if (item.m_dropPrefab == null || item.m_dropPrefab.name != SealedVault.SealedItem) continue;
            if (item.m_customData == null) continue;
            if (!item.m_customData.TryGetValue(SealedVault.ContentKey, out string encoded)) continue;

            // Herda o id do item.
            if (item.m_customData.TryGetValue(SealedVaultGuard.ItemIdKey, out string id))
                _view.GetZDO().Set(SealedVaultGuard.ZdoIdKey, id);

            try
            {
                _view.GetZDO().Set("RdY_Armazem", Convert.FromBase64String(encoded));
            }
            catch (Exception ex)
            {
                // A decode failure leaves the piece empty. Destroying it then drops a plain vault
                // item.
                Logger.LogWarning("Cofre Selado: conteúdo ilegível (" + ex.Message + ").");
            }
            return;
        }
    }

    public string GetHoverName()
    {
        return Localization.instance.Localize("$runas_cofre_selado");
    }

    public float GetHoverOffset()
    {
        return 0f;
    }

    private float _holdStart = -1f;
    private float _lastHold;

    // Hoverable não avisa quando o olhar sai: o progresso só aparece enquanto o hold foi
    // renovado há menos de meio segundo.
    public string GetHoverText()
    {
        string name = Localization.instance.Localize("$runas_cofre_selado");
        // While the hold is fresh, progress is shown instead of the prompt. At 4 s into the 10 s
        // hold it reads 40%.
        bool held = _holdStart >= 0f && Time.time - _lastHold < 0.5f;
        string prompt = held
            ? Texts.T("runas_cofre_progress", Mathf.FloorToInt(Mathf.Clamp01((Time.time - _holdStart) / SealedVault.ReactivateSeconds) * 100f))
            : Localization.instance.Localize(Texts.T("runas_cofre_hold", SealedVault.ReactivateSeconds.ToString("0")));
        return $"{name}\n{prompt}";
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (user != Player.m_localPlayer || _view == null || !_view.IsValid()) return false;

        // The timer restarts on a fresh press, or after a gap of more than 0.5 s. Looking away and
        // back starts the count again.
        if (!hold || _holdStart < 0f || Time.time - _lastHold > 0.5f) _holdStart = Time.time;
        _lastHold = Time.time;
        // Returning true while still short of ReactivateSeconds keeps the use key counting without
        // reactivating.
        if (Time.time - _holdStart < SealedVault.ReactivateSeconds) return true;

        // Reset before Reactivate, so a hold that continues past the end starts a new count.
        _holdStart = -1f;
        Reactivate();
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        return false;
    }

    private void Reactivate()
    {
        GameObject vaultPrefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("RdY_CofreRunico") : null;
        if (vaultPrefab == null) return;

        // Ownership is claimed first so the following writes to this ZDO, and the Destroy, take
        // effect.
        if (!_view.IsOwner()) _view.ClaimOwnership();
        // A missing array becomes empty, and the new vault starts with nothing stored.
        byte[] contents = _view.GetZDO().GetByteArray("RdY_Armazem") ?? new byte[0];

        GameObject fresh = UnityEngine.Object.Instantiate(vaultPrefab, transform.position, transform.rotation);
        ZNetView freshView = fresh.GetComponent<ZNetView>();
        if (freshView != null && freshView.IsValid())
        {
            freshView.GetZDO().Set("RdY_Armazem", contents);
            // "RdY_Ativada" set to true makes the rebuilt vault come back active.
            freshView.GetZDO().Set("RdY_Ativada", true);
            // o novo Cofre herda o id deste, para a checagem de duplicatas continuar a achá-lo.
            string id = _view.GetZDO().GetString(SealedVaultGuard.ZdoIdKey, "");
            if (!string.IsNullOrEmpty(id)) freshView.GetZDO().Set(SealedVaultGuard.ZdoIdKey, id);
        }
        // o selado fica vazio: o conteúdo já passou para o novo Cofre.
        _view.GetZDO().Set("RdY_Armazem", new byte[0]);

        AltarFx.Play(AltarFx.Action.Reactivate, transform.position);
        // ZNetScene.Destroy removes the networked object. Because of the clear above, the sealed
        // piece is empty at that point, so the empty path in DestroyPatch takes over if it runs.
        ZNetScene.instance.Destroy(gameObject);
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, Texts.T("runas_cofre_reactivated"), 0, null);
    }
}

/// <summary>
/// O item do cofre selado carrega o conteúdo na customData, que vai para o save do jogador.
///
/// Cada cofre tem um id no ZDO, que o item herda ao ser criado. Se o mundo ainda tem um
/// Cofre Rúnico ou um Cofre Selado com o mesmo id de um item do jogador, o item é uma cópia
/// e é apagado do inventário.
///
/// O servidor confere o mundo; o cliente envia os ids que carrega no login e apaga as
/// cópias que o servidor apontar.
/// </summary>
internal static class SealedVaultGuard
{
    public const string ZdoIdKey = "RdY_CofreId";
    public const string ItemIdKey = "RdY.CofreId";

    private const string CheckRpc = "RdY_CofreSeladoCheck";
    private const string DuplicateRpc = "RdY_CofreSeladoDuplicado";

    /// <summary>
    /// Garante que o cofre tenha um id no ZDO, criando um se faltar.
    /// </summary>
    public static string EnsureId(ZNetView view)
    {
        // An empty id means no id. The login check filters empty ids out, so such an item is never
        // checked.
        if (view == null || !view.IsValid()) return "";

        ZDO zdo = view.GetZDO();
        string id = zdo.GetString(ZdoIdKey, "");
        if (!string.IsNullOrEmpty(id)) return id;

        // "N" gives 32 hex digits without dashes.
        id = Guid.NewGuid().ToString("N");
        // Ownership is needed for the Set to take effect on this ZDO.
        if (!view.IsOwner()) view.ClaimOwnership();
        zdo.Set(ZdoIdKey, id);
        return id;
    }

    private static string IdOf(ItemDrop.ItemData item)
    {
        // Returns null for anything but a sealed item that carries an id.
        return item?.m_dropPrefab != null && item.m_dropPrefab.name == SealedVault.SealedItem
            && item.m_customData != null
            && item.m_customData.TryGetValue(ItemIdKey, out string id)
                ? id
                : null;
    }

    private static IEnumerable<Inventory> PlayerInventories(Player player)
    {
        yield return player.GetInventory();
        // The bag may be absent, and then only the main inventory is searched.
        Inventory bag = BagStorage.Current(player);
        if (bag != null) yield return bag;
    }

    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    private static class RegisterPatch
    {
        private static void Postfix()
        {
            // Registered at Game.Start on both server and client. OnCheck ignores calls on clients
            // and OnDuplicates needs a local player.
            ZRoutedRpc.instance.Register<ZPackage>(CheckRpc, OnCheck);
            ZRoutedRpc.instance.Register<ZPackage>(DuplicateRpc, OnDuplicates);
        }
    }

    /// <summary>
    /// O cliente envia os ids que carrega e recebe de volta os que já existem no mundo.
    /// </summary>
    private static void OnCheck(long sender, ZPackage pkg)
    {
        // Only the server can see every ZDO in the world.
        if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

        HashSet<string> pedidos = new();
        int n = pkg.ReadInt();
        for (int i = 0; i < n; i++) pedidos.Add(pkg.ReadString());

        // O Cofre e o Cofre Selado guardam o id do mesmo jeito: os dois contam como cofre no mundo.
        HashSet<string> existentes = new();
        foreach (string prefab in new[] { "RdY_CofreRunico", SealedVault.SealedPiece })
        {
            List<ZDO> cofres = new();
            int token = 0;
            // Repete até a varredura terminar.
            while (!ZDOMan.instance.GetAllZDOsWithPrefabIterative(prefab, cofres, ref token)) { }
            foreach (ZDO zdo in cofres)
            {
                string id = zdo.GetString(ZdoIdKey, "");
                // Vaults without an id have "", which never matches because clients never send
                // empty ids.
                if (pedidos.Contains(id)) existentes.Add(id);
            }
        }
        // No reply when nothing matches, so the client keeps all its items.
        if (existentes.Count == 0) return;

        ZPackage resposta = new();
        resposta.Write(existentes.Count);
        foreach (string id in existentes) resposta.Write(id);
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, DuplicateRpc, resposta);
    }

    /// <summary>
    /// Remove do inventário e da mochila os Cofres Selados cujo id ainda existe no mundo.
    /// </summary>
    private static void OnDuplicates(long sender, ZPackage pkg)
    {
        if (ZRoutedRpc.instance == null || sender != ZRoutedRpc.instance.GetServerPeerID()) return;
        Player player = Player.m_localPlayer;
        if (player == null) return;

        HashSet<string> dup = new();
        int n = pkg.ReadInt();
        for (int i = 0; i < n; i++) dup.Add(pkg.ReadString());

        int removidos = 0;
        foreach (Inventory inv in PlayerInventories(player).ToList())
        {
            // ToList copies the matches first, so removing items does not change the collection
            // being read. Items without an id become "", which is never in the set.
            foreach (ItemDrop.ItemData item in inv.GetAllItems().Where(it => dup.Contains(IdOf(it) ?? "")).ToList())
            {
                inv.RemoveItem(item);
                removidos++;
            }
        }
        if (removidos == 0) return;

        Logger.LogWarning($"Cofre Selado: {removidos} cópia(s) de Cofre que ainda existe no mundo foi(ram) removida(s) do inventário.");
    }

    /// <summary>
    /// No login, envia ao servidor os ids dos Cofres Selados do inventário e da mochila.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    private static class SpawnPatch
    {
        private static void Postfix(Player __instance)
        {
            // Every player spawns on every client, so this guard makes only the local player's
            // items get sent.
            if (__instance != Player.m_localPlayer) return;
            if (ZRoutedRpc.instance == null) return;

            List<string> ids = PlayerInventories(__instance).SelectMany(inv => inv.GetAllItems())
                .Select(IdOf).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            if (ids.Count == 0) return;

            ZPackage pacote = new();
            pacote.Write(ids.Count);
            foreach (string id in ids) pacote.Write(id);

            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), CheckRpc, pacote);
        }
    }
}
