// Stand-in for UnityEngine.SceneManagement's LoadSceneMode: single replaces the loaded scenes, additive adds one.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
}
