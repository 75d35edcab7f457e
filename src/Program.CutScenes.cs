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
                // Its scene: a sound track bound to the cutscene's own source.
                var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                timeline.name = name;
                var sound = timeline.CreateTrack<AudioTrack>("Sound");
                sound.CreateClip<AudioPlayableAsset>();
                var director = cutscene.AddComponent<PlayableDirector>();
                director.playableAsset = timeline;
                director.SetGenericBinding(sound, cutscene.AddComponent<AudioSource>());
                if (name != "cutscene_last")
                {
                    director.playOnAwake = true;
                    director.stopped += d => cutscenes.EndCutscene();
                    continue;
                }
                // The last duty's voice-over is loaded when shown; the final canvas comes up at
                // the end.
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
