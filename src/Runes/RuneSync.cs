using System.Collections;
using Jotunn.Entities;
using Jotunn.Managers;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// Hands the client the server's rune and runeword configuration. After the initial
    /// configuration sync a client asks the server, which answers with both yaml texts.
    /// </summary>
    internal static class RuneSync
    {
        private static CustomRPC _rpc;

        public static void Register()
        {
            // One RPC carries both the client's request and the server's answer.
            _rpc = NetworkManager.Instance.AddRPC("RdY_RunasYaml", ServerReceive, ClientReceive);
            SynchronizationManager.OnConfigurationSynchronized += (_, args) =>
            {
                // Only a client that isn't the server asks, and only once, after the initial sync.
                if (args.InitialSynchronization && ZNet.instance != null && !ZNet.instance.IsServer())
                {
                    // The request carries no data.
                    _rpc.SendPackage(ZRoutedRpc.instance.GetServerPeerID(), new ZPackage());
                }
            };
        }

        private static IEnumerator ServerReceive(long sender, ZPackage package)
        {
            var pkg = new ZPackage();
            // Null becomes empty so the client can always read two strings, runes first, in the
            // order ClientReceive expects.
            pkg.Write(RuneYaml.LocalText ?? string.Empty);
            pkg.Write(RunewordYaml.LocalText ?? string.Empty);
            _rpc.SendPackage(sender, pkg);
            yield break;
        }

        private static IEnumerator ClientReceive(long sender, ZPackage package)
        {
            RuneYaml.ApplyFromServer(package.ReadString());
            RunewordYaml.ApplyFromServer(package.ReadString());
            yield break;
        }
    }
}
