// Stand-in for the game's networked object data: ZDOID, ZDO (values by name hash), ZDOMan (every ZDO here) and ZDOVars.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);

    public long m_userID;
    public uint m_id;

    public ZDOID(long userID, uint id)
    {
        m_userID = userID;
        m_id = id;
    }

    public long UserID => m_userID;
    public uint ID => m_id;

    public bool IsNone() => m_userID == 0L && m_id == 0u;

    public bool Equals(ZDOID other) => m_userID == other.m_userID && m_id == other.m_id;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => m_userID.GetHashCode() ^ (int)m_id * 486187739;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => m_userID + ":" + m_id;
}

public partial class ZDO
{
    public ZDOID m_uid;
    public readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    public long m_owner;
    public int m_prefab;
    public Vector3 m_position;

    public ZDO(ZDOID uid)
    {
        m_uid = uid;
    }

    // ---- owner, prefab, place ----

    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public void SetPosition(Vector3 pos) => m_position = pos;

    // ---- values by name hash ----

    public T Get<T>(int hash, T defaultValue)
    {
        return m_values.TryGetValue(hash, out object value) && value is T typed ? typed : defaultValue;
    }

    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => Get(hash, defaultValue);

    public byte[] GetByteArray(int hash, byte[] defaultValue = null)
    {
        byte[] data = Get<byte[]>(hash, null);
        return data != null ? (byte[])data.Clone() : defaultValue;
    }

    public byte[] GetByteArray(string name, byte[] defaultValue = null) => GetByteArray(name.GetStableHashCode(), defaultValue);

    /// <summary>Bools are kept as ints (0 or 1), as the game does.</summary>
    public bool GetBool(int hash, bool defaultValue = false) => GetInt(hash, defaultValue ? 1 : 0) != 0;
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);

    /// <summary>
    /// Every Set in this stub only stores the value, with nothing marked as changed; the game's ZDO
    /// also raises its data revision so that peers receive the new value.
    /// </summary>
    public void Set(int hash, int value) => m_values[hash] = value;
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, float value) => m_values[hash] = value;
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, string value) => m_values[hash] = value ?? "";
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, bool value) => Set(hash, value ? 1 : 0);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, Vector3 value) => m_values[hash] = value;
    public void Set(string name, Vector3 value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, byte[] value) => m_values[hash] = value != null ? (byte[])value.Clone() : new byte[0];
    public void Set(string name, byte[] value) => Set(name.GetStableHashCode(), value);
}

public partial class ZDOMan
{
    public static ZDOMan instance;

    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    public uint m_nextUid = 1u;

    public static readonly long s_sessionID = NewSessionID();

    public ZDOMan()
    {
        instance = this;
    }

    /// <summary>The id of this process among peers (never 0, which means "nobody" or "everybody").</summary>
    public static long GetSessionID() => s_sessionID;

    public static long NewSessionID()
    {
        long id = new System.Random().Next(1, int.MaxValue);
        return id;
    }

    /// <summary>A new ZDO made and owned by this process.</summary>
    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(new ZDOID(ZDOMan.GetSessionID(), m_nextUid++));
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(ZDOMan.GetSessionID());
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        return !id.IsNone() && m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }

    public void DestroyZDO(ZDO zdo)
    {
        // This stub removes the ZDO at once, whoever owns it; the game's ZDOMan destroys only ZDOs
        // this peer owns and tells the other peers.
        if (zdo != null) m_objectsByID.Remove(zdo.m_uid);
    }

    /// <summary>
    /// Adds to <paramref name="zdos"/> every ZDO of the named prefab. Every ZDO lives in this process, so one call
    /// finds them all and returns true (done).
    /// </summary>
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        int hash = prefab.GetStableHashCode();
        foreach (ZDO zdo in m_objectsByID.Values)
            if (zdo.GetPrefab() == hash) zdos.Add(zdo);
        index = m_objectsByID.Count;
        return true;
    }
}

public static partial class ZDOVars
{
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_skinColor = "SkinColor".GetStableHashCode();
}
