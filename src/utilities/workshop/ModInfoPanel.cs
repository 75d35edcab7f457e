/*
 * Edits and uploads one workshop mod's configuration. Init shows the panel, keeps the given
 * ModConfig and copies its values into the inputs and the thumbnail preview. SaveMod writes the
 * inputs back and calls SaveConfig, and UploadMod saves first and then passes the same config to
 * the uploader. The buttons are wired in Awake but every handler works on the config stored by
 * Init, so Init has to run before any button is used.
 */
using System;
using System.IO;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.utils;

namespace com.drarezo.utilities.workshop
{
    public class ModInfoPanel : MonoBehaviour
    {
        public GameObject modInfo;

        public TextMeshProUGUI directoryName;
        public TMP_InputField titleInput;
        public TMP_InputField descInput;
        public TMP_InputField langInput;
        public TMP_InputField changelogInput;
        public TMP_Dropdown visibilityDropdown;

        public RawImage preview;
        public TextMeshProUGUI previewInfo;

        public TMP_Dropdown orderDropdown;
        public Button saveBtn;
        public Button uploadBtn;
        public Button agreementBtn;

        public ModUploader uploader;

        /// <summary>
        /// Set by Init and read or written by every handler, so it is null until Init runs.
        /// </summary>
        private ModConfig currentMod;

        private void Awake()
        {
            ButtonAssignment.Assign(saveBtn, SaveMod);
            ButtonAssignment.Assign(uploadBtn, UploadMod);
            ButtonAssignment.Assign(agreementBtn, ShowAgreement);
        }

        public void Init(ModConfig mod)
        {
            modInfo.SetActive(true);
            currentMod = mod;
            FillTextFields();
        }

        void FillTextFields()
        {
            directoryName.text = currentMod.meta.directory.Name;
            titleInput.text = currentMod.title;
            descInput.text = currentMod.desc;
            langInput.text = currentMod.language;

            // A negative result counts as no match, and the dropdown falls back to option 0.
            // Because the match ignores case, a stored "PUBLIC" selects an option shown as
            // "Public".
            int visibilityIndex = visibilityDropdown.options.AnyIndex(v => v.text.Equals(currentMod.visibility, StringComparison.InvariantCultureIgnoreCase));
            visibilityDropdown.value = visibilityIndex < 0 ? 0 : visibilityIndex;

            // The stored order is used as the dropdown index itself, and SaveMod writes that index
            // back.
            orderDropdown.value = currentMod.order;

            LoadThumbnail();
        }

        void SaveMod()
        {
            currentMod.title = titleInput.text;
            currentMod.desc = descInput.text;
            currentMod.language = langInput.text;
            currentMod.meta.changelog = changelogInput.text;
            // Visibility is stored as the selected option's text, which FillTextFields matches
            // back case-insensitively on the next Init.
            currentMod.visibility = visibilityDropdown.options[visibilityDropdown.value].text;
            currentMod.order = orderDropdown.value;
            currentMod.SaveConfig();
        }

        void LoadThumbnail()
        {
            // With no thumbnail path, the preview is hidden and previewInfo is shown in its place.
            if (string.IsNullOrEmpty(currentMod.meta.thumbnail) == false)
            {
                // The 2x2 size is only a start; a successful LoadImage resizes the texture to the
                // decoded image.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                if (tex.LoadImage(File.ReadAllBytes(currentMod.meta.thumbnail)))
                {
                    // Width over height. For example, a 1920x1080 image gives 1.778, and with a
                    // 400-wide preview rect the landscape branch yields 400x225.
                    float imageRatio = (float)tex.width / ((float)tex.height * 1.0f);

                    float scaleWidth = tex.width;
                    float scaleHeight = tex.height;

                    if (tex.width > tex.height)
                    {
                        if (tex.width > preview.rectTransform.rect.width)
                        {
                            scaleWidth = preview.rectTransform.rect.width;
                            scaleHeight = scaleWidth / imageRatio;
                        }
                    }
                    else
                    {
                        // Portrait and square images cap their height at the preview rect's width.
                        // For example, 600x900 (ratio 0.667) with a 400-wide rect becomes
                        // 266.7x400.
                        if (tex.height > preview.rectTransform.rect.width)
                        {
                            scaleHeight = preview.rectTransform.rect.width;
                            scaleWidth = scaleHeight * imageRatio;
                        }
                    }

                    preview.texture = tex;
                    // Images already within the cap keep their native pixel size.
                    preview.rectTransform.sizeDelta = new Vector2(scaleWidth, scaleHeight);
                    preview.enabled = true;
                    previewInfo.enabled = false;
                }
                else
                {
                    // A file that fails to decode leaves the panel in the same state as a mod
                    // without a thumbnail.
                    Debug.Log("failed to load mod thumbnail");
                    preview.enabled = false;
                    previewInfo.enabled = true;
                }
            }
            else
            {
                preview.enabled = false;
                previewInfo.enabled = true;
            }
        }

        void UploadMod()
        {
            // Saving first makes the uploader receive the edited values and keeps the config on
            // disk in step with what is uploaded.
            SaveMod();
            uploader.UploadMod(currentMod);
        }

        void ShowAgreement()
        {
            // Opens the workshop legal agreement page in the Steam overlay.
            SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement", EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
        }
    }
}
