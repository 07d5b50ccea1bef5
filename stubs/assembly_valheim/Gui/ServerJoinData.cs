// Stands in for the game's ServerJoinData and ServerJoinDataDedicated: which server the title screen joins.
using System;

public partial class ServerJoinData
{
    public ServerJoinDataDedicated m_dedicated;

    public ServerJoinData()
    {
    }

    public ServerJoinData(ServerJoinDataDedicated dedicated)
    {
        m_dedicated = dedicated;
    }

    public bool IsValid() => m_dedicated != null && m_dedicated.IsValid();

    public override string ToString() => m_dedicated != null ? m_dedicated.ToString() : "(none)";
}

/// <summary>A dedicated server by address: "host" or "host:port" (the port defaults to 2456).</summary>
public partial class ServerJoinDataDedicated
{
    public const ushort DefaultPort = 2456;

    public string m_host = "";
    public ushort m_port = DefaultPort;

    public ServerJoinDataDedicated(string address)
    {
        address = (address ?? "").Trim();
        int colon = address.LastIndexOf(':');
        if (colon > 0 && ushort.TryParse(address.Substring(colon + 1), out ushort port))
        {
            m_host = address.Substring(0, colon);
            m_port = port;
        }
        else
        {
            m_host = address;
        }
    }

    public bool IsValid() => !string.IsNullOrEmpty(m_host);

    public override string ToString() => m_host + ":" + m_port;

    public override bool Equals(object obj) =>
        obj is ServerJoinDataDedicated other && string.Equals(other.m_host, m_host, StringComparison.OrdinalIgnoreCase) && other.m_port == m_port;

    public override int GetHashCode() => (m_host ?? "").ToLowerInvariant().GetHashCode() ^ m_port;
}
