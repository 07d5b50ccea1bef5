// Stand-in for Jotunn's Logger: mod log lines written through UnityEngine.Debug.
using UnityEngine;

namespace Jotunn
{
    public static class Logger
    {
        public static void LogInfo(object data) => Debug.Log(data);

        public static void LogWarning(object data) => Debug.LogWarning(data);

        public static void LogError(object data) => Debug.LogError(data);
    }
}
