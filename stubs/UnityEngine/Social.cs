// Stand-in for UnityEngine's Social API: a platform with no user signed in, so every report fails.
using System;

namespace UnityEngine
{
    public static class Social
    {
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}
