// Stand-in for the game's routed RPCs (ZRoutedRpc): handlers by name, run at once in this process for everybody or for itself.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    public readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public ZRoutedRpc()
    {
        instance = this;
    }

    public void Register<T>(string name, Action<long, T> f) => Add(name, f);

    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => Add(name, f);

    public void Add(string name, Delegate f)
    {
        int hash = name.GetStableHashCode();
        if (m_functions.ContainsKey(hash))
        {
            Debug.LogWarning("RPC " + name + " is already registered");
            return;
        }
        m_functions[hash] = f;
    }

    /// <summary>The server is this process.</summary>
    public long GetServerPeerID() => ZDOMan.GetSessionID();

    /// <summary>
    /// Sends <paramref name="methodName"/> to <paramref name="targetPeerID"/>. Everybody and this process get it
    /// now; any other peer does not exist here, so nobody gets it.
    /// </summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        long self = ZDOMan.GetSessionID();
        if (targetPeerID != Everybody && targetPeerID != self) return;
        if (!m_functions.TryGetValue(methodName.GetStableHashCode(), out Delegate f)) return;

        var args = new object[(parameters?.Length ?? 0) + 1];
        args[0] = self;
        for (int i = 1; i < args.Length; i++)
        {
            object p = parameters[i - 1];
            // A package arrives as the bytes it was sent with, read from the start.
            args[i] = p is ZPackage pkg ? new ZPackage(pkg.GetArray()) : p;
        }
        try
        {
            f.DynamicInvoke(args);
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e);
        }
    }
}
