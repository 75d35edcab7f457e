using com.drarezo.operator112.animation;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// The cutscene scene, loaded additively over the gameplay: the command centre's camera and
        /// the operator's screen, and the catalog of the cutscenes that the game runs by name. Each
        /// plays its timeline when shown; the timeline's end ends the cutscene (as Escape does).
        /// The last duty's cutscene loads its sound first and ends on its final canvas's Continue.
        /// </summary>
        static void BuildCutScenes()
        {
            var root = Root("Cutscenes");
            var cutscenes = root.AddComponent<Cutscenes>();
            Set(cutscenes, "operatorScreenMaterial", new Material((Shader)null) { name = "OperatorScreen" });
            var catalog = Child(root, "CutscenesCatalog");
            Set(cutscenes, "cutscenesCatalog", catalog);
            foreach (string name in new[] { "cutscene_earthquake", "cutscene_blackout", "cutscene_planecrash", "cutscene_endgame", "cutscene_last" })
            {
                var cutscene = Child(catalog, name);
                cutscene.SetActive(false);
                var common = cutscene.AddComponent<CommonCutscene>();
                common.operatorScreenImages = new[] { Child(cutscene, "OperatorScreen").AddComponent<RawImage>() };
                common.subtitleText = Child(cutscene, "Subtitles").AddComponent<TextMeshProUGUI>();
                var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                timeline.name = name;
                var director = cutscene.AddComponent<PlayableDirector>();
                director.playableAsset = timeline;
                if (name != "cutscene_last")
                {
                    timeline.CreateTrack<AudioTrack>("Scene").CreateClip<AudioPlayableAsset>();
                    director.playOnAwake = true;
                    director.stopped += d => cutscenes.EndCutscene();
                    continue;
                }
                // The last duty: its voice-over (the audio track, bound to the scene's source) is
                // loaded when shown, then the final canvas comes up at the end.
                var sound = timeline.CreateTrack<AudioTrack>("Voice");
                sound.CreateClip<AudioPlayableAsset>();
                director.SetGenericBinding(sound, cutscene.AddComponent<AudioSource>());
                cutscene.AddComponent<AudioClipLoader>().director = director;
                var canvas = Child(cutscene, "LastDutyFinalCanvas");
                canvas.SetActive(false);
                Blanks(canvas.AddComponent<LastDutyFinalCanvas>());
                director.stopped += d => canvas.SetActive(true);
            }
            Blanks(cutscenes);
        }
    }
}
