/*
 * A popup with a text and two buttons whose handlers are wired on Start, so they take effect only
 * after the object has started. Cancelling hides the popup by deactivating its game object.
 */
using com.drarezo.operator112.webservices;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.UI.menu;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu
{
    public class ReceivedCityPopUp : MonoBehaviour
    {
        [SerializeField] private Text text;

        [SerializeField] private Button cancelBtn;
        [SerializeField] private Button playBtn;

        private CitySuggestion citySuggestion;

        private void Awake()
        {
        }

        private void Start()
        {
            ButtonAssignment.Assign(cancelBtn, Cancel);
            ButtonAssignment.Assign(playBtn, ChooseCity);
        }

        public void ChooseCity()
        {
            
        }

        public void Cancel()
        {
            gameObject.SetActive(false);
        }
    }
}
