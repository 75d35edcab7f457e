using com.drarezo.operator112.util;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.dutySummary
{
    /// <summary>
    /// Sets line spacing by the preferred language each time the component is enabled.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    internal class LineOffset : MonoBehaviour
    {
        private TextMeshProUGUI _textMeshPro;

        private void Start()
        {
            _textMeshPro = GetComponent<TextMeshProUGUI>();
        }

        private void OnEnable()
        {
            // On the first enable Start has not run yet, so _textMeshPro is fetched here
            // when it is still null.
            if(_textMeshPro==null) _textMeshPro = GetComponent<TextMeshProUGUI>();
            if(_textMeshPro==null ||Config.instance==null) return;
            // Only zh-CN and ko-KO get a line spacing of 6; every other language uses 0.
            _textMeshPro.lineSpacing = !Config.instance.playerConfig.preferredLanguage.Equals("zh-CN") && !Config.instance.playerConfig.preferredLanguage.Equals("ko-KO") ? 0 : 6;
        }
    }
}
