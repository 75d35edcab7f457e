/*
 * Opens the configured link on click. The optional callback runs first, then the page opens in the
 * Steam overlay when Steam is initialized and the overlay is enabled, and through
 * Application.OpenURL otherwise. A null or empty link does nothing, not even the callback.
 */
using System;
using Steamworks;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class UrlButton : MonoBehaviour
    {
        [SerializeField] private Button btn;

        /// <summary>
        /// A serialized default that Set can replace at runtime.
        /// </summary>
        [SerializeField] private string url;

        Action onClick;
        
        private void Start()
        {
            ButtonAssignment.Assign(btn, OpenUrl);
        }

        public void Set(string url)
        {
            this.url = url;
        }

        public void SetAction(Action onClick)
        {
            this.onClick = onClick;
        }

        public void OpenUrl()
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (onClick != null)
                {
                    onClick.Invoke();
                }
                
                if (SteamManager.Initialized && SteamUtils.IsOverlayEnabled())
                {
                    SteamFriends.ActivateGameOverlayToWebPage(url);
                }
                else
                {
                    Application.OpenURL(url);
                }
            }
        }
    }
}
