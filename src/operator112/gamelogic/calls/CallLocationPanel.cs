/*
 * Drives the call location UI in one of two views. For a caller scene whose conversation has no
 * location yet, it shows a progress bar and coordinates that are offset and jittered less as the
 * location progress rises. Otherwise it shows the scene's address plus the latitude and longitude
 * derived from its world position, and the button centers the camera on the scene. scene and
 * currentConversation are set so that at most one is non-null, which ShowLocationPanel uses to
 * pick the view.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;
using LocalizationEditor;
using TMPro;
using com.drarezo.operator112.util;
using Conversation = com.drarezo.operator112.gamelogic.calls.Conversation;

namespace com.drarezo.operator112.gamelogic.calls
{
    public class CallLocationPanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject pinImage;

        [Header("Localizing panel")]
        [SerializeField]
        private GameObject callLocationPanel;
        [SerializeField]
        private Image progressBar;
        [SerializeField]
        private TextMeshProUGUI locationCoordinates;

        [Header("Address panel")]
        [SerializeField]
        private GameObject incidentLocationPanel;
        [SerializeField]
        private TextMeshProUGUI incidentLocationAddress;
        [SerializeField]
        private TextMeshProUGUI incidentLocation;
        [SerializeField]
        private Button locationButton;

        private Scene scene;
        private Conversation currentConversation;

        private int count;
        private float randomThisFrame;

        /// <summary>
        /// The offset added to search coordinates moves from rangeRandomStart at no progress to
        /// rangeRandomEnd at full progress, plus a jitter of up to ±randomAllFrame renewed every
        /// howOftenCangeRandom calls.
        /// </summary>
        public float rangeRandomStart = 0.5f;
        public float rangeRandomEnd = 0.05f;
        public float randomAllFrame = 0.01f;
        public float howOftenCangeRandom = 10;

        private void Awake()
        {
            ButtonAssignment.Assign(locationButton, ZoomOnScene);
        }

        private void OnDestroy()
        {
            locationButton.onClick.RemoveListener(ZoomOnScene);
        }

        /// <summary>
        /// The localizing view is used only for a caller scene whose conversation exists and has no
        /// location set; every other case shows the address view.
        /// </summary>
        public void SetIncident(Scene scene)
        {
            IncidentScene incidentScene = scene.IncidentScene;
            if (incidentScene.isCallerScene && incidentScene.incident.conversation != null &&
                !incidentScene.incident.conversation.isLocationSet)
            {
                SetConversationLocation(incidentScene.incident.conversation);
            }
            else
            {
                SetIncidentLocation(scene);
            }
        }

        private void SetIncidentLocation(Scene scene)
        {
            this.scene = scene;
            currentConversation = null;

            SetLocationAddress(scene.IncidentScene.Location);
            SetLocation(scene.transform.position);
            incidentLocationPanel.SetActive(true);
            callLocationPanel.SetActive(false);
        }

        public void SetConversationLocation(Conversation conversation)
        {
            scene = null;
            currentConversation = conversation;
            
            // A negative time means the call cannot be located, so the bar is hidden and a fixed
            // message shown. With exactly 0 the bar stays visible but Update never drives it,
            // since it requires a time above 0.
            if(currentConversation.timeToSetLocation < 0f)
            {
                progressBar.gameObject.SetActive(false);
                locationCoordinates.text = LEManager.Get("text.descriptions.Localization not available");
            }
            else
            {
                progressBar.gameObject.SetActive(true);
            }
            
            incidentLocationPanel.SetActive(false);
            callLocationPanel.SetActive(true);
        }

        /// <summary>
        /// Called every frame from Update while locating. A localized format string that
        /// string.Format rejects is caught and logged, leaving the previous text.
        /// </summary>
        public void LocationProgress()
        {
            float progress = currentConversation.GetSetLocationProgress();
            progressBar.fillAmount = progress;

            try
            {
                // Latitude and longitude each advance the shared counter, so with
                // howOftenCangeRandom at 10 the jitter changes every five frames and both
                // coordinates get the same jitter.
                float latitude = RandomizeSearchCoordinate(currentConversation.callIncidentLatitude, progress);
                float longtitude = RandomizeSearchCoordinate(currentConversation.callIncidentLongtitude, progress);

                locationCoordinates.text = string.Format(LEManager.Get("text.descriptions.Location1"), latitude, longtitude);
            }
            catch
            {
                Debug.LogError("LEManager.Get string.Format");
            }
        }

        /// <summary>
        /// Returns coordinate plus Lerp(rangeRandomStart, rangeRandomEnd, progress clamped to
        /// 0.01..1) plus the current jitter. Example with the defaults: progress 0.5 gives 0.5 +
        /// (0.05 − 0.5) × 0.5 = 0.275, so 40 becomes 40.275 ± 0.01; at full progress the offset is
        /// still 0.05.
        /// </summary>
        private float RandomizeSearchCoordinate(float coordinate, float setLocationProgress)
        {
            count++;

            if(count % howOftenCangeRandom == 0)
            {
                randomThisFrame = Random.Range(-randomAllFrame, randomAllFrame);
                count = 0;
            }

            return coordinate + Mathf.Lerp(rangeRandomStart, rangeRandomEnd, Mathf.Clamp(setLocationProgress, 0.01f, 1)) + randomThisFrame;
        }

        /// <summary>
        /// Shows whichever view the last setup chose; with neither scene nor conversation set, only
        /// the pin appears.
        /// </summary>
        public void ShowLocationPanel()
        {
            pinImage.SetActive(true);
            incidentLocationPanel.SetActive(scene != null);
            callLocationPanel.SetActive(currentConversation != null);
        }
        
        public void HideLocationPanel()
        {
            pinImage.SetActive(false);
            
            incidentLocationPanel.SetActive(false);
            callLocationPanel.SetActive(false);
        }
        
        /// <summary>
        /// Once the conversation reports its location set, updates stop and the last shown
        /// coordinates remain.
        /// </summary>
        private void Update()
        {
            if (currentConversation == null)
            {
                return;
            }

            if (!currentConversation.isLocationSet && currentConversation.timeToSetLocation > 0)
            {
                LocationProgress();
            }
        }

        private void SetLocationAddress(worldmaker.data.Location location)
        {
            string address = location.address;

            incidentLocationAddress.text = address;
        }

        /// <summary>
        /// Maps the scene position to map meters through the city's position mapper, then converts
        /// y to latitude and x to longitude with Mercator formulas, printed with four decimals.
        /// </summary>
        private void SetLocation(Vector3 position)
        {
            Vector2 positionMeters = GameManager.instance.cityGameObject.posMapper.ToWorldSpace(position);

            incidentLocation.text = string.Format("{0:00.0000} {1:00.0000}", MercatorProjection.metersToLat(positionMeters.y),
                MercatorProjection.metersToLon(positionMeters.x));
        }

        /// <summary>
        /// Does nothing in the localizing view, where scene is null.
        /// </summary>
        private void ZoomOnScene()
        {
            if (scene != null)
            {
                GameManager.instance.IncidentSpawner.CenterCameraOnIncidentScene(scene);
                scene.TriggerInteraction();
            }
        }
    }
}
