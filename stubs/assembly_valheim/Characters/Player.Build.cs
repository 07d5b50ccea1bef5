// Stand-in for the game's player, building and crafting part: placement, pieces, requirements and resources.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Player
{
    public enum RequirementMode
    {
        CanBuild,
        IsKnown,
        CanAlmostBuild
    }

    public enum PlacementStatus
    {
        Valid,
        Invalid,
        PrivateZone,
        NoWorkbench,
        ExtensionMissingStation
    }

    [NonSerialized] public PieceTable m_buildPieces;
    [NonSerialized] public GameObject m_placementGhost;
    [NonSerialized] public PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    [NonSerialized] public bool m_placementGhostValid;

    /// <summary>What the player looks at (the host sets it before an interaction).</summary>
    [NonSerialized] public GameObject m_hovering;

    public override void SetupEquipment()
    {
        base.SetupEquipment();
        PieceTable table = m_rightItem != null ? m_rightItem.m_shared.m_buildPieces : null;
        if (table != m_buildPieces)
        {
            m_buildPieces = table;
            SetupPlacementGhost();
        }
        UpdateModifiers();
    }

    public GameObject GetHoverObject() => m_hovering;

    /// <summary>The piece looked at while building.</summary>
    public Piece GetHoveringPiece() => InPlaceMode() && m_hovering != null ? m_hovering.GetComponentInParent<Piece>() : null;

    public bool InPlaceMode() => m_buildPieces != null;

    public Piece GetSelectedPiece() => m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;

    public bool NoCostCheat() => m_noPlacementCost;

    /// <summary>Stamina one use of the build tool costs.</summary>
    public float GetBuildStamina()
    {
        Attack attack = m_rightItem != null ? m_rightItem.m_shared.m_attack : null;
        return attack != null ? attack.m_attackStamina : 0f;
    }

    /// <summary>With a build tool in hand, the build menu key opens the build menu (or closes it), when no window is open.</summary>
    public void UpdateBuildMenu()
    {
        if (BuildUi.instance == null || !TakeInput() || !ZInput.GetButtonDown("BuildMenu")) return;
        if (BuildUi.IsVisible()) BuildUi.instance.CloseBuildMenu();
        else if (!InventoryGui.IsVisible()) BuildUi.instance.OpenBuildMenu();
    }

    /// <summary>Selects a piece of the build menu and makes its ghost.</summary>
    public void SetSelectedPiece(Piece piece)
    {
        if (m_buildPieces == null || piece == null) return;
        m_buildPieces.SetSelectedPiece(piece);
        SetupPlacementGhost();
    }

    /// <summary>A copy of the selected piece that only shows where it would go (no network object).</summary>
    public void SetupPlacementGhost()
    {
        if (m_placementGhost != null) Destroy(m_placementGhost);
        m_placementGhost = null;
        Piece piece = GetSelectedPiece();
        if (piece == null) return;
        bool saved = ZNetView.m_forceDisableInit;
        ZNetView.m_forceDisableInit = true;
        try { m_placementGhost = Instantiate(piece.gameObject); }
        finally { ZNetView.m_forceDisableInit = saved; }
        m_placementGhost.name = piece.gameObject.name;
        m_placementGhost.transform.position = transform.position + transform.forward * 2f;
        m_placementGhost.transform.rotation = transform.rotation;
    }

    /// <summary>
    /// Where the ghost would go and whether it may: it needs its station in range (an extension a station near
    /// it) and a place no ward forbids.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null)
        {
            m_placementStatus = PlacementStatus.Invalid;
            return;
        }
        Piece piece = m_placementGhost.GetComponent<Piece>();
        Vector3 pos = m_placementGhost.transform.position;
        m_placementStatus = PlacementStatus.Valid;
        StationExtension extension = m_placementGhost.GetComponent<StationExtension>();
        if (extension != null && extension.FindClosestStationInRange(pos) == null)
            m_placementStatus = PlacementStatus.ExtensionMissingStation;
        else if (piece != null && piece.m_craftingStation != null && !m_noPlacementCost
                 && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, pos))
            m_placementStatus = PlacementStatus.NoWorkbench;
        else if (!PrivateArea.CheckAccess(pos, 0f, flashGuardStone))
            m_placementStatus = PlacementStatus.PrivateZone;
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
    }

    public void SetPlacementGhostValid(bool valid) => m_placementGhostValid = valid;

    /// <summary>Places the selected piece where its ghost is, when the ghost's place is valid (the repair entry repairs).</summary>
    public bool TryPlacePiece(Piece piece)
    {
        if (piece != null && piece.m_repairPiece)
        {
            Repair(m_rightItem, piece);
            return true;
        }
        UpdatePlacementGhost(true);
        if (m_placementGhost == null || piece == null) return false;
        if (m_placementStatus != PlacementStatus.Valid)
        {
            Message(MessageHud.MessageType.Center, m_placementStatus == PlacementStatus.PrivateZone ? "$msg_privatezone"
                : m_placementStatus == PlacementStatus.NoWorkbench ? "$msg_missingstation"
                : m_placementStatus == PlacementStatus.ExtensionMissingStation ? "$msg_extensionmissingstation" : "$msg_invalidplacement");
            return false;
        }
        return PlacePiece(piece, m_placementGhost.transform.position, m_placementGhost.transform.rotation, true);
    }

    /// <summary>Builds a piece at a place: needs its requirements, pays its resources, tells the piece it was placed.</summary>
    public bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        if (!HaveRequirements(piece, RequirementMode.CanBuild))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return false;
        }
        GameObject go;
        bool saved = ZNetView.m_forceDisableInit;
        ZNetView.m_forceDisableInit = false;
        try { go = Instantiate(piece.gameObject, pos, rot); }
        finally { ZNetView.m_forceDisableInit = saved; }
        Piece placed = go.GetComponent<Piece>();
        if (placed != null)
        {
            placed.SetCreator(m_playerID);
            placed.m_placeEffect.Create(pos, rot, go.transform);
        }
        foreach (IPlaced p in go.GetComponentsInChildren<IPlaced>(true)) p.OnPlaced();
        if (!m_noPlacementCost) ConsumeResources(piece.m_resources, 0);
        if (doAttack) UseStamina(GetBuildStamina());
        return true;
    }

    /// <summary>Whether the player may take this piece down (its station must be near, unless building is free).</summary>
    public bool CheckCanRemovePiece(Piece piece)
    {
        if (piece == null) return false;
        if (!m_noPlacementCost && piece.m_craftingStation != null
            && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingstation");
            return false;
        }
        return true;
    }

    /// <summary>In place mode, the Remove button (while the player takes keys) takes down the piece looked at.</summary>
    public void UpdateRemove()
    {
        PlayerController controller = GetComponent<PlayerController>();
        if (!InPlaceMode() || !TakeInput() || (controller != null && !controller.TakeInput())) return;
        if (ZInput.GetButtonDown("Remove")) RemovePiece();
    }

    /// <summary>Takes down the piece looked at; its resources drop.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemovePiece()
    {
        Piece piece = GetHoveringPiece();
        if (piece == null || !piece.CanBeRemoved() || !CheckCanRemovePiece(piece)) return false;
        if (!PrivateArea.CheckAccess(piece.transform.position, 0f)) return false;
        WearNTear wnt = piece.GetComponent<WearNTear>();
        if (wnt != null) wnt.Remove();
        else
        {
            piece.DropResources();
            if (ZNetScene.instance != null) ZNetScene.instance.Destroy(piece.gameObject);
            else Destroy(piece.gameObject);
        }
        m_hovering = null;
        return true;
    }

    /// <summary>Repairs the piece looked at with the build tool.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        if (!InPlaceMode()) return;
        Piece piece = GetHoveringPiece();
        if (piece == null || !CheckCanRemovePiece(piece) || !PrivateArea.CheckAccess(piece.transform.position, 0f)) return;
        WearNTear wnt = piece.GetComponent<WearNTear>();
        if (wnt == null || !wnt.Repair())
        {
            Message(MessageHud.MessageType.TopLeft, piece.m_name + " $msg_doesnotneedrepair");
            return;
        }
        FaceLookDirection();
        if (toolItem != null) m_zanim.SetTrigger(toolItem.m_shared.m_attack.m_attackAnimation);
        piece.m_placeEffect.Create(piece.transform.position, piece.transform.rotation);
        Message(MessageHud.MessageType.TopLeft, "$msg_repaired " + piece.m_name);
        UseStamina(GetBuildStamina());
        if (toolItem != null)
        {
            UseEitr(toolItem.m_shared.m_attack.m_attackEitr);
            if (toolItem.m_shared.m_useDurability) toolItem.m_durability -= toolItem.m_shared.m_useDurabilityDrain * Game.m_durabilityRate;
        }
    }

    // ---- requirements ----

    /// <summary>Whether the player can build the piece (CanBuild), knows all its materials (IsKnown) or knows some (CanAlmostBuild).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece == null) return false;
        if (mode == RequirementMode.CanBuild && piece.m_craftingStation != null && !m_noPlacementCost
            && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position))
            return false;
        if (mode == RequirementMode.CanBuild && m_noPlacementCost) return true;
        bool anyKnown = false;
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req.m_resItem == null) continue;
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            bool known = m_knownMaterial.Contains(name);
            anyKnown |= known;
            if (mode == RequirementMode.IsKnown && !known) return false;
            if (mode == RequirementMode.CanBuild && m_inventory.CountItems(name) < req.GetAmount(0)) return false;
        }
        return mode != RequirementMode.CanAlmostBuild || anyKnown || piece.m_resources.Length == 0;
    }

    /// <summary>Whether the player can craft the recipe at a quality: its station near (at the level needed) and the items.</summary>
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (recipe == null) return false;
        if (recipe.m_craftingStation != null && !m_noPlacementCost)
        {
            CraftingStation station = GetCurrentCraftingStation();
            if (station == null || station.m_name != recipe.m_craftingStation.m_name
                || station.GetLevel() < recipe.GetRequiredStationLevel(qualityLevel))
                return false;
        }
        return m_noPlacementCost || HaveRequirementItems(recipe, discover, qualityLevel, amount);
    }

    /// <summary>Whether the inventory holds every resource of the recipe (times <paramref name="amount"/>).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req.m_resItem == null) continue;
            int need = req.GetAmount(qualityLevel) * amount;
            if (need <= 0) continue;
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            if (discover ? !m_knownMaterial.Contains(name) : m_inventory.CountItems(name) < need) return false;
        }
        return true;
    }

    /// <summary>Takes the resources out of the inventory.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements)
        {
            if (req.m_resItem == null) continue;
            int amount = req.GetAmount(qualityLevel) * multiplier;
            if (amount > 0) m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality);
        }
    }

    // ---- crafting ----

    /// <summary>The station the player works at while still near it.</summary>
    public CraftingStation GetCurrentCraftingStation()
    {
        if (m_currentStation != null && Vector3.Distance(m_currentStation.transform.position, transform.position) > m_currentStation.m_useDistance * 2f)
            m_currentStation = null;
        return m_currentStation;
    }

    public void SetCraftingStation(CraftingStation station) => m_currentStation = station;

    /// <summary>The recipes that can be made here: those without a station, or of the station the player works at.</summary>
    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        available.Clear();
        if (ObjectDB.instance == null) return;
        CraftingStation station = GetCurrentCraftingStation();
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (recipe == null || !recipe.m_enabled || recipe.m_item == null) continue;
            if (recipe.m_craftingStation == null ? station == null : station != null && station.m_name == recipe.m_craftingStation.m_name)
                available.Add(recipe);
        }
    }
}
