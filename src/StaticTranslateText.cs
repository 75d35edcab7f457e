/*
 * Fills a TextMeshPro label from the localization entry "text.descriptions." plus key on Awake and
 * on every language change. The handler is removed on destroy so the static event stops calling
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LocalizationEditor;

public class StaticTranslateText : MonoBehaviour
{
    [SerializeField]
    public TextMeshProUGUI translateText;
    [SerializeField]
    public string key;
    [SerializeField]
    public bool keyFromOthers;

    private void Awake()
    {
        translateText.text = LEManager.Get("text.descriptions." + key);
        LEManager.OnLanguageChanged += LEManager_OnLanguageChanged;
    }

    private void LEManager_OnLanguageChanged()
    {
        translateText.text = LEManager.Get("text.descriptions." + key);
    }

    private void OnDestroy()
    {
        LEManager.OnLanguageChanged -= LEManager_OnLanguageChanged;
    }
}
