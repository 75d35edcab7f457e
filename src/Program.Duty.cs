using System.Linq;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.utilities;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// The duty's parts of the gameplay scene: the incident scene prefab (its map tag and hide
        /// clip), the incidents list, the new-incident alert, the units and reinforcements tabs, and the call window on the incident
        /// info panel with its dialogue options and the call's report and rating stars.
        /// </summary>
        static void BuildDuty(GameObject game, UnitColors colors)
        {
            var manager = game.GetComponent<GameManager>();

            // The incident scene on the map: its tag shows the scene type, its animator the
            // timeout pulse, and the hide clip ends the scene.
            var scene = Host.FindPrefab("IncidentScene").GetComponent<Scene>();
            scene.gameObject.AddComponent<Animator>();
            scene.gameObject.AddComponent<HideClip>();
            // A scene that drives the roads (a convoy) finds its path with its own seeker.
            scene.gameObject.AddComponent<Pathfinding.Seeker>();
            scene.Colors = colors;
            var tag = Child(scene.tagScaler.gameObject, "tag").AddComponent<SceneTag>();
            tag.gameObject.AddComponent<SortingGroup>();
            tag.scene = scene;
            tag.SymbolContainers = Enumerable.Range(1, 3).Select(i => Child(tag.gameObject, "symbols" + i)).ToArray();
            tag.Symbols = new[] { 0, 1, 1, 2, 2, 2 }.Select(i => Child(tag.SymbolContainers[i], "symbol").AddComponent<SpriteRenderer>()).ToArray();
            Blanks(tag);
            scene.tag = tag;

            // The incidents list opens and closes through its animator; the alert of a new
            // incident colours its hologram by the scene type (police, fire, medical, search).
            var inGameUI = game.GetComponent<InGameUI>();
            inGameUI.incidentsList.gameObject.AddComponent<Animator>();
            // A row's (and a scene row's) count of police, medical and fire units on the way is a
            // badge, hidden at zero. An incident's scene rows stand in its rows' holder.
            foreach (var row in Resources.FindObjectsOfTypeAll<IncidentListTag>().Concat<Component>(Resources.FindObjectsOfTypeAll<SceneListTag>()))
            {
                foreach (string count in new[] { "policeUnitCount", "medicUnitsCountText", "fireUnitsCountText" })
                    if (((Component)Get(row, count)).transform.parent == row.transform)
                        ((Component)Get(row, count)).transform.SetParent(UiChild(row.gameObject, count + "Badge").transform, false);
                if (row is IncidentListTag)
                    ((Component)Get(row, "sceneList")).transform.SetParent(((GameObject)Get(row, "sceneListTagHolder")).transform, false);
            }
            Set(inGameUI.newIncidentsButtonsPanel, "incidentHologramColor", new Sprite[4]);
            // The new call and new incident buttons stand in their animators, whose clips show
            // them while IsShown is set: while a call rings, while an incident waits to be opened.
            var alerts = inGameUI.newIncidentsButtonsPanel;
            foreach (var (animator, button) in new[] { (alerts.newCallAnimator, alerts.newCallButton), (alerts.newIncidentAnimator, alerts.newIncidentButton) })
            {
                var clips = new RuntimeAnimatorController();
                clips.ShowWhile("IsShown", button.name);
                animator.runtimeAnimatorController = clips;
                button.transform.SetParent(animator.transform, false);
                button.gameObject.SetActive(false);
            }
            // The side panel's tabs switch between the units list and the reinforcements list
            // (unitsButton, reinforcementsButton); the reinforcements tab is locked until progress
            // unlocks it.
            Part<UnitsReinforcementsPanel>(game, "UnitsReinforcementsPanel", p =>
            {
                Set(p, "unitsList", inGameUI.unitsList.gameObject);
                Set(p, "reinforcementsList", inGameUI.reinforcementsList.gameObject);
            });

            // The call window stands on the incident info panel. An answer is a button with its
            // text; the report of a call ends with its rating, a star a button.
            var info = (IncidentInfo)Get(manager, "incidentInfo");
            var call = info.CallWindow;
            call.incidentInfo = info;
            var option = new GameObject("DialogueOption");
            option.AddComponent<RectTransform>();
            Host.RegisterPrefab(option.name, option);
            option.AddComponent<Button>().image = option.AddComponent<Image>();
            option.AddComponent<DialogueOption>().text = UiChild(option, "text").AddComponent<TMPro.TextMeshProUGUI>();
            call.dialogueOptionPrefab = option;
            Fill(call);
            var stars = info.callReport.callStars;
            var buttons = Enumerable.Range(1, 5).Select(i => UiChild(stars.gameObject, "star" + i).AddComponent<Button>()).ToArray();
            Set(stars, "buttons", buttons);
            Set(stars, "stars", buttons.Select(b => UiChild(b.gameObject, "starFill").AddComponent<Image>()).ToArray());
            stars.gameObject.SetActive(false);
            info.callLocationPanel = Part<CallLocationPanel>(info.gameObject, "callLocationPanel");

            // A scene type icon (on the alert, the panel, the list's rows) shows one, two or three
            // symbols, each an image in its container.
            foreach (var icon in Resources.FindObjectsOfTypeAll<UISceneIcon>().Where(i => ((Image[])Get(i, "Symbols")).Length == 0))
            {
                var containers = (GameObject[])Get(icon, "SymbolContainers");
                Set(icon, "Symbols", new[] { 0, 1, 1, 2, 2, 2 }.Select(i => UiChild(containers[i], "symbol").AddComponent<Image>()).ToArray());
            }
        }

        /// <summary>
        /// The incident scene's hide clip: once the scene is told to hide, the clip's last frame
        /// ends it (its event calls Scene.FinishScene).
        /// </summary>
        class HideClip : MonoBehaviour
        {
            bool played;

            void Update()
            {
                if (!played && GetComponent<Animator>().GetBool("hide"))
                {
                    played = true;
                    GetComponent<Scene>().FinishScene();
                }
            }
        }
    }
}
