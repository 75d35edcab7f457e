/*
 * Switches the active localization set to this component's key when its button is clicked. If the
 * switch throws, it logs a message instead of letting the exception escape.
 */
using System;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

public class LanguageButton : MonoBehaviour
{
    public string path;
    public string key;

    void Start()
    {
        ButtonAssignment.Assign(GetComponent<Button>(), ChooseLanguage);
    }

    void ChooseLanguage()
    {
        Debug.Log("CHANGING LANGUAGE TO " + key);
        try
        {
            LEManager.CurrentLocSet = key;
        } 
        catch (Exception) {
            Debug.Log ("Can't load language file");
        }
    }
}
