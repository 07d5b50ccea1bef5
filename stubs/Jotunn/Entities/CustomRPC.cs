// Stand-in for Jotunn's CustomRPC: a named mod RPC whose packages travel through the game's ZRoutedRpc to its server or client handler.
using System.Collections;

namespace Jotunn.Entities
{
    public class CustomRPC
    {
        /// <summary>A handler of a received package, run as a coroutine.</summary>
        public delegate IEnumerator CoroutineHandler(long sender, ZPackage package);

        private readonly CoroutineHandler _onServerReceive;
        private readonly CoroutineHandler _onClientReceive;

        // The ZRoutedRpc this RPC's name is registered with (the game makes a new one per session).
        private ZRoutedRpc _registeredWith;

        internal CustomRPC(string name, CoroutineHandler serverReceive, CoroutineHandler clientReceive)
        {
            Name = name;
            _onServerReceive = serverReceive;
            _onClientReceive = clientReceive;
        }

        public string Name { get; }

        /// <summary>
        /// Sends the package to the peer (ZRoutedRpc.Everybody for all peers) through the game's ZRoutedRpc. The
        /// receiver runs the server handler if it is the server, the client handler otherwise. Nothing is sent (with a
        /// warning) while the game has no ZRoutedRpc.
        /// </summary>
        public void SendPackage(long target, ZPackage package)
        {
            if (!EnsureRegistered())
            {
                Logger.LogWarning("RPC " + Name + ": no network session, the package was not sent.");
                return;
            }
            ZRoutedRpc.instance.InvokeRoutedRPC(target, Name, package);
        }

        /// <summary>Registers the RPC's name with the game's current ZRoutedRpc; false when there is none.</summary>
        internal bool EnsureRegistered()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null) return false;
            if (_registeredWith != rpc)
            {
                rpc.Register<ZPackage>(Name, Receive);
                _registeredWith = rpc;
            }
            return true;
        }

        private void Receive(long sender, ZPackage package)
        {
            bool server = ZNet.instance != null && ZNet.instance.IsServer();
            CoroutineHandler handler = server ? _onServerReceive : _onClientReceive;
            if (handler == null) return;
            IEnumerator routine = handler(sender, package);
            if (routine != null) Main.Runner.StartCoroutine(routine);
        }
    }
}
