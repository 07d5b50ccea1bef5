// Stand-in for Jotunn's ConfigurationSynchronizationEventArgs: whether a configuration sync is the first one on joining.
using System;

namespace Jotunn.Utils
{
    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public ConfigurationSynchronizationEventArgs(bool initialSynchronization)
        {
            InitialSynchronization = initialSynchronization;
        }

        /// <summary>True for the sync made on joining the server, false for a later update.</summary>
        public bool InitialSynchronization { get; }
    }
}
