/*
 * Fills one list row from a Skill: the name always, and unless the skill is name-only, a formatted
 * value and a bar fill. ChangeValueBarState switches between the two layouts by toggling the value
 * text and the bar container, and it copies position and size from one of two placeholder rect
 * transforms onto the name.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class SkillValueBar : ListElement<Skill>
    {
        [SerializeField] private TextMeshProUGUI name;

        [SerializeField] private TextMeshProUGUI value;

        [SerializeField] private UnityEngine.UI.Image barFill;

        [SerializeField] private RectTransform nameToCenter;

        [SerializeField] private RectTransform nameDefault;

        protected override void UpdateElementData(Skill element)
        {
            name.text = element.name;
            // Reset to left alignment on every update, because a reused row may still carry the
            // centred alignment from a name-only skill.
            name.alignment = TextAlignmentOptions.Left;

            if (element.displayOnlyName == false)
            {
                ChangeValueBarState(true);

                // element.format is a composite format string, with the value as argument 0.
                value.text = string.Format(element.format, element.value);
                // The bar shows value as a share of maxValue, e.g. 3 of 4 gives 0.75.
                barFill.fillAmount = element.value / element.maxValue;
            }
            else
            {
                name.alignment = TextAlignmentOptions.Center;
                ChangeValueBarState(false);
            }

            // Scale is forced back to 1 each time the row is filled.
            transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }

        void ChangeValueBarState(bool state)
        {
            value.gameObject.SetActive(state);
            // Toggles the bar fill's parent, so the whole bar, background included, appears or
            // disappears with it.
            barFill.transform.parent.gameObject.SetActive(state);

            if (state == false)
            {
                // Only position and size come from the placeholder; the name keeps its own anchors
                // and pivot.
                name.rectTransform.anchoredPosition = nameToCenter.anchoredPosition;
                name.rectTransform.sizeDelta = nameToCenter.sizeDelta;
            }
            else
            {
                name.rectTransform.anchoredPosition = nameDefault.anchoredPosition;
                name.rectTransform.sizeDelta = nameDefault.sizeDelta;
            }
        }
    }
}
