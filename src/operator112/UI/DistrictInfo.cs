/*
 * Shows one district's name, scene and unit counts, map texture and assigned dispatcher, and lets
 * the player open a dispatcher list or unassign the dispatcher. SetDistrict fills every label and
 * subscribes to that district's update event, so later changes come back through
 * OnDistrictDataInfoNeedUpdate and redraw the panel. Only one district is subscribed at a time:
 * switching districts unhooks the previous one. The dispatcher section is shown or hidden from
 * progress data in Awake, on every unlock event and on every SetDistrict call. ShowDispatchers and
 * HideDispatchers swap the info view and the list view.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.utils;
using com.drarezo.worldmaker.data;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI
{
    public class DistrictInfo : MonoBehaviour
    {
        [SerializeField]
        private Button setDispatcherButton;
        [SerializeField]
        private Button hideDispatcherButton;
        [SerializeField]
        private Button removeDispatcher;
        [SerializeField]
        private GameObject districtInfoGO;
        [SerializeField]
        private GameObject dispatcherListGO;
        [SerializeField]
        private DispatcherList dispatcherList;
        [SerializeField]
        private TextMeshProUGUI districtName;
        [SerializeField]
        private TextMeshProUGUI incidentNumber;
        [SerializeField]
        private TextMeshProUGUI interventionNumber;
        [SerializeField]
        private TextMeshProUGUI emergencyNumber;
        [SerializeField]
        private TextMeshProUGUI policeSquadNumber;
        [SerializeField]
        private TextMeshProUGUI fireSquadNumber;
        [SerializeField]
        private TextMeshProUGUI medicalSquadNumber;
        [SerializeField]
        private TextMeshProUGUI dispatcherName;
        [SerializeField]
        private PersonImageProxy dispatcherPhotoProxy;
        [SerializeField]
        private ShowSwapImageOnHover showSwapImageOnHover;
        [SerializeField]
        private RawImage distictRawImage;
        [SerializeField]
        private GameObject dispatcher;


        /// <summary>
        /// The district on display. UpdateDistrictDispatcher, UpdateDispatcherList and
        /// RemoveDispatcher dereference it, so SetDistrict must have run before any of them.
        /// </summary>
        public District district;
        /// <summary>
        /// The district whose OnDistrictDataInfoNeedUpdate event holds this panel's handler. It is
        /// kept apart from district so the handler can be removed when another district is shown.
        /// </summary>
        private District lastDistrictAssign;

        private void Awake()
        {
            ButtonAssignment.Assign(setDispatcherButton, ShowDispatchers);
            ButtonAssignment.Assign(hideDispatcherButton, HideDispatchers);
            ButtonAssignment.Assign(removeDispatcher, RemoveDispatcher);

            District.OnDistrictDestroy += OnDistrictDestroy;
            // The lock is applied at once so the dispatcher section starts in the right state
            // before any unlock event fires.
            LockByProgress(LevelDataHelper.GetProgressData());

            ProgressData.UnlockedFeatures += LockByProgress;
        }

        /// <summary>
        /// Drops the static subscriptions so a destroyed panel is no longer called.
        /// </summary>
        private void OnDestroy()
        {
            setDispatcherButton.onClick.RemoveAllListeners();
            hideDispatcherButton.onClick.RemoveAllListeners();
            District.OnDistrictDestroy -= OnDistrictDestroy;
            ProgressData.UnlockedFeatures -= LockByProgress;
        }

        public void LockByProgress(ProgressData progressData)
        {
            // Null progress data leaves the dispatcher section as it is.
            if (progressData == null)
                return;
            dispatcher.gameObject.SetActive(progressData.dispatchersUnlocked);
        }

        private void OnDistrictDestroy()
        {
            if (lastDistrictAssign != null)
            {
                lastDistrictAssign.OnDistrictDataInfoNeedUpdate -= OnDistrictDataInfoNeedUpdate;
            }
        }

        public void SetDistrict(District district)
        {
            LockByProgress(LevelDataHelper.GetProgressData());
            // The subscription changes only for a different district. Repeated calls for the same
            // district, including those made by OnDistrictDataInfoNeedUpdate, add no second
            // handler.
            if (lastDistrictAssign != district)
            {
                if (lastDistrictAssign != null)
                {
                    lastDistrictAssign.OnDistrictDataInfoNeedUpdate -= OnDistrictDataInfoNeedUpdate;
                }
                lastDistrictAssign = district;
                // district must not be null here.
                lastDistrictAssign.OnDistrictDataInfoNeedUpdate += OnDistrictDataInfoNeedUpdate;

            }

            districtName.text = district.DistrictName;
            incidentNumber.text = district.SceneCount.ToString();
            interventionNumber.text = district.InterventionCount.ToString();
            // Emergencies are scenes minus interventions. For example, 5 scenes and 2
            // interventions show 3.
            emergencyNumber.text = (district.SceneCount - district.InterventionCount).ToString();
            policeSquadNumber.text = district.PoliceUnitCount.ToString();
            fireSquadNumber.text = district.FireUnitCount.ToString();
            medicalSquadNumber.text = district.MedicalUnitCount.ToString();
            // Stored before UpdateDistrictDispatcher, which reads this.district.
            this.district = district;


            UpdateDistrictDispatcher();

            this.distictRawImage.texture= district.texture;
        }

        public void RemoveEventFromDistrictIfNeed(District district)
        {
            // The handler is removed only when the given district is the subscribed one.
            if (lastDistrictAssign == district)
            {
                if (lastDistrictAssign != null)
                {
                    lastDistrictAssign.OnDistrictDataInfoNeedUpdate -= OnDistrictDataInfoNeedUpdate;
                }
            }
        }

        private void OnDistrictDataInfoNeedUpdate()
        {
            // Redraws the whole panel from the subscribed district.
            SetDistrict(lastDistrictAssign);
        }

        public void ShowDispatchers()
        {
            districtInfoGO.SetActive(false);
            dispatcherListGO.SetActive(true);

            // The hover image is hidden so it does not stay over the list.
            showSwapImageOnHover.HideImage();

            UpdateDispatcherList();
        }

        public void HideDispatchers()
        {
            districtInfoGO.SetActive(true);
            dispatcherListGO.SetActive(false);
        }

        public void UpdateDistrictDispatcher()
        {
            // With a dispatcher, the remove button and photo are shown and the name comes from the
            // dispatcher's appearance. Without one, both are hidden and a localized placeholder is
            // shown instead.
            if (district.DistrictDispatcher != null)
            {
                removeDispatcher.gameObject.SetActive(true);
                dispatcherPhotoProxy.gameObject.SetActive(true);

                dispatcherPhotoProxy.Init(district.DistrictDispatcher.Controller.DispatcherPerson.appearance);
                dispatcherName.text = district.DistrictDispatcher.Controller.DispatcherPerson.appearance.FullName;
            }
            else
            {
                removeDispatcher.gameObject.SetActive(false);
                dispatcherPhotoProxy.gameObject.SetActive(false);
                dispatcherName.text = LEManager.Get("text.descriptions.noDispatcherAssigned");
            }
        }

        public void UpdateDispatcherList()
        {
            LevelData levelData = LevelDataHelper.GetLevelData();
            // The list is rebuilt from the level's dispatchers each time it is opened.
            dispatcherList.UpdateList(levelData.dispatchers);
            dispatcherList.SetLabelDistrictInfo();
            // The remove button is shown only while the district has a dispatcher.
            removeDispatcher.gameObject.SetActive(district.DistrictDispatcher != null);
        }

        public void RemoveDispatcher()
        {
            // After the removal, UpdateDistrictDispatcher hides the photo and shows the
            // no-dispatcher text.
            removeDispatcher.gameObject.SetActive(false);
            district.RemoveDispatcher(true);
            UpdateDistrictDispatcher();
        }
    }
}
