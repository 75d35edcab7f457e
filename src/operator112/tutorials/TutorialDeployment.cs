/*
 * Teaches unit deployment. The player selects the first squad in the squads panel, then
 * right-clicks the first map grid to send the selected units there. TaskStarted caches that grid
 * before Execute uses it. A temporary button stands in for the squad label, so the tutorial's
 * focus step can select the unit when clicked.
 */
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    public class TutorialDeployment : GenericTutorial
    {
        public override string Id { get { return "TutorialManager.TUTORIAL_DEPLOYMENT"; } }
        [SerializeField] private Transform squadsPanel;

        /// <summary>
        /// The first child of GameManager.GridsParent, set in TaskStarted, and the target of the
        /// "send_unit" step.
        /// </summary>
        private Transform mapGrid;

        public override void Abort()
        {
        }

        public override IEnumerator Execute()
        {
            yield return DeployUnit();
        }

        private IEnumerator DeployUnit()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
            yield return new ClickConfirmButtonTask(this, "start", TutorialPanelScreenPositions.RIGHT);
            // Its click handler selects the unit behind the first clickable squad label. The
            // handler reads the label when it is clicked, not when it is added.
            var emptyButton = new GameObject().AddComponent<Button>();
            var firstSquadPanel = TutorialManager.GetFirstClickableElement(squadsPanel);
            emptyButton.onClick.AddListener(() =>
            {
                MonoBehaviourSingleton<GameManager>.instance.SelectUnit(firstSquadPanel.GetComponent<UI.management.NewSquadLabel>().Element.unit);
            });
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("select_unit", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(firstSquadPanel, FocusOnRect.FocusType.RECT, false, emptyButton);
            // Turns off the management camera clamp before the map step, so the camera can reach
            // the grid.
            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.SetManagementClamp(false);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("send_unit", this, MonoBehaviourSingleton<TutorialManager>.instance.GetPositionForTutorialWindow(TutorialPanelScreenPositions.LEFT, mapGrid));
            yield return MonoBehaviourSingleton<TutorialManager>.instance.FocusOnMapElement(mapGrid, UnityEngine.EventSystems.PointerEventData.InputButton.Right, MoveSelectedUnits);
            yield return new ClickConfirmButtonTask(this, "unit_going", TutorialPanelScreenPositions.LEFT);
            yield return new ClickConfirmButtonTask(this, "finish_deploy", TutorialPanelScreenPositions.LEFT);
        }

        private void AssignMapGrid()
        {
            mapGrid = MonoBehaviourSingleton<GameManager>.instance.GridsParent.transform.GetChild(0);
        }

        private void MoveSelectedUnits()
        {
            Camera cam = MonoBehaviourSingleton<CameraManager>.instance.GameCamera.Cam;
            // ScreenToWorldPoint takes the camera's y height as depth along its forward axis. When
            // the camera looks straight down, this puts the point on the y = 0 plane below the
            // cursor.
            var position = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, cam.transform.position.y));
            MonoBehaviourSingleton<GameManager>.instance.SelectedUnitsMove(position);
        }

        public override void TaskEnded()
        {
        }

        /// <summary>
        /// Caches mapGrid here, because DeployUnit reads it and nothing else sets it.
        /// </summary>
        public override void TaskStarted()
        {
            base.TaskStarted();
            AssignMapGrid();
        }

        public override void CheckAssertions()
        {
            CheckObject(squadsPanel);
        }
    }
}
