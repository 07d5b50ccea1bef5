// Stand-in for Jotunn's NetworkManager: makes mod RPCs and registers them with the game's ZRoutedRpc.
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class NetworkManager
    {
        private static NetworkManager s_instance;

        public static NetworkManager Instance => s_instance ??= new NetworkManager();

        private readonly Dictionary<string, CustomRPC> _rpcs = new Dictionary<string, CustomRPC>();

        /// <summary>
        /// A new RPC of that name: packages sent with it reach serverReceive on the server and clientReceive on clients.
        /// It is registered with the game's ZRoutedRpc now if the game has one, else before its first package goes out
        /// (or when the host calls <see cref="RegisterRPCs"/>).
        /// </summary>
        public CustomRPC AddRPC(string name, CustomRPC.CoroutineHandler serverReceive, CustomRPC.CoroutineHandler clientReceive)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An RPC needs a name", nameof(name));
            if (_rpcs.ContainsKey(name)) throw new ArgumentException("RPC " + name + " already exists", nameof(name));
            var rpc = new CustomRPC(name, serverReceive, clientReceive);
            _rpcs[name] = rpc;
            rpc.EnsureRegistered();
            return rpc;
        }

        /// <summary>Host API: registers every RPC with the game's current ZRoutedRpc (call it once the session has one).</summary>
        public void RegisterRPCs()
        {
            foreach (CustomRPC rpc in _rpcs.Values) rpc.EnsureRegistered();
        }
    }
}
