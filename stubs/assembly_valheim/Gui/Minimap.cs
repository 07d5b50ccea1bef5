// Stands in for the game's Minimap: which parts of the world are explored (around the player), the map's mode, its pin-name field.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Minimap : MonoBehaviour
{
    public enum MapMode
    {
        None,
        Small,
        Large
    }

    private static Minimap m_instance;

    public static Minimap instance => m_instance;

    public MapMode m_mode = MapMode.Small;

    /// <summary>World size of one explored cell.</summary>
    public float m_pixelSize = 64f;

    /// <summary>How far around the local player the map is explored as it moves.</summary>
    public float m_exploreRadius = 100f;

    /// <summary>The explored cells (world position divided by m_pixelSize, rounded down).</summary>
    public HashSet<(int x, int y)> m_explored = new HashSet<(int x, int y)>();

    /// <summary>Whether the pin-name field has the keyboard.</summary>
    public bool m_nameInputActive;

    public void Awake()
    {
        m_instance = this;
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    /// <summary>Each frame the map is explored around the local player.</summary>
    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player != null) Explore(player.transform.position, m_exploreRadius);
    }

    public static bool IsOpen() => m_instance != null && m_instance.m_mode == MapMode.Large;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool InTextInput() => m_instance != null && m_instance.m_mode == MapMode.Large && m_instance.m_nameInputActive;

    /// <summary>Marks the point's cell and every cell whose centre is within the radius as explored; true when any was new.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Explore(Vector3 p, float radius)
    {
        int reach = Mathf.CeilToInt(radius / m_pixelSize);
        int cx = Mathf.FloorToInt(p.x / m_pixelSize);
        int cy = Mathf.FloorToInt(p.z / m_pixelSize);
        // The cell the point is in is always seen, however small the radius.
        bool any = m_explored.Add((cx, cy));
        for (int y = cy - reach; y <= cy + reach; y++)
        {
            for (int x = cx - reach; x <= cx + reach; x++)
            {
                float wx = (x + 0.5f) * m_pixelSize - p.x;
                float wy = (y + 0.5f) * m_pixelSize - p.z;
                if (wx * wx + wy * wy > radius * radius) continue;
                if (m_explored.Add((x, y))) any = true;
            }
        }
        return any;
    }

    public bool IsExplored(Vector3 worldPoint) =>
        m_explored.Contains((Mathf.FloorToInt(worldPoint.x / m_pixelSize), Mathf.FloorToInt(worldPoint.z / m_pixelSize)));
}
