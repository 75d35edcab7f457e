// Stand-in for UnityEngine.SceneManagement's SceneManager: loads the scenes registered with Host.RegisterScene.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static int sceneCount => Host.loadedScenes.Count;
		public static Scene GetActiveScene() => new Scene(Host.activeScene);
		public static Scene GetSceneAt(int index) => new Scene(Host.loadedScenes[index]);
		/// <summary>
		/// This matches only the exact scene name, while Unity's GetSceneByName also accepts a
		/// scene path.
		/// </summary>
		public static Scene GetSceneByName(string name) => new Scene(Host.loadedScenes.FirstOrDefault(s => s.name == name));
		public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(Host.loadedScenes.FirstOrDefault(s => s.buildIndex == buildIndex));

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) { Debug.LogError("SceneManager.SetActiveScene failed; scene is not loaded"); return false; }
			Host.SetActiveScene(scene.data);
			return true;
		}

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Host.QueueLoad(Host.SceneIndex(sceneName), sceneName, mode);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Host.QueueLoad(sceneBuildIndex, "#" + sceneBuildIndex, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Host.QueueLoad(Host.SceneIndex(sceneName), sceneName, mode);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Host.QueueLoad(sceneBuildIndex, "#" + sceneBuildIndex, mode);
		public static AsyncOperation UnloadSceneAsync(Scene scene) => Host.QueueUnload(scene.data);
		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

		internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);
		internal static void RaiseUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);
		internal static void RaiseActiveChanged(Scene from, Scene to) => activeSceneChanged?.Invoke(from, to);
		internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
	}
}
