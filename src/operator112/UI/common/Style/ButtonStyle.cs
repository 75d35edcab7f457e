/*
 * Applies one ColorBlock and one Navigation to whichever of a Button and a Toggle are assigned,
 * setting both when both exist. When colors are read, the Button is preferred over the Toggle.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common.Style
{
    public class ButtonStyle : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private Toggle toggle;

        [SerializeField]
        public string id = "default";

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. It picks up the
        /// sibling Button and Toggle, either of which may be null, and turns off navigation for
        /// them.
        /// </summary>
        private void Reset()
        {
            button = gameObject.GetComponent<Button>();
            toggle = gameObject.GetComponent<Toggle>();
            Navigation navigation = new Navigation();
            navigation.mode = Navigation.Mode.None;
            SetNagivation(navigation);
        }

        public void SetColor(ColorBlock _colors)
        {
            if (button != null)
            {
                button.colors = _colors;
            }

            if (toggle != null)
            {
                toggle.colors = _colors;
            }
        }

        public ColorBlock GetColor()
        {
            if (button != null)
            {
                return button.colors;
            }

            if (toggle != null)
            {
                return toggle.colors;
            }

            // When neither control is assigned, the error is logged and a default-initialised
            // ColorBlock is returned instead of throwing.
            Debug.LogError("not button not toglle");
            return new ColorBlock();
        }

        public void SetNagivation(Navigation _navigation)
        {
            if (button != null)
            {
                button.navigation = _navigation;
            }

            if (toggle != null)
            {
                toggle.navigation = _navigation;
            }
        }
    }
}
