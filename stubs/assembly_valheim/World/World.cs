// Stand-in for the game's world state: biomes, weather, ground and global keys, wards, effect areas, game settings and start.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512
    }

    /// <summary>The biome at a point of the world.</summary>
    public static Biome FindBiome(Vector3 point)
    {
        return WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(point) : Biome.Meadows;
    }
}

public partial class WorldGenerator
{
    /// <summary>A round part of the world that is of one biome.</summary>
    public partial class BiomeRegion
    {
        public Vector3 m_center;
        public float m_radius;
        public Heightmap.Biome m_biome;
    }

    public static WorldGenerator instance;

    /// <summary>The biome wherever no region says otherwise.</summary>
    public Heightmap.Biome m_defaultBiome = Heightmap.Biome.Meadows;

    /// <summary>Regions of other biomes (the first containing a point wins).</summary>
    public List<BiomeRegion> m_regions = new List<BiomeRegion>();

    public WorldGenerator()
    {
        instance = this;
    }

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        foreach (BiomeRegion region in m_regions)
        {
            float dx = point.x - region.m_center.x, dz = point.z - region.m_center.z;
            if (dx * dx + dz * dz <= region.m_radius * region.m_radius) return region.m_biome;
        }
        return m_defaultBiome;
    }
}

public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    // The weather now (set by the host).
    public bool m_cold;
    public bool m_freezing;
    public bool m_wet;
    public bool m_night;

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsCold() => instance != null && instance.m_cold;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsFreezing() => instance != null && instance.m_freezing;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsWet() => instance != null && instance.m_wet;

    public static bool IsNight() => instance != null && instance.m_night;
}

public enum GlobalKeys
{
    NoWorkbench,
    TeleportAll,
    DeathKeepEquip
}

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    /// <summary>The height of the ground everywhere.</summary>
    public float m_groundHeight;

    /// <summary>The world's global keys that are set (lower case names).</summary>
    public HashSet<string> m_globalKeys = new HashSet<string>();

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public float GetGroundHeight(Vector3 p) => m_groundHeight;

    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = m_groundHeight;
        return true;
    }

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key.ToString().ToLowerInvariant());

}

/// <summary>A ward: inside its radius only its builder and the players it permits may build, open and take.</summary>
public partial class PrivateArea : MonoBehaviour
{
    public static List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public float m_radius = 32f;
    public bool m_enabled = true;

    [NonSerialized] public Piece m_piece;
    [NonSerialized] public List<long> m_permitted = new List<long>();

    public void Awake()
    {
        m_piece = GetComponent<Piece>();
        ZNetView view = GetComponent<ZNetView>();
        if (view == null || view.IsValid()) m_allAreas.Add(this);
    }

    public void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    public bool IsEnabled() => m_enabled;

    public bool IsPermitted(long playerID) => m_piece != null && m_piece.GetCreator() == playerID || m_permitted.Contains(playerID);

    public bool IsInside(Vector3 point, float radius) => Vector3.Distance(transform.position, point) < m_radius + radius;

    /// <summary>Whether the local player may act at <paramref name="point"/>: no enabled ward that does not permit them covers it.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long me = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        foreach (PrivateArea area in m_allAreas)
            if (area != null && area.IsEnabled() && area.IsInside(point, radius) && !area.IsPermitted(me))
                return false;
        return true;
    }
}

/// <summary>An area with an effect on what is inside it (heat of a fire, a player base…).</summary>
public partial class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        Heat = 1,
        Fire = 2,
        PlayerBase = 4,
        Burning = 8,
        Teleport = 16,
        NoMonsters = 32,
        WarmCozyArea = 64
    }

    public static List<EffectArea> s_allAreas = new List<EffectArea>();

    public Type m_type = Type.None;
    public float m_radius = 3f;

    public void OnEnable()
    {
        ZNetView view = GetComponentInParent<ZNetView>();
        if (view != null && !view.IsValid()) return;
        if (!s_allAreas.Contains(this)) s_allAreas.Add(this);
    }

    public void OnDisable()
    {
        s_allAreas.Remove(this);
    }

    /// <summary>An active area of that type covering the point, or null.</summary>
    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        foreach (EffectArea area in s_allAreas)
            if (area != null && (area.m_type & type) != 0 && area.isActiveAndEnabled
                && Vector3.Distance(area.transform.position, p) < area.m_radius + radius)
                return area;
        return null;
    }
}

public partial class Game : MonoBehaviour
{
    public static Game instance;

    // World settings.
    public static float m_durabilityRate = 1f;
    public static float m_staminaRegenRate = 1f;
    public static int m_worldLevel;

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>The game's "world started" moment: the routed RPCs exist from here on.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (ZRoutedRpc.instance == null) new ZRoutedRpc();
    }
}
