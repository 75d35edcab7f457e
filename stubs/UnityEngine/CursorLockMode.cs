// Stand-in for UnityEngine's CursorLockMode: whether the mouse cursor is kept in the window.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }
}
