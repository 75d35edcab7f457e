/*
 * Keeps two objects in opposite states that follow a Toggle on the same object. On shows
 * activeWhenOn and hides activeWhenOff, and off does the reverse. Only value changes after Awake
 * update them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI
{
    [RequireComponent(typeof(Toggle))]
    public class ExclusiveToggle : MonoBehaviour
    {
        private Toggle toggle;

        [SerializeField]
        private GameObject activeWhenOn;
        [SerializeField]
        private GameObject activeWhenOff;

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(Toggled);
        }

        private void Toggled(bool isActive)
        {
            if (isActive)
            {
                activeWhenOn.SetActive(true);
                activeWhenOff.SetActive(false);
            }
            else
            {
                activeWhenOn.SetActive(false);
                activeWhenOff.SetActive(true);
            }
        }
    }
}
