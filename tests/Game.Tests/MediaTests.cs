using Cinemachine;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using com.drarezo.utilities.visual;
using com.drarezo.utilities.visual.cinematic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class MediaTests
    {
        static PlayableDirector Director(TimelineAsset timeline)
        {
            var director = new GameObject("Cutscene").AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            return director;
        }

        // The camera shake clip jitters the object it resolves while the clip plays and puts it
        // back where the timeline began once the graph stops.
        [Fact]
        public void ShakeClipJittersObjectAndRestoresItWhenTimelineStops()
        {
            Host.Reset();
            var camera = new GameObject("GameCamera");
            camera.transform.localPosition = new Vector3(1, 2, 3);
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            TimelineClip clip = timeline.CreateTrack<ShakeGameCameraTrack>("Shake").CreateClip<ShakeGameCameraAsset>();
            clip.duration = 0.5;
            var shake = (ShakeGameCameraAsset)clip.asset;
            shake.strength = 1;
            shake.mode = ScreenShakeMode.CONSTANT;
            shake.shakeAmplitude = new Vector3(0.5f, 0.5f, 0.5f);
            shake.shakeObject.defaultValue = camera;
            var director = Director(timeline);

            director.Play();
            bool moved = Host.RunUntil(() => camera.transform.localPosition != new Vector3(1, 2, 3), 10);
            Assert.True(moved);
            Assert.InRange(Vector3.Distance(camera.transform.localPosition, new Vector3(1, 2, 3)), 0.0001f, 0.87f);
            Assert.True(Host.RunUntil(() => !director.playableGraph.IsValid(), 60));
            Assert.Equal(new Vector3(1, 2, 3), camera.transform.localPosition);
        }

        // Clicking the squad name field selects it and blocks the game's key input; clicking the
        // map deselects it, which ends the edit and frees the keys again.
        [Fact]
        public void SelectingInputFieldBlocksGameKeysUntilDeselected()
        {
            Host.Reset();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var blocker = new GameObject("SquadName").AddComponent<TmpInputFiledKeyBlocker>();
            var field = blocker.GetComponent<TMP_InputField>();
            new GameObject("Map");
            string edited = null;
            field.onEndEdit.AddListener(t => edited = t);
            Host.Frame();

            Assert.True(Host.Click("SquadName"));
            Assert.True(InputManager.BlockKeyInput);
            field.text = "Alpha 1";
            Host.PressKey(KeyCode.Space);
            Host.Frame();
            Assert.False(InputManager.GetKey(KeyCode.Space));
            Assert.True(Host.Click("Map"));
            Assert.False(InputManager.BlockKeyInput);
            Assert.Equal("Alpha 1", edited);
            Host.ReleaseKey(KeyCode.Space);
        }

        // The walk controller measures the dolly's path once and moves the camera along it in
        // steps: 30% of a 10 m path in 5 steps is mid-step 2, and a profile of half a step puts the
        // camera at 4 m with the aim raised by half the walk amplitude.
        [Fact]
        public void WalkDollyMovesCameraAlongPathInSteps()
        {
            Host.Reset();
            var path = new GameObject("Path").AddComponent<CinemachinePath>();
            path.m_Waypoints = new[] { new CinemachinePath.Waypoint(), new CinemachinePath.Waypoint { position = new Vector3(6, 0, 8) } };
            var go = new GameObject("WalkCamera");
            go.SetActive(false);
            var vcam = go.AddComponent<CinemachineVirtualCamera>();
            vcam.AddCinemachineComponent<CinemachineTrackedDolly>().m_Path = path;
            var aim = vcam.AddCinemachineComponent<CinemachineComposer>();
            var walk = go.AddComponent<WalkDollyController>();
            walk.StepsCount = 5;
            walk.WalkAmplitude = 2;
            walk.WalkDistancePercent = 0.3f;
            walk.StepProfile = new AnimationCurve();
            walk.StepProfile.AddKey(0, 0.5f);
            walk.StepProfile.AddKey(1, 0.5f);
            go.SetActive(true);

            Host.Frame();
            var dolly = vcam.GetCinemachineComponent<CinemachineTrackedDolly>();
            Assert.Equal(10f, path.MaxUnit(CinemachinePathBase.PositionUnits.Distance), 3);
            Assert.Equal(4f, dolly.m_PathPosition, 3);
            Assert.Equal(1f, aim.m_TrackedObjectOffset.y, 3);
        }

        // A cutscene's text track types the label's own text over the clip (half the text at half
        // the clip) and, when the director stops at the timeline's end, leaves it whole.
        [Fact]
        public void TimelineTypesOutLabelTextAndStopsAtTheEnd()
        {
            Host.Reset();
            var label = new GameObject("Subtitle").AddComponent<TextMeshProUGUI>();
            label.text = "Hello dispatcher";
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var track = timeline.CreateTrack<DisplayTextProTrack>("Text");
            TimelineClip clip = track.CreateClip<DisplayTextProAsset>();
            clip.duration = 1;
            var director = Director(timeline);
            director.SetGenericBinding(track, label);
            bool stopped = false;
            director.stopped += d => stopped = true;

            director.Play();
            Assert.True(Host.RunUntil(() => director.time >= 0.5, 60));
            Assert.InRange(label.text.Length, 6, 11);
            Assert.StartsWith(label.text, "Hello dispatcher");
            Assert.True(Host.RunUntil(() => stopped, 60));
            Assert.Equal("Hello dispatcher", label.text);
            Assert.False(director.playableGraph.IsValid());
            Assert.Equal(PlayState.Paused, director.state);
        }

        // The group fits the widest label's text to its box and gives every label that size.
        [Fact]
        public void AutoSizeTextGroupGivesAllLabelsTheSizeThatFitsTheWidest()
        {
            Host.Reset();
            TextMeshProUGUI Label(string text)
            {
                var rect = new GameObject(text, typeof(RectTransform)).GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(200, 50);
                var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
                label.text = text;
                return label;
            }
            var shortLabel = Label("Units");
            var longLabel = Label("Reinforcements requested");
            var holder = new GameObject("Group");
            holder.SetActive(false);
            var group = holder.AddComponent<AutoSizeTextGroup>();
            group.TextObjects = new[] { shortLabel, longLabel };
            group.minSize = 10;
            group.maxSize = 40;
            holder.SetActive(true);

            Host.Frame();
            Host.Frame();
            Assert.Equal(longLabel.fontSize, shortLabel.fontSize);
            Assert.InRange(longLabel.fontSize, 10f, 39f);
            Assert.InRange(longLabel.preferredWidth, 150f, 200.01f);
        }
    }
}
