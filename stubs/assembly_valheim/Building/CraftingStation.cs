// Stand-in for the game's crafting station (CraftingStation) and its upgrades (StationExtension): level, range, lookups, use.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CraftingStation : MonoBehaviour, Hoverable, Interactable
{
    /// <summary>Every station in the world.</summary>
    public static List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";

    /// <summary>How far from the station pieces that need it can be built.</summary>
    public float m_rangeBuild = 20f;

    /// <summary>How close a player must stand to use it.</summary>
    public float m_useDistance = 2f;

    public bool m_craftRequireRoof;
    public bool m_craftRequireFire;
    public GameObject m_areaMarker;
    public EffectList m_craftItemEffects = new EffectList();
    public EffectList m_craftItemDoneEffects = new EffectList();

    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public List<StationExtension> m_attachedExtensions = new List<StationExtension>();

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if ((m_nview == null || m_nview.IsValid()) && !m_allStations.Contains(this)) m_allStations.Add(this);
    }

    /// <summary>The station is in the world's list (from Awake on) and hides its marker.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (m_nview != null && !m_nview.IsValid()) return;
        if (!m_allStations.Contains(this)) m_allStations.Add(this);
        if (m_areaMarker != null) m_areaMarker.SetActive(false);
    }

    public void OnDestroy()
    {
        m_allStations.Remove(this);
    }

    /// <summary>The station keeps its list of the extensions attached to it current.</summary>
    public void Update()
    {
        if (m_nview != null && !m_nview.IsValid()) return;
        StationExtension.FindExtensions(this, transform.position, m_attachedExtensions);
    }

    public float GetStationBuildRange() => m_rangeBuild;

    /// <summary>1, plus one for each kind of extension attached (looked up anew unless told not to).</summary>
    public int GetLevel(bool checkExtensions = true)
    {
        if (checkExtensions) StationExtension.FindExtensions(this, transform.position, m_attachedExtensions);
        var kinds = new HashSet<string>();
        foreach (StationExtension extension in m_attachedExtensions)
            if (extension != null) kinds.Add(Utils.GetPrefabName(extension.gameObject));
        return 1 + kinds.Count;
    }

    /// <summary>Shows the ring of the build range for a moment.</summary>
    public void ShowAreaMarker()
    {
        if (m_areaMarker == null) return;
        m_areaMarker.SetActive(true);
        CancelInvoke("HideMarker");
        Invoke("HideMarker", 0.5f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideMarker()
    {
        if (m_areaMarker != null) m_areaMarker.SetActive(false);
    }

    /// <summary>A station of that name whose build range reaches <paramref name="point"/>, or null.</summary>
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation station in m_allStations)
            if (station != null && station.m_name == name
                && Vector3.Distance(station.transform.position, point) < station.GetStationBuildRange())
                return station;
        return null;
    }

    /// <summary>The nearest station of that name within <paramref name="range"/> of <paramref name="point"/>, or null.</summary>
    public static CraftingStation FindClosestStationInRange(string name, Vector3 point, float range)
    {
        CraftingStation best = null;
        float bestDistance = range;
        foreach (CraftingStation station in m_allStations)
        {
            if (station == null || station.m_name != name) continue;
            float d = Vector3.Distance(station.transform.position, point);
            if (d <= bestDistance)
            {
                best = station;
                bestDistance = d;
            }
        }
        return best;
    }

    public string GetHoverName() => m_name;

    public string GetHoverText() => m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use";

    /// <summary>Using the station: the player works at it and the crafting window opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        if (repeat || !(user is Player player) || player != Player.m_localPlayer) return false;
        player.SetCraftingStation(this);
        if (InventoryGui.instance != null) InventoryGui.instance.Show(null, 3);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public partial class StationExtension : MonoBehaviour, Hoverable
{
    /// <summary>Every extension in the world.</summary>
    public static List<StationExtension> m_allExtensions = new List<StationExtension>();

    /// <summary>The station this upgrades (by the station's name).</summary>
    public CraftingStation m_craftingStation;

    /// <summary>How far from its station an extension counts.</summary>
    public float m_maxStationDistance = 5f;

    [NonSerialized] public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.IsValid()) m_allExtensions.Add(this);
    }

    public void OnDestroy()
    {
        m_allExtensions.Remove(this);
    }

    /// <summary>The nearest station this extension can be attached to from <paramref name="point"/>.</summary>
    public CraftingStation FindClosestStationInRange(Vector3 point)
    {
        return m_craftingStation == null ? null
            : CraftingStation.FindClosestStationInRange(m_craftingStation.m_name, point, m_maxStationDistance);
    }

    /// <summary>Fills <paramref name="extensions"/> with the extensions of <paramref name="station"/>'s kind near <paramref name="pos"/>.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void FindExtensions(CraftingStation station, Vector3 pos, List<StationExtension> extensions)
    {
        extensions.Clear();
        foreach (StationExtension extension in m_allExtensions)
        {
            if (extension == null || extension.m_craftingStation == null || station == null) continue;
            if (extension.m_craftingStation.m_name != station.m_name) continue;
            if (Vector3.Distance(extension.transform.position, pos) < extension.m_maxStationDistance)
                extensions.Add(extension);
        }
    }

    public string GetHoverName() => m_craftingStation != null ? m_craftingStation.m_name : "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        Piece piece = GetComponent<Piece>();
        return piece != null ? piece.m_name : GetHoverName();
    }
}
