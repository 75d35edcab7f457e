using System.Collections.Generic;
using com.drarezo.utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The engine stand-in is one global player loop, so every test that drives it is in this collection.
    [Collection("Host")]
    public class CoreEngineTests
    {
        // A MonoBehaviourSingleton registers itself in Awake, a duplicate destroys itself, and
        // Destroy takes effect at the end of the frame.
        [Fact]
        public void SingletonIsFoundAfterAFrameAndGoneAfterDestroy()
        {
            Host.Reset();
            var go = new GameObject("runner");
            go.AddComponent<CoroutineRunner>();
            Host.Frame();
            Assert.True(CoroutineRunner.instance != null);
            Assert.Same(go, CoroutineRunner.instance.gameObject);
            var duplicate = new GameObject("duplicate").AddComponent<CoroutineRunner>();
            Object.Destroy(go);
            Assert.True(CoroutineRunner.instance != null);
            Host.Frame();
            Assert.True(CoroutineRunner.instance == null);
            Assert.True(duplicate == null);
        }

        // The game's fade coroutine runs on simulated time (1/30 s a frame, so about 30 frames for
        // one second), stops when its object is deactivated, and cannot start on an inactive object.
        [Fact]
        public void CoroutineRunsOnSimulatedTimeAndStopsWithItsObject()
        {
            Host.Reset();
            var go = new GameObject("fader");
            var runner = go.AddComponent<FadeCanvasGroup>();
            var group = go.AddComponent<CanvasGroup>();
            group.alpha = 1f;
            bool ended = false;
            runner.StartCoroutine(FadeCanvasGroup.Fade(group, 0f, 1f, () => ended = true));
            for (int i = 0; i < 20; i++) Host.Frame();
            Assert.False(ended);
            Assert.True(Host.RunUntil(() => ended, 15));
            Assert.Equal(0f, group.alpha);

            ended = false;
            runner.StartCoroutine(FadeCanvasGroup.Fade(group, 1f, 1f, () => ended = true));
            Host.Frame();
            go.SetActive(false);
            go.SetActive(true);
            for (int i = 0; i < 40; i++) Host.Frame();
            Assert.False(ended);
            go.SetActive(false);
            Assert.Null(runner.StartCoroutine(FadeCanvasGroup.Fade(group, 1f)));
        }

        // Loading a scene in single mode destroys the objects of the other scenes but those kept
        // with DontDestroyOnLoad; an unknown scene name loads nothing.
        [Fact]
        public void SingleSceneLoadKeepsOnlyDontDestroyOnLoadObjects()
        {
            Host.Reset();
            Host.RegisterScene("Menu", () =>
            {
                new GameObject("kept").AddComponent<FadeCanvasGroup>();
                new GameObject("menuOnly").AddComponent<FadeCanvasGroup>();
            });
            Host.RegisterScene("Duty", () => new GameObject("dutyOnly").AddComponent<FadeCanvasGroup>());
            var loaded = new List<string>();
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
            Host.Start(typeof(CoreEngineTests).Assembly);
            var kept = GameObject.Find("kept");
            var menuOnly = GameObject.Find("menuOnly");
            Object.DontDestroyOnLoad(kept);

            SceneManager.LoadScene("Duty");
            Host.Frame();
            Assert.True(kept != null);
            Assert.True(menuOnly == null);
            Assert.Equal("Duty", SceneManager.GetActiveScene().name);
            Assert.Equal(2, Object.FindObjectsOfType<FadeCanvasGroup>().Length);

            SceneManager.LoadScene("Nowhere");
            Host.Frame();
            Assert.Equal("Duty", SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { "Menu", "Duty" }, loaded);
        }
    }
}
