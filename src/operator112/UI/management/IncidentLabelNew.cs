/*
 * Fills one clickable row of the incidents list from an IncidentInstance. A row shows either a
 * sub-list of scenes, for incidents with more than one scene, or an after-action text and a
 * dialogue text in a details area that expands and collapses. UpdateElementData resets the row
 * through Clean, picks one of these two layouts and records the choice in isComplex. ButtonAction
 * flips the scene list and calls CustomUpdateHeight, which resizes the row from that flag and from
 * the measured text heights. Both paths mark rootLayout for rebuild, and ButtonAction then raises
 * the static onButtonAction event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.util;
using LocalizationEditor;
using TMPro;
using UnityEngine.UI;


namespace com.drarezo.operator112.UI.management
{
    public class IncidentLabelNew : ClickableListElement<IncidentInstance>
    {
        [SerializeField]
        private GameObject detailsHolder;
        /// <summary>
        /// Read-only access to the details area, which CustomUpdateHeight shows or hides on each
        /// call for rows with one scene or none.
        /// </summary>
        public GameObject DetailsHolder
        {
            get
            {
                return detailsHolder;
            }
        }
        [SerializeField]
        private TextMeshProUGUI aarText;
        [SerializeField]
        private TextMeshProUGUI dialogueText;
        [SerializeField]
        private TextMeshProUGUI incidentNameText;
        [SerializeField]
        private TextMeshProUGUI reputationText;
        [SerializeField]
        private ScrollRect aarTextScrollRect;
        [SerializeField]
        private ScrollRect dialogueTextScrollRect;

        [SerializeField]
        private RectTransform arrParent;
        [SerializeField]
        private RectTransform dialogParent;
        /// <summary>
        /// Template rects: arrParent copies its position, size, pivot and anchorMax from arrFake
        /// when the AAR text shares space with dialogue, and from fullFake when there is no
        /// conversation.
        /// </summary>
        [SerializeField]
        private RectTransform arrFake;
        [SerializeField]
        private RectTransform dialogFake;
        [SerializeField]
        private RectTransform fullFake;

        [SerializeField]
        private UISceneIcon uiSceneIcon;
        [SerializeField]
        private SceneLabelList sceneLabelList;
        [SerializeField]
        private RectTransform rectTransformThis;
        /// <summary>
        /// True after UpdateElementData has shown an incident with more than one scene;
        /// CustomUpdateHeight reads it to choose between sizing from the scene list and sizing from
        /// the texts.
        /// </summary>
        private bool isComplex = false;
        /// <summary>
        /// Layout rebuilt after each height change; when unset it is filled from
        /// DutySummary.IncidentsLayoutRectTransform in ButtonAction and UpdateElementData.
        /// </summary>
        public RectTransform rootLayout;

        public const int addSpacingAAR = 32; // space between ARR and dialogue
        /// <summary>
        /// Collapsed row height; every height set in this class starts from this value.
        /// </summary>
        public const int oneElementHight = 83;

        /// <summary>
        /// Cap on the height the texts may add, so a fully expanded text row is at most 190 + 83 +
        /// 32 = 305 and longer text scrolls.
        /// </summary>
        public const int maxTextSizeY = 190;

        /// <summary>
        /// Static, so subscribers hear clicks on every row of this type, raised after the row's
        /// layout has been marked for rebuild.
        /// </summary>
        public static event Action onButtonAction;


        public void CustomUpdateHeight()
        {
            // Multi-scene rows: the height is the base plus the scene list's own size while the
            // list is visible, and the base alone while it is hidden.
            if (isComplex)
            {
                if (sceneLabelList.gameObject.activeSelf)
                {
                    rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, oneElementHight + sceneLabelList.GetCustomSizeY());
                }
                else
                {
                    rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, oneElementHight);
                }
            }
            else
            {
                // Each call flips the details area, so two calls in a row restore the previous
                // state, and the height below follows the new state.
                detailsHolder.SetActive(!detailsHolder.activeSelf);
                if (!detailsHolder.activeSelf)
                {
                    rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, oneElementHight);
                }
                else
                {
                    // Scrolling is switched back on before measuring, so each expansion starts
                    // scrollable and is switched off below only where the text fits.
                    aarTextScrollRect.enabled = true;
                    dialogueTextScrollRect.enabled = true;

                    Vector2 sizeAAR = aarText.GetPreferredValues();
                    Vector2 sizeDialog = dialogueText.GetPreferredValues();
                    // The taller of the two texts sets the height. For example, if AAR measures
                    // 120 and dialogue 250, the result is min(305, 83 + 250 + 32 = 365) = 305; if
                    // the taller text measures 100, the result is 215.
                    float maxTextSize = Mathf.Max(sizeAAR.y, sizeDialog.y);
                    if (maxTextSize > 0)
                    {
                        rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, Mathf.Min(maxTextSizeY + oneElementHight + addSpacingAAR, oneElementHight + maxTextSize + addSpacingAAR));
                    }else
                    {
                        Debug.Log("text textY=0");
                        // With both texts empty, min(305, 83) leaves the row at its collapsed
                        // height even though details are shown.
                        rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, Mathf.Min(maxTextSizeY + oneElementHight + addSpacingAAR, oneElementHight));
                    }
                    // Each text rect is sized to its preferred height, so the scroll content
                    // matches the text and the viewport comparison below is meaningful.
                    aarText.rectTransform.sizeDelta = new Vector2(aarText.rectTransform.sizeDelta.x, sizeAAR.y);
                    dialogueText.rectTransform.sizeDelta = new Vector2(dialogueText.rectTransform.sizeDelta.x, sizeDialog.y);

                    // remove scrollRect
                    Rect viewportAARrect = aarTextScrollRect.viewport.rect;
                    // When the whole AAR text fits the viewport, scrolling and its scrollbar are
                    // turned off; otherwise they stay as they are.
                    if (viewportAARrect.height >= sizeAAR.y)
                    {
                        aarTextScrollRect.enabled = false;
                        aarTextScrollRect.verticalScrollbar.gameObject.SetActive(false);
                    }

                    if (dialogueTextScrollRect.viewport.rect.height >= sizeDialog.y)
                    {
                        dialogueTextScrollRect.enabled = false;
                        dialogueTextScrollRect.verticalScrollbar.gameObject.SetActive(false);
                    }
                }
            }
            LayoutRebuilder.MarkLayoutForRebuild(rootLayout);
        }

        protected override void ButtonAction()
        {
            // The scene list is flipped before CustomUpdateHeight runs, so a multi-scene row is
            // sized for the list's new visibility.
            sceneLabelList.gameObject.SetActive(!sceneLabelList.gameObject.activeSelf);
            CustomUpdateHeight();

            if (rootLayout == null)
            {
                rootLayout = DutySummary.IncidentsLayoutRectTransform;
            }

            LayoutRebuilder.MarkLayoutForRebuild(rootLayout);

            // Any exception thrown by a subscriber is logged and swallowed, so one failing
            // listener does not break the click.
            try
            {
                if (onButtonAction != null)
                {
                    onButtonAction();
                }                
            }
            catch (Exception ex)
            {
                Debug.LogError("try catch IncidentLabelNew ButtonAction");
                Debug.LogException(ex);
            }
            
        }
        /// <summary>
        /// Returns the row to an empty, collapsed state: both texts are cleared, AAR geometry is
        /// reset from arrFake, scrollbars, the details area and an emptied scene list are hidden,
        /// and both texts are moved back to y 0.
        /// </summary>
        private void Clean()
        {
            
            aarText.text = string.Empty;
            dialogueText.text = string.Empty;

            arrParent.anchoredPosition = arrFake.anchoredPosition;
            arrParent.sizeDelta = arrFake.sizeDelta;
            arrParent.pivot = arrFake.pivot;
            arrParent.anchorMax = arrFake.anchorMax;

            aarTextScrollRect.verticalScrollbar.gameObject.SetActive(false);
            dialogueTextScrollRect.verticalScrollbar.gameObject.SetActive(false);

            List<IncidentScene> list = new List<IncidentScene>();
            sceneLabelList.UpdateList(list);
            detailsHolder.gameObject.SetActive(false);

            sceneLabelList.gameObject.SetActive(false);

            aarText.rectTransform.localPosition = new Vector3(aarText.rectTransform.localPosition.x, 0f, aarText.rectTransform.localPosition.z);
            dialogueText.rectTransform.localPosition = new Vector3(dialogueText.rectTransform.localPosition.x, 0f, dialogueText.rectTransform.localPosition.z);
        }
        protected override void UpdateElementData(IncidentInstance element)
        {
            #region checks

            // A null element only logs a warning and leaves the row showing whatever it showed
            // before.
            if (element == null)
            {
                Debug.LogWarning("element == null not UpdateElementData");
                return;
            }

            // don't show the merged dialogue incidents
            if (element.Scenes.Count >= 1)
            {
                // This return comes before Clean, so a row given a merged incident keeps its
                // previous content.
                if (element.Scenes[0].solveType == IncidentScene.SolveType.MERGED)
                    return;
            }

            #endregion
            Clean();

            com.drarezo.operator112.gamelogic.calls.Conversation data = element.conversation;

            if (rootLayout == null)
            {
                rootLayout = DutySummary.IncidentsLayoutRectTransform;
            }

            // More than one scene selects the complex layout; one scene or none selects the text
            // layout.
            if (element.Scenes.Count > 1)
            {
                sceneLabelList.gameObject.SetActive(true);
                detailsHolder.SetActive(false);

                // Scenes still in progress are left out of the sub-list; Where is lazy and is
                // enumerated inside UpdateList.
                IEnumerable<IncidentScene> activeScenes = element.Scenes.Where(s => s.solveType != IncidentScene.SolveType.IN_PROGRESS);

                sceneLabelList.UpdateList(activeScenes);
                RectTransform rect = sceneLabelList.gameObject.GetComponent<RectTransform>();

                // Sized after UpdateList, so GetCustomSizeY reflects the new entries.
                rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, oneElementHight + sceneLabelList.GetCustomSizeY());
                isComplex = true;

                // The maximum counts only scenes that are active and no longer in progress. For
                // example, finished scenes worth 10 and 5 plus one in-progress scene worth 20 give
                // 15, and the label reads "(+8/15)" when opinionEffect is 8.
                int maxOpinionEffect = 0;
                for (int i = 0; i < element.Scenes.Count; i++)
                {
                    if (element.Scenes[i].isActive)
                    {
                        if (element.Scenes[i].solveType != IncidentScene.SolveType.IN_PROGRESS)
                        {
                            maxOpinionEffect += element.Scenes[i].maximumOpinionEffect;
                        }
                    }
                }

                try
                {
                    // The level's publicOrder flag chooses whether the label reads as public order
                    // or as reputation; a failed lookup or format only logs and leaves the
                    // previous text.
                    reputationText.text = string.Format("{0} ({1}/{2})", LEManager.Get(!LevelDataHelper.GetLevelData().publicOrder ? "text.descriptions.Reputation" : "text.descriptions.PublicOrder"), GetPointsString(element.opinionEffect), maxOpinionEffect);
                }
                catch
                {
                    Debug.LogError("LEManager.Get string.Format");
                }
                
                // Zero or positive overall opinion shows in white, and negative in red.
                reputationText.color = element.opinionEffect >= 0 ? Color.white : Color.red;
            }
            else
            {
                // Rows with one scene or none start collapsed; Clean has already hidden the
                // details area until the row is clicked.
                rectTransformThis.sizeDelta = new Vector2(rectTransformThis.sizeDelta.x, oneElementHight);
                sceneLabelList.gameObject.SetActive(false);

                if (data != null)
                {
                    arrParent.anchoredPosition = arrFake.anchoredPosition;
                    arrParent.sizeDelta = arrFake.sizeDelta;
                    arrParent.pivot = arrFake.pivot;
                    arrParent.anchorMax = arrFake.anchorMax;

                    // Leading and trailing whitespace is trimmed so the measured text height in
                    // CustomUpdateHeight is not inflated.
                    if (!String.IsNullOrEmpty(data.text))
                    {
                        dialogueText.text = data.text.Trim();
                    }
                    else
                    {
                        dialogueText.text = string.Empty;
                    }

                }
                else
                {
                    arrParent.anchoredPosition = fullFake.anchoredPosition;
                    arrParent.sizeDelta = fullFake.sizeDelta;
                    arrParent.pivot = fullFake.pivot;
                    arrParent.anchorMax = fullFake.anchorMax;
                }

                if (element.Scenes.Count > 0)
                {
                    if (element.Scenes[0].finalSceneType == Scene.SceneType.BIGFIRE)
                    {
                        // Big fires show burned meters rounded down, and their maximum comes from
                        // the big-fire config value rather than from the scene.
                        aarText.text = LEManager.GetFormat("text.aar.aar_big_fire_damage_meters", Mathf.FloorToInt(element.Scenes[0].burnedMeters));
                        reputationText.text = string.Format("{0} ({1}/{2})", LEManager.Get("text.descriptions.SolveType_" + element.Scenes[0].solveType), GetPointsString(element.opinionEffect), Singleton<Config>.instance.devConfig.bigFire.bigFireBasicOpinion);
                    }
                    else
                    {
                        aarText.text = element.Scenes[0].GenerateAAR().Trim();
                        reputationText.text = string.Format("{0} ({1}/{2})", LEManager.Get("text.descriptions.SolveType_" + element.Scenes[0].solveType), GetPointsString(element.opinionEffect), element.Scenes[0].maximumOpinionEffect);
                    }
                    
                    // The colour here comes from the first scene's finalOpinionEffect, not from
                    // the incident's opinionEffect that is printed in the text.
                    reputationText.color = element.Scenes[0].finalOpinionEffect >= 0 ? Color.white : Color.red;
                }
                // Cleared so that later clicks toggle the details area instead of resizing for the
                // scene list.
                isComplex = false;
                
            }
            
            
            // The name key repeats the type id, e.g. id "fire" gives "incident.fire.fire".
            incidentNameText.text = LEManager.Get(String.Format("incident.{0}.{0}", element.Type.id));


            if (element.Scenes.Count == 1)
            {
                // For a single scene, a scenario with its icon disabled uses the scenario-event
                // icon, an incident with a conversation uses the unknown icon, and any other
                // incident uses the scene's final type.
                if (element.IsScenario && element.disableScenarioIcon)
                {
                    var sceneInfo = Scene.GetSceneTypeIconStatic(Scene.SceneType.SCENARIO_EVENT, element.Scenes[0]);
                    uiSceneIcon.UpdateIcon(sceneInfo);
                    
                }
                else if (element.conversation != null)
                {
                    var sceneInfo = Scene.GetSceneTypeIconStatic(Scene.SceneType.UNKNOWN, element.Scenes[0]);
                    uiSceneIcon.UpdateIcon(sceneInfo);
                }
                else
                {
                    var sceneInfo = Scene.GetSceneTypeIconStatic(element.Scenes[0].finalSceneType, element.Scenes[0]);
                    uiSceneIcon.UpdateIcon(sceneInfo);
                }
            }
            else
            {
                // The loop keeps overwriting, so the last scene that is not a search and has a
                // known final type decides the icon.
                Scene.ResponseSceneTypeIcons? sceneInfo = default(Scene.ResponseSceneTypeIcons?);
                foreach (var item in element.Scenes)
                {
                    if (item.SceneType != Scene.SceneType.SEARCH && item.finalSceneType != Scene.SceneType.UNKNOWN)
                    {
                        sceneInfo = Scene.GetSceneTypeIconStatic(item.finalSceneType, item);
                    }
                }
                
                if (sceneInfo != null)
                {
                    uiSceneIcon.UpdateIcon((Scene.ResponseSceneTypeIcons)sceneInfo);
                }
                else
                {
                    // With no such scene, the icons are built from the incident's overall type and
                    // victims flag; the background size output is not used.
                    Scene.ResponseSceneTypeIcons symbols = default(Scene.ResponseSceneTypeIcons);
                    bool isWithVictims;
                    Scene.SceneType globalType = element.GetIncidentType(out isWithVictims);
                    EBackgroundType backgroundSize;
                    symbols.backGround = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackground(globalType, isWithVictims, out backgroundSize);
                    symbols.backGroundInGame = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackgroundInGame(globalType, isWithVictims, out backgroundSize);
                    symbols.symbolIcons = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetDefaultSymbolIcons(globalType);
                    uiSceneIcon.UpdateIcon(symbols);
                }
            }
        }


        /// <summary>
        /// Zero and positive values get a leading "+": 5 gives "+5", 0 gives "+0", and -3 gives
        /// "-3".
        /// </summary>
        public static string GetPointsString(float points)
        {
            if (points >= 0)
            {
                return "+" + points.ToString();
            }
            return points.ToString();
        }
        protected override void Start()
        {
            base.Start();
        }

    }
}
