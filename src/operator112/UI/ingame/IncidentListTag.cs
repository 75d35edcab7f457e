/*
 * Renders one incident row: its name, two-digit index, icon and per-service unit-count badges. An
 * incident with more than one scene is treated as complex and gets an expandable nested scene
 * list, whose height is computed from the scene count. UpdateElementData binds the incident and
 * sizes the row. OnSetupElementData and OnDespawnElementData add and remove the scene, unit and
 * report event handlers that keep counts and title current. A title taken from a call report,
 * tracked by wasUpdateTextTitle, takes precedence over the generated call text until the tag is
 * despawned.
 */
namespace com.drarezo.operator112.UI.ingame
{
    using UnityEngine;
    using com.drarezo.operator112.utils;
    using com.drarezo.operator112.gamelogic;
    using System.Collections.Generic;
    using System;
    using TMPro;
    using gamelogic.incidents;
    using common;
    using gamelogic.onsite;
    using static gamelogic.ManagementObject;
    using System.Linq;
    using units;
    using managers;
    using util;
    using utilities.extensions;
    using UnityEngine.UI;

    public class IncidentListTag : ClickableListElement<Incident>
    {
        [SerializeField] private TextMeshProUGUI incidentName;
        [SerializeField] private TextMeshProUGUI incidentTime;
        [SerializeField] private TextMeshProUGUI incidentId;
        [SerializeField] private TextMeshProUGUI policeUnitCount;
        [SerializeField] private TextMeshProUGUI medicUnitsCountText;
        [SerializeField] private TextMeshProUGUI fireUnitsCountText;
        [SerializeField] private UISceneIcon uiSceneIcon;
        [SerializeField] private GameObject sceneListTagHolder;
        [SerializeField] private RectTransform sceneListTagHolderRecTransform;
        [SerializeField] private SceneList sceneList;
        [SerializeField] private RectTransform rectTransformThis;
        private int lastSecond = -1;
        public Incident Incident => incident;
        private Incident incident;

        private float timer;

        /// <summary>
        /// Layout container rebuilt after the nested list is toggled; filled lazily from the parent
        /// transform on first bind when not set in the inspector.
        /// </summary>
        public RectTransform parentLayoutRectTransform;
        private bool isComplex = false;
        /// <summary>
        /// Row height with no nested scenes; each nested scene adds sizeOneScene.
        /// </summary>
        private const float sizeDefault = 50f;
        private const float sizeOneScene = 51.39f;
        /// <summary>
        /// Nested list height from the last complex bind, reused by ButtonAction when the list is
        /// reopened.
        /// </summary>
        private float sizeY = 0f;

        protected override void UpdateElementData(Incident incident)
        {
            if (parentLayoutRectTransform == null)
            {
                parentLayoutRectTransform = transform.parent.GetComponent<RectTransform>();
            }
            // Removes the handler from the previously bound incident under the same conditions it
            // was added, so a reused tag stops reacting to the old incident's scene updates.
            if (this.incident != null && isComplex && !Singleton<Config>.instance.devConfig.optimizationConfig.UpdateText2)
            {
                this.incident.scenesUpdated -= UpdateScenes;
            }
            this.incident = incident;
            // Example: 3 scenes give sizeY = 3 × 51.39 = 154.17, so the row is 204.17 high and the
            // holder 154.17. If GetScenes returns null, sizeY keeps its value from the previous
            // bind.
            if (incident.scenes.Count > 1)
            {
                isComplex = true;
                sceneList.UpdateList(incident.GetScenes());
                if (incident.GetScenes() != null)
                {
                    sizeY = incident.GetScenes().Count * sizeOneScene;
                }
                rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, sizeY + sizeDefault);
                sceneListTagHolderRecTransform.sizeDelta = new Vector2(sceneListTagHolderRecTransform.sizeDelta.x, sizeY);
                // Live scene-list updates are subscribed only when the UpdateText2 optimization
                // flag is off.
                if (!Singleton<Config>.instance.devConfig.optimizationConfig.UpdateText2)
                {
                    incident.scenesUpdated += UpdateScenes;
                }
            }
            else
            {
                rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, sizeDefault);
                sceneListTagHolderRecTransform.sizeDelta = new Vector2(sceneListTagHolderRecTransform.sizeDelta.x, 0);
                isComplex = false;
            }
            // Icon and text both branch on isComplex, so they must run after it is set above.
            UpdateIcon();
            UpdateText();
            transform.localScale = new Vector3(1, 1, 1);
            sceneListTagHolder.SetActive(isComplex);
        }
        protected override void ButtonAction()
        {
            if (isComplex)
            {
                // Toggles the nested list, then rebuilds the parent layout immediately, or only
                // marks it for the next layout pass when the config flag is set.
                sceneListTagHolder.SetActive(!sceneListTagHolder.activeSelf);
                if (!Singleton<Config>.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(parentLayoutRectTransform);
                }
                else
                {
                    LayoutRebuilder.MarkLayoutForRebuild(parentLayoutRectTransform);
                }
                // A collapsed row shrinks to the default height; an expanded one restores the
                // height stored in sizeY.
                if (!sceneListTagHolder.activeSelf)
                {
                    rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, sizeDefault);
                }
                else
                {
                    rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, sizeY + sizeDefault);
                    sceneListTagHolderRecTransform.sizeDelta = new Vector2(sceneListTagHolderRecTransform.sizeDelta.x, sizeY);
                }
            }
            else
            {
                // A non-complex incident opens its first scene. With no scenes but an active
                // conversation, it shows info for the caller scene still waiting to spawn, which
                // FirstOrDefault yields as null if there is none.
                List<Scene> scenes = incident.GetScenes();
                if (!scenes.IsNullOrEmpty() && scenes[0] != null) scenes[0].OnClick();
                else if (incident.incidentInstance.conversation != null)
                {
                    MonoBehaviourSingleton<GameManager>.instance.incidentInfo.ShowUnspawnedCallInfo(incident.scenesToSpawn
                        .FirstOrDefault(s => s.isCallerScene));
                }
            }
        }

        protected override void Start()
        {
            base.Start();
        }

        internal void UpdateIcon()
        {
            // Complex incidents use the incident icon, a single scene uses its own icon, and more
            // than one scene falls back to the incident icon. With no current scenes but some
            // finished ones, the icon is left unchanged.
            if (isComplex)
            {
                uiSceneIcon.UpdateIcon(incident);
            }
            else
            {
                List<Scene> scenes = incident.GetScenes();
                if (scenes.Count > 0)
                {
                    if (scenes.Count == 1)
                    {
                        uiSceneIcon.UpdateIcon(scenes[0]);
                    }
                    else
                    {
                        uiSceneIcon.UpdateIcon(incident);
                    }
                }
                else if (incident.finishedScenes.IsNullOrEmpty())
                {
                    // Builds an UNKNOWN-type icon from the default symbol. The background types
                    // returned through out are discarded and the type is forced to one.
                    Scene.ResponseSceneTypeIcons responseSceneTypeIcons = new Scene.ResponseSceneTypeIcons();
                    responseSceneTypeIcons.symbolIcons = new List<Sprite>();
                    responseSceneTypeIcons.symbolIcons.Add(MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetDefaultSymbolIcons());
                    responseSceneTypeIcons.backGround = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackground(Scene.SceneType.UNKNOWN, false, out EBackgroundType bt);
                    responseSceneTypeIcons.backGroundInGame = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackgroundInGame(Scene.SceneType.UNKNOWN, false, out EBackgroundType bt1);
                    responseSceneTypeIcons.backgroundType = EBackgroundType.one;
                    uiSceneIcon.UpdateIcon(responseSceneTypeIcons);
                }
            }
        }

        private void UpdateText()
        {
            // Without a dialog, the name comes from the localization key "incident.<id>.<id>".
            if (incident.incidentInstance.Type.dialog == null)
            {
                incidentName.text = 
                LocalizationEditor.LEManager.Get(string.Format("incident." + incident.incidentInstance.Type.id + "." + incident.incidentInstance.Type.id));
            }
            else if(string.IsNullOrEmpty(incidentName.text) || incidentName.text.Equals(GetCallText()) == false)
            {
                SetCallText();
                // Until the location is known, the text is refreshed again on OnSetLocation, which
                // drops the localizing prefix.
                if (incident.incidentInstance.conversation.isLocationSet == false)
                {
                    incident.incidentInstance.conversation.OnSetLocation += SetCallText;
                }
            }
        }

        private void SetCallText()
        {
            // A title already applied from a call report is not overwritten. The handler removes
            // itself each time, so one subscription yields one refresh.
            if (wasUpdateTextTitle == false)
            {
                incidentName.text = GetCallText();
            }
            incident.incidentInstance.conversation.OnSetLocation -= SetCallText;
        }

        private string GetCallText()
        {
            // Example: location unset and no scenes gives "<LOCALIZING> <CALL>". Location set with
            // a first scene gives " <ShowedTitle>", with a leading space because the first part is
            // empty.
            string localizedText = incident.incidentInstance.conversation.isLocationSet ? string.Empty : LocalizationEditor.LEManager.Get("text.descriptions.LOCALIZING");
            string sceneTitle = incident.scenes.Count <= 0 ? LocalizationEditor.LEManager.Get("text.descriptions.CALL") : incident.scenes[0].ShowedTitle;
            return string.Format("{0} {1}", localizedText, sceneTitle);
        }

        public void UpdateUnitCount(OnsiteScene onsiteScene, ManagementObject.ObjectType type)
        {
            int counter = 0;

            // Counts units of the given type across all current scenes, both on site and on the
            // way.
            foreach (Scene scene in incident.scenes)
            {
                counter += scene.Onsite.units.Count(u => u.Squad.Type == type);
                counter += scene.unitsOnWay.Count(u => u.Squad.Type == type);
            }
            switch (type)
            {
                // Police and army units share the police badge.
                case ManagementObject.ObjectType.POLICE:
                case ManagementObject.ObjectType.ARMY:
                    ChangeStateAndText(policeUnitCount, counter);
                    break;
                case ManagementObject.ObjectType.MEDICAL:
                    ChangeStateAndText(medicUnitsCountText, counter);
                    break;
                case ManagementObject.ObjectType.FIRE:
                    ChangeStateAndText(fireUnitsCountText, counter);
                    break;
                default:
                    Debug.LogWarningFormat("IncidentListTag don't handel objectType: {0}", type);
                    break;
            }
        }

        private void ChangeStateAndText(TextMeshProUGUI text, int count)
        {
            // A zero count hides the badge's parent object and leaves the old text in place while
            // it is hidden.
            if (count == 0)
            {
                text.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                text.text = count.ToString();
                text.transform.parent.gameObject.SetActive(true);
            }
        }

        public void SetId(int index)
        {
            // Converts the zero-based index to one-based, two digits: index 0 shows "01", index 11
            // shows "12".
            incidentId.text = $"{(index + 1):00}";
        }

        protected override void OnSetupElementData()
        {
            base.OnSetupElementData();
            // Badges start hidden until the first count update shows them.
            policeUnitCount.transform.parent.gameObject.SetActive(false);
            medicUnitsCountText.transform.parent.gameObject.SetActive(false);
            fireUnitsCountText.transform.parent.gameObject.SetActive(false);
            // Scenes spawned later are hooked through AddEvents; those already present are hooked
            // directly below.
            Element.OnSceneSpawnedAction += AddEvents;
            foreach (Scene scene in Element.scenes)
            {
                scene.Onsite.UnitAtOnSiteChange += UpdateUnitCount;
                scene.unitsOnWayChanged += UpdateUnitCount;
            }
            
            // Static event shared by every tag, so each tag filters by its own scenes in
            // UpdateTextTitle.
            CallReport.sceneTitleFromReportChange += UpdateTextTitle;
        }

        protected override void OnDespawnElementData()
        {
            // Handlers are removed from the incident's finished scenes, skipping the on-site
            // handler when a scene has no Onsite.
            if (Element != null)
            {
                Element.OnSceneSpawnedAction -= AddEvents;
                foreach (Scene scene in Element.finishedScenes)
                {
                    if (scene.Onsite)
                    {
                        scene.Onsite.UnitAtOnSiteChange -= UpdateUnitCount;
                    }
                    scene.unitsOnWayChanged -= UpdateUnitCount;
                }
            }
            CallReport.sceneTitleFromReportChange -= UpdateTextTitle;
            // Resets the title state and clears the nested list with the shared empty list before
            // the base despawn, so a reused tag starts blank.
            wasUpdateTextTitle = false;
            incidentName.text = null;
            UpdateScenes(emptyScenes);
            base.OnDespawnElementData();
        }

        private void UpdateTextTitle(Scene scene)
        {
            // Applies a report title only when the scene belongs to this incident and the title is
            // non-empty. It then sets wasUpdateTextTitle so SetCallText will not overwrite it.
            if (scene == null) return;
            bool containtsScene = false;
            if (Element != null)
            {
                foreach (var s in Element.scenes)
                {
                    if (s == scene)
                    {
                        containtsScene = true;
                        break;
                    }
                }
            }
            if (containtsScene && !string.IsNullOrEmpty(scene.title))
            {
                wasUpdateTextTitle = true;
                incidentName.text = scene.title;
            }
        }

        private void AddEvents(Scene scene)
        {
            if (scene == null)
            {
                return;
            }
            scene.Onsite.UnitAtOnSiteChange += UpdateUnitCount;
            scene.unitsOnWayChanged += UpdateUnitCount;
        }

        private void UpdateScenes(List<Scene> scenes)
        {
            sceneList.UpdateList(scenes);
        }

        /// <summary>
        /// One shared empty list, used on despawn to clear any tag's nested list without
        /// allocating.
        /// </summary>
        private static List<Scene> emptyScenes = new List<Scene>();
        private bool wasUpdateTextTitle;
    }

}
