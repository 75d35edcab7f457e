// Stand-in for UnityEngine's Cursor: the mouse cursor's visibility and lock state (nothing is shown).
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
