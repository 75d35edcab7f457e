/*
 * Acts as the clickable, holdable map marker of a scene. In mouse mode a click calls
 * Scene.OnClick, and a release calls TriggerInteraction followed by the same click handling. In
 * UserInput.steamDeckStatic mode a short tap interacts, and holding for TimeToShow seconds runs
 * the release path. Right clicks and taps go through scene.SceneInteraction, hovering shows a
 * tooltip and pulse outline, UpdateTag lays out the icon sprites, and Update eases the scene
 * toward desiredPosition.
 */
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class SceneTag : MonoBehaviour, IClickable, IHoldable
    {
        public Scene scene;
        public SpriteRenderer background;

        public GameObject pulseOutline;
        public GameObject[] SymbolContainers;
        public SpriteRenderer[] Symbols;

        public bool hidden;

        public BoxCollider boxCollider1;
        public BoxCollider boxCollider2;
        public Vector3? desiredPosition;
        public TooltipTrigger tooltipTrigger;
        public SpriteRenderer spriteTimeOut;

        private const float TimeToShow = 0.3f;
        private IHoldable _holdableImplementation;

        /// <summary>
        /// Shared by all tags, so a second OnClick for the same scene within 0.5 s is skipped.
        /// timeSceneLastClick, by contrast, is kept per tag.
        /// </summary>
        public static Scene sceneLastClick;
        private float timeSceneLastClick;

        /// <summary>
        /// Hold countdown for steamDeckStatic mode: it is reduced while the button is held and
        /// reset to TimeToShow on release.
        /// </summary>
        private float currentTimeToShow = TimeToShow;

        private void Awake()
        {
            // When the config flag is on, a SortingGroup is needed on the same object, and its
            // sorting order is raised to 1.
            if (Config.instance.devConfig.optimizationConfig.incydentAlwaysBeforeSquads)
            {
                UnityEngine.Rendering.SortingGroup sorting = gameObject.GetComponent<UnityEngine.Rendering.SortingGroup>();
                sorting.sortingOrder = 1;           
            }            
        }

        void Update()
        {
            // Moves 10% of the remaining distance each frame, so the approach slows as it nears: a
            // gap of 1 unit becomes 0.9, then 0.81. Unity's Vector3 inequality treats nearly equal
            // positions as equal, which ends the easing.
            if (desiredPosition.HasValue && scene.transform.position != desiredPosition.Value)
            {
                scene.transform.position =
                    Vector3.Lerp(scene.transform.position, desiredPosition.Value, 0.1f);
            }
        }

        public void LeftMouseButtonUp()
        {
            if (UserInput.steamDeckStatic)
            {
                // TimeToShow minus the remaining countdown is the time held, and anything under
                // 0.1 s counts as a tap. This relies on LeftMouseButtonUp running before
                // LeftMouseButtonReleased resets the countdown.
                if (TimeToShow - currentTimeToShow < 0.1f)
                {
                    InteractWithScene();
                }
            }
            else
            {
                ShowSceneInformationPanel();
            }
        }

        public void LeftMouseButtonClick()
        {
            // In steamDeckStatic mode the press itself does nothing; the action comes on release
            // or on hold.
            if (!UserInput.steamDeckStatic) {
                InvokeSceneOnClick();
            }
        }

        private void ShowSceneInformationPanel()
        {
            if (hidden)
                return;

            Drone.UnselectDrone();

            // TriggerInteraction runs before the click handling below, and hidden tags skip both.
            scene.TriggerInteraction();
            InvokeSceneOnClick();
        }

        private void InvokeSceneOnClick()
        {
            Drone.UnselectDrone();
            try {
                // Example: a click at t=10.0 calls OnClick, and the release on the same scene at
                // t=10.3 is within 0.5 s, so it is skipped. A click on a different scene always
                // goes through.
                if (sceneLastClick != scene || Time.time - timeSceneLastClick > 0.5f) {
                    scene.OnClick();
                    sceneLastClick = scene;
                    timeSceneLastClick = Time.time;
                }
            }
            catch (System.Exception e) {
                // A failing OnClick is logged and swallowed so that input handling continues.
                Debug.LogError("try catch sceneOnClick");
                Debug.LogException(e);
            }
        }

        public float GetOrder()
        {
            return transform.position.z;
        }

        public void RightMouseButtonClick()
        {
            InteractWithScene();
        }

        private void InteractWithScene()
        {
            // Does nothing in MANAGEMENT mode or while the tag is hidden.
            if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
            {
                return;
            }

            if (hidden)
                return;

            // GetSceneToInteract may substitute another scene, and interaction is triggered on
            // that scene only when InteractBySquads returns true. It is called twice here, so it
            // has to return the same scene each time.
            if (scene.SceneInteraction != null && scene.SceneInteraction.InteractBySquads(scene.SceneInteraction.GetSceneToInteract(scene)))
            {
                scene.SceneInteraction.GetSceneToInteract(scene).TriggerInteraction();
            }
        }

        public void SetActive(bool v)
        {
            gameObject.SetActive(v);
        }

        public void UpdateTag(Scene scene)
        {
            var sceneTypeIcon = scene.GetSceneTypeIcon();

            background.sprite = sceneTypeIcon.backGround;

            // All containers are hidden first, so only the container for the current background
            // type shows. A background type not handled below leaves all of them hidden.
            foreach (var containers in SymbolContainers)
            {
                containers.SetActive(false);
            }

            background.sprite = sceneTypeIcon.backGround;
            
             // Each layout fills its own Symbols slots: one uses slot 0, two uses 1-2 and three
             // uses 3-5, taking that many entries from symbolIcons.
             if (sceneTypeIcon.backgroundType == EBackgroundType.one)
            {
                SymbolContainers[0].gameObject.SetActive(true);
                Symbols[0].sprite = sceneTypeIcon.symbolIcons[0];
            }
            else if (sceneTypeIcon.backgroundType == EBackgroundType.two)
            {
                SymbolContainers[1].gameObject.SetActive(true);
                Symbols[1].sprite = sceneTypeIcon.symbolIcons[0];
                Symbols[2].sprite = sceneTypeIcon.symbolIcons[1];
            }
            else if (sceneTypeIcon.backgroundType == EBackgroundType.three)
            {
                SymbolContainers[2].gameObject.SetActive(true);
                Symbols[3].sprite = sceneTypeIcon.symbolIcons[0];
                Symbols[4].sprite = sceneTypeIcon.symbolIcons[1];
                Symbols[5].sprite = sceneTypeIcon.symbolIcons[2];
            }
        }

        public void MouseOver()
        {
            if (hidden)
                return;

            // The tooltip shows only when the trigger has a name text, and the static flag records
            // that a scene tag tooltip is up.
            if (tooltipTrigger!=null && !string.IsNullOrEmpty(tooltipTrigger.nameText))
            {
                TooltipTrigger.IsSceneTagTooltipOn = true;
                tooltipTrigger.ShowTooltip();
            }
            if (pulseOutline != null) {
                pulseOutline.SetActive(true);
            }
        }

        public void MouseOut()
        {
            // The flag is cleared before the hidden check, so it resets even for hidden tags.
            TooltipTrigger.IsSceneTagTooltipOn = false;
            if (hidden)
                return;

            if (tooltipTrigger != null)
            {
                tooltipTrigger.HideToolTip();
            }

            if (pulseOutline != null) {
                pulseOutline.SetActive(false);
            }
        }

        public void ToggleCollider(bool state)
        {
            // The colliders are toggled only when both are assigned.
            if (boxCollider1 != null && boxCollider2 != null)
            {
                boxCollider1.enabled = state;
                boxCollider2.enabled = state;
            }
        }

        public void LeftMouseButtonHeld()
        {
            if (!UserInput.steamDeckStatic) {
                return;
            }
            // Once the countdown passes zero, every further held frame calls
            // ShowSceneInformationPanel again until release. The 0.5 s check limits how often
            // OnClick repeats.
            currentTimeToShow -= Time.deltaTime;
            if (currentTimeToShow > 0) { 
                return;
            }
            ShowSceneInformationPanel();
        }

        public void LeftMouseButtonReleased(IClickable newObjectOnCursor)
        {
            currentTimeToShow = TimeToShow;
        }
    }
}
