// Stand-in for the game's network manager (ZNet): this process is the server and the only peer.
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>Whether this process is the server; the host may set it before starting the world.</summary>
    public bool m_isServer = true;

    /// <summary>Seconds of world time at the start of this run (added to the frame clock).</summary>
    public double m_netTime;

    /// <summary>The network's start: the routed RPCs exist from here on.</summary>
    public void Awake()
    {
        instance = this;
        if (ZRoutedRpc.instance == null) new ZRoutedRpc();
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool IsServer() => m_isServer;

    /// <summary>Whether the local player may use admin commands: here the player is the host.</summary>
    public bool LocalPlayerIsAdminOrHost() => m_isServer;

    public double GetTimeSeconds() => m_netTime + Time.time;
}
