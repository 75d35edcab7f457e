using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.credits;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        static void BuildCredits()
        {
            Root("EventSystem").AddComponent<EventSystem>();
            CreditsCanvas();
        }

        /// <summary>
        /// The credits canvas (this scene's, and the menu's overlay): each part plays a page
        /// timeline; the backers' names come from StreamingAssets/Credits.
        /// </summary>
        static GameObject CreditsCanvas()
        {
            var canvas = Root("CreditsCanvas");
            canvas.AddComponent<Canvas>();
            var credits = Child(canvas, "Credits").AddComponent<Credits>();
            var authors = ScriptableObject.CreateInstance<AuthorsLibrary>();
            // Placeholder authors, as the backers' file has placeholder names.
            authors.creditPersons = new[] { "Author 1", "Author 2" }.Select(name => new CreditPerson { personName = name, positionKey = "AUTHOR_POSITION" }).ToList();
            var backers = ScriptableObject.CreateInstance<KickstartersBackersLibrary>();
            backers.creditsRows = new List<KickstarterBackers> { new KickstarterBackers { rowTitleKey = "SPECIAL_THANKS", fileWithNames = "backers.txt" } };
            Set(credits, "authorsLibrary", authors);
            Set(credits, "kickstartersBackersLibrary", backers);
            Set(credits, "personsNameRows", Enumerable.Range(1, 4).Select(i => Child(canvas, "personsNameRow" + i).AddComponent<TextMeshProUGUI>()).ToArray());
            var page = ScriptableObject.CreateInstance<TimelineAsset>();
            page.CreateTrack<AudioTrack>("Page").CreateClip<AudioPlayableAsset>();
            foreach (string part in new[] { "authorsDirector", "voiceoverAuthorsDirector", "kickstarterBackersDirector", "additionalTextDirector" })
            {
                var director = Child(canvas, part).AddComponent<PlayableDirector>();
                director.playableAsset = page;
                Set(credits, part, director);
            }
            Blanks(credits);
            return canvas;
        }
    }
}
