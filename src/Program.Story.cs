using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.updates;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// The gameplay scene's tutorials: the tutorial manager with every tutorial of the game (each
        /// on its own object), its overlay, panel, title, confirm and skip buttons, and the replay
        /// button of the first duty's tutorial.
        /// </summary>
        static void BuildStory()
        {
            var root = Root("TutorialManager");
            root.AddComponent<RectTransform>();
            root.AddComponent<TaskExecuter>().defaultUpdateCategory = UpdateCategory.TUTORIAL;
            var manager = root.AddComponent<TutorialManager>();
            manager.DotBlendAnimation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

            manager.tutorialObj = UiChild(root, "Tutorial");
            manager.tutorialObj.SetActive(false);
            manager.Overlay = UiChild(manager.tutorialObj, "Overlay");
            Set(manager, "overlayImage", manager.Overlay.AddComponent<Image>());
            var containers = UiChild(manager.tutorialObj, "PanelContainer");
            foreach (TutorialPanelScreenPositions position in Enum.GetValues(typeof(TutorialPanelScreenPositions)))
                if (position != TutorialPanelScreenPositions.NONE)
                    Set(UiChild(containers, position.ToString().ToLowerInvariant()).AddComponent<TutorialScreenContainer>(), "screenPosition", position);
            manager.Panel = UiChild(manager.tutorialObj, "TutorialPanel").AddComponent<TutorialPanel>();
            Set(manager.Panel, "PanelContainer", containers.transform);
            Fill(manager.Panel);
            manager.tutorialTitleText = UiChild(manager.Panel.gameObject, "tutorialTitleText").AddComponent<TextMeshProUGUI>();
            manager.SkipTutorialButton = UiChild(manager.Panel.gameObject, "SkipTutorialButton").AddComponent<Button>();
            manager.confirmButton = UiChild(manager.Panel.gameObject, "confirmButton").AddComponent<Button>();
            manager.confirmButton.gameObject.SetActive(false);
            // The tutorials' references to other objects of the scene stand as hidden blanks.
            var tutorials = typeof(Program).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GenericTutorial)) && !t.IsAbstract)
                .Select(t => (GenericTutorial)Part(root, t.Name, t, new HashSet<Type>())).ToList();
            foreach (Transform blank in tutorials.SelectMany(t => t.transform.Cast<Transform>()).ToList())
                blank.gameObject.SetActive(false);
            Set(manager, "tutorials", tutorials);
            Fill(manager);

            // The new call and new incident buttons that the tutorials circle are UI objects.
            var buttons = Resources.FindObjectsOfTypeAll<GameManager>()[0].GetComponent<InGameUI>().newIncidentsButtonsPanel;
            foreach (var part in new Component[] { buttons.newCallAnimator, buttons.newIncidentAnimator, buttons.newCallButton, buttons.newIncidentButton })
                if (!(part.transform is RectTransform))
                    part.gameObject.AddComponent<RectTransform>();

            // The first duty's tutorial can be played again from the in-game menu.
            var replay = UiChild(root, "replayTutorialButton").AddComponent<ReplayTutorialButton>();
            Set(replay, "button", replay.gameObject.AddComponent<Button>());
            Set(replay, "TutorialToRun", TutorialManager.TUTORIAL_V2_FIRST_DUTY);
        }
    }
}
