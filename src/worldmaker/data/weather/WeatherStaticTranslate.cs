/*
 * Swaps the metric unit labels in its TextMeshPro text for imperial ones when the player has
 * chosen imperial weather units. It runs once in Start, so text set later or a later option change
 * is not converted. Only the exact bracketed tokens are replaced.
 */
using TMPro;
using UnityEngine;
using com.drarezo.operator112.util;

namespace com.drarezo.worldmaker.data.weather
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class WeatherStaticTranslate : MonoBehaviour
    {
        private TextMeshProUGUI _textMeshProUgui;

        private void Awake()
        {
            // RequireComponent guarantees this component exists on the object.
            this._textMeshProUgui = this.GetComponent<TextMeshProUGUI>();
        }

        // Start is called before the first frame update
        private void Start()
        {
            if (Singleton<Config>.instance.playerConfig.options.gameplay.useImperialUnitsInWeather)
            {
                this._textMeshProUgui.text =
                    this._textMeshProUgui.text.Replace("[°C]", "[°F]");
                this._textMeshProUgui.text =
                    this._textMeshProUgui.text.Replace("[m/s]", "[mph]");
                this._textMeshProUgui.text =
                    this._textMeshProUgui.text.Replace("[mm/h]", "[in/h]");
            }
        }
    }
}
