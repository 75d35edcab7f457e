using System;
using System.Collections.Generic;
using com.drarezo.operator112.credits;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.utilities;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// The end of a duty in the gameplay scene: the duty summary's canvas, with the summary
        /// (its panel hidden until the duty ends) and the add-districts view beside it, the rows
        /// its lists spawn and the popups, the achievements granter and the credits that a
        /// finished campaign plays on the way to the menu.
        /// </summary>
        static void BuildSummary(List<GameObject> roots, PrefabsDatabase prefabs, GameManager game)
        {
            var canvas = Scene(roots, "DutySummaryCanvas");
            var summary = Child(canvas, "DutySummary").AddComponent<DutySummary>();
            summary.dutySummaryCanvas = canvas.AddComponent<Canvas>();
            // What the summary shows sits under the animator's panel: the end of a duty shows it,
            // Continue hides it.
            var panel = UiChild(summary.gameObject, "SummaryPanel");
            panel.SetActive(false);
            summary.animator = panel.AddComponent<Animator>();
            summary.seeSummaryButton = new[] { Part<Button>(panel, "seeSummaryButton") };
            summary.redoButton = new[] { Part<Button>(panel, "redoButton") };
            summary.incidentList = Part<IncidentLabelList>(panel, "incidentList");
            summary.memberEventsList = Part<MemberEventsList>(panel, "memberEventsList");
            int before = summary.transform.childCount;
            Fill(summary);
            while (summary.transform.childCount > before)
                summary.transform.GetChild(before).SetParent(panel.transform, false);
            DistrictsView<DistrictsViewAddPanel>(canvas, "AddDistrictsPanel", false, (view, controls) =>
            {
                Set(view, "campaignProgressBar", Part<CampaignProgressSlider>(controls, "campaignProgressBar"));
                // The view covers the screen and its map stretches over it; outside a campaign
                // the code takes the side list's width off the map.
                foreach (var part in new[] { view.gameObject, controls.transform.parent.gameObject, ((Component)Get(view, "districtsViewport")).gameObject })
                {
                    var rect = part.GetComponent<RectTransform>() ?? part.AddComponent<RectTransform>();
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.one;
                    rect.sizeDelta = Vector2.zero;
                }
            });

            // The rows of the summary's lists: incidents (with their scenes) and the members' events.
            var rows = new GameObject("SummaryPrefabs");
            rows.SetActive(false);
            var set = ScriptableObject.CreateInstance<PrefabsSet>();
            foreach (var row in new (string name, Type type)[] { ("IncidentLabelNew", typeof(IncidentLabelNew)), ("SceneLabel", typeof(SceneLabel)), ("TeamMemberNotification", typeof(MemberEventPanel)) })
            {
                var template = UiChild(rows, row.name);
                var button = template.AddComponent<Button>();
                var element = template.AddComponent(row.type);
                if (row.type.GetField("button") is System.Reflection.FieldInfo f)
                    f.SetValue(element, button);
                // An incident's and a scene's row: the report and dialogue scroll in their viewports, each with its bar.
                if (element is IncidentLabelNew || element is SceneLabel)
                    foreach (string name in new[] { "aarTextScrollRect", "dialogueTextScrollRect" })
                    {
                        var scroll = UiChild(template, name).AddComponent<ScrollRect>();
                        scroll.viewport = (RectTransform)UiChild(scroll.gameObject, "viewport").transform;
                        scroll.verticalScrollbar = UiChild(scroll.gameObject, "scrollbar").AddComponent<Scrollbar>();
                        Set(element, name, scroll);
                    }
                Fill(element);
                set.Prefabs.Add(new PrefabSetItem(template));
            }
            // The popups of the summary and of the ESC menu's save and load windows; the labels
            // of the districts that the add-districts view lists.
            set.Prefabs.Add(new PrefabSetItem(PopUpPanelPrefab()));
            set.Prefabs.Add(new PrefabSetItem(Tag<AreaLabel>("AreaLabel").gameObject));
            prefabs.PrefabsSources.Add(set);

            Scene(roots, "AchievementsGranter").AddComponent<AchievementsGranter>();
            Set(Scene(roots, "CreditsManager").AddComponent<CreditsManager>(), "CreditsCanvase", Host.FindPrefab("CreditsCanvas"));
        }
    }
}
