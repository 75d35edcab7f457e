// Stand-in for UnityEngine's QualitySettings: the chosen quality level and its options, only kept.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level = 3;

        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = index;
        }
    }
}
