/*
 * Publishes a local mod to the Steam Workshop and shows its progress and result on an upload
 * overlay. UploadMod is the entry point: a config without an item id first goes through CreateMod,
 * and OnItemCreated stores the new id, saves the config and calls UploadMod again, so the second
 * pass reaches UpdateItem. UpdateItem fills an update handle with title, description, language,
 * visibility, content folder, preview and optional tags, then submits it. Update polls progress
 * while the handle is set, and OnItemUpdated clears it and shows the result. isUploading blocks a
 * new upload until creation succeeds or the close button hides the overlay.
 */
using System.Collections.Generic;
using System.IO;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.workshop.mods;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.utilities.workshop
{
    public class ModUploader : MonoBehaviour
    {
        public const int APP_ID = 0;

        /// <summary>
        /// Created in Awake only when Steam was initialized at that moment; the same two objects
        /// are reused for every create and update request.
        /// </summary>
        private CallResult<CreateItemResult_t> createItemCallback;
        private CallResult<SubmitItemUpdateResult_t> updateItemCallback;

        /// <summary>
        /// Re-entry guard for UploadMod; it is cleared only in OnItemCreated before the second pass
        /// and in CloseUploadingBg, so it stays set after a finished or failed upload until the
        /// overlay is closed.
        /// </summary>
        private bool isUploading = false;

        private ModConfig currentMod;

        /// <summary>
        /// Has a value only between UpdateItem and OnItemUpdated, which is the window in which
        /// Update polls progress.
        /// </summary>
        private UGCUpdateHandle_t? updateHandle;

        public GameObject uploadBackground;
        public GameObject resultPanel;

        public GameObject okResult;
        public GameObject failResult;
        public TextMeshProUGUI resultInfo;

        public Button closeBtn;

        public Button openBtn;

        public TextMeshProUGUI progressTxt;

        public Toggle includeTags;

        private void Awake()
        {
            if (SteamManager.Initialized)
            {
                createItemCallback = CallResult<CreateItemResult_t>.Create(OnItemCreated);
                updateItemCallback = CallResult<SubmitItemUpdateResult_t>.Create(OnItemUpdated);
            }

            ButtonAssignment.Assign(closeBtn, CloseUploadingBg);
        }

        /// <summary>
        /// Progress is read by polling each frame rather than by callback; GetItemUpdateProgress
        /// reports processed and total bytes, which SetProgress turns into a percentage.
        /// </summary>
        private void Update()
        {
            if (updateHandle.HasValue)
            {
                SteamUGC.GetItemUpdateProgress(updateHandle.Value, out ulong processed, out ulong total);
                SetProgress(processed, total);
            }
        }

        public void UploadMod(ModConfig mod)
        {
            // Ignored while Steam is off or another upload is running, so a second click cannot
            // start a parallel create or update.
            if (!SteamManager.Initialized || isUploading)
                return;

            uploadBackground.SetActive(true);
            // Hides any result panel left from a previous upload before the new one starts.
            resultPanel.SetActive(false);
            currentMod = mod;

            isUploading = true;

            // A mod with no item id has never been published, so an item is created first and
            // OnItemCreated re-enters UploadMod with the id filled in.
            if (mod.itemId.HasValue)
            {
                UpdateItem();
            }
            else
            {
                CreateMod();
            }
        }

        public void CreateMod()
        {
            // Creation is asynchronous: the handle is bound to createItemCallback and the outcome
            // arrives in OnItemCreated.
            var createHandle = SteamUGC.CreateItem(new AppId_t(APP_ID), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
            createItemCallback.Set(createHandle);
        }

        private void OnItemCreated(CreateItemResult_t result, bool failure)
        {
            Debug.Log("result: " + result.m_eResult);
            Debug.Log("id: " + result.m_nPublishedFileId);
            Debug.Log("legal agreement: " + result.m_bUserNeedsToAcceptWorkshopLegalAgreement);
            // Success is judged from m_eResult alone; the bool argument is not read.
            if (result.m_eResult == EResult.k_EResultOK)
            {
                // The id is saved into the config so later uploads of this mod take the update
                // path instead of creating another item.
                currentMod.itemId = result.m_nPublishedFileId.m_PublishedFileId;
                currentMod.SaveConfig();
                // Must be cleared before the recursive call, or UploadMod would return on its own
                // guard and the update would never start.
                isUploading = false;
                UploadMod(currentMod);
            }
            else
            {
                ShowFailedResult(result.m_eResult);
            }
        }

        private void UpdateItem()
        {
            // Relies on currentMod.itemId having a value, which holds on both paths that reach
            // here through UploadMod.
            updateHandle = SteamUGC.StartItemUpdate(new AppId_t(APP_ID), new PublishedFileId_t(currentMod.itemId.Value));
            SteamUGC.SetItemTitle(updateHandle.Value, currentMod.title);
            // The description and preview are passed to Steam only when non-empty; otherwise those
            // setters are not called at all.
            if (!string.IsNullOrEmpty(currentMod.desc))
                SteamUGC.SetItemDescription(updateHandle.Value, currentMod.desc);
            SteamUGC.SetItemUpdateLanguage(updateHandle.Value, currentMod.language);
            SteamUGC.SetItemVisibility(updateHandle.Value, GetVisibility(currentMod.visibility));

            SteamUGC.SetItemContent(updateHandle.Value, currentMod.meta.directory.FullName);
            if (!string.IsNullOrEmpty(currentMod.meta.thumbnail))
                SteamUGC.SetItemPreview(updateHandle.Value, currentMod.meta.thumbnail);

            // Each mod type found in ModsLoader.typeTagMap adds its tag and unmapped types are
            // skipped; types that share a tag add it more than once, e.g. INCIDENTS and FACES both
            // add "Incidents".
            if (includeTags.isOn)
            {
                var tags = new List<string>();
                foreach (var type in currentMod.modTypes)
                {
                    if (ModsLoader.typeTagMap.ContainsKey(type))
                        tags.Add(ModsLoader.typeTagMap[type]);
                }
                if (!tags.IsNullOrEmpty())
                    SteamUGC.SetItemTags(updateHandle.Value, tags);
            }

            // SetProgress(0, 1) computes 0%, which SetProgress shows as empty text, so a
            // percentage left from an earlier upload is cleared.
            SetProgress(0, 1);

            // The mod's changelog is sent as the change note, and the result arrives in
            // OnItemUpdated.
            var submitHandle = SteamUGC.SubmitItemUpdate(updateHandle.Value, currentMod.meta.changelog);
            updateItemCallback.Set(submitHandle);
        }

        private void OnItemUpdated(SubmitItemUpdateResult_t result, bool fail)
        {
            Debug.Log("update result: " + result.m_eResult);
            Debug.Log("update agreement: " + result.m_bUserNeedsToAcceptWorkshopLegalAgreement);

            Debug.Log("update id: " + result.m_nPublishedFileId);
            // The result panel is shown for both outcomes; okResult and failResult decide which
            // content is visible.
            resultPanel.SetActive(true);

            if (result.m_eResult == EResult.k_EResultOK)
            {
                okResult.SetActive(true);
                failResult.SetActive(false);

                openBtn.interactable = true;

                // The open button is bound to the id from this result, so it opens the item page
                // that was just updated in the Steam overlay.
                ButtonAssignment.Assign(openBtn, () =>
                {
                    SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + result.m_nPublishedFileId);
                });
            }
            else
            {
                ShowFailedResult(result.m_eResult);
            }

            // Clearing the handle stops Update from polling a finished submission.
            updateHandle = null;
        }

        private void SetProgress(ulong current, ulong total)
        {
            // A zero total becomes 1 to avoid division by zero. Example: 512 of 2048 gives 25 and
            // shows "25%"; 1999 of 2000 gives 99.95, which is truncated to 99; 0 shows an empty
            // string instead of "0%".
            total = total != 0 ? total : 1;
            var percent = Mathf.Clamp((int)((float)current / total * 100), 0, 100);
            progressTxt.text = percent != 0 ? percent + "%" : string.Empty;
        }

        /// <summary>
        /// Used by both the create and the update failure paths. It shows the EResult name as text
        /// and disables the open button; isUploading stays set until the overlay is closed.
        /// </summary>
        private void ShowFailedResult(EResult m_eResult)
        {
            resultPanel.SetActive(true);
            okResult.SetActive(false);
            failResult.SetActive(true);
            openBtn.interactable = false;

            resultInfo.text = m_eResult.ToString();
        }

        private ERemoteStoragePublishedFileVisibility GetVisibility(string type)
        {
            // The match is case-sensitive, so "Public" or any other value logs a warning and falls
            // back to private.
            switch (type)
            {
                case "public":
                    return ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic;
                case "friends":
                    return ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityFriendsOnly;
                case "private":
                    return ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
            }

            Debug.LogWarning("no ERemoteStoragePublishedFileVisibility for type: " + type + ". Correct types are public, friends and private");
            return ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        }

        /// <summary>
        /// Bound to the close button in Awake; it is the only way shown to end the upload state
        /// after a finished update or a failed creation.
        /// </summary>
        private void CloseUploadingBg()
        {
            uploadBackground.SetActive(false);
            isUploading = false;
        }
    }
}
