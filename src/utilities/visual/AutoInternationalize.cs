/*
 * Localizes the text on its own object when that object wakes up. The lookup key is built from the
 * object's path in the scene hierarchy, and a legacy UI Text and a TextMeshPro text are each
 * filled if present.
 */
using System;

using System.Text;
using UnityEngine;
using LocalizationEditor;

using UnityEngine.UI;
using TMPro;

namespace com.drarezo.utilities.visual
{
    public class AutoInternationalize : MonoBehaviour
    {
        void Awake() {
            Text legacyText = GetComponent<Text>();
            if(legacyText != null){
                // Both components are checked independently, so an object carrying both gets the
                // same string twice.
                legacyText.text = LEManager.Get(GetKey(gameObject));
            }
            
            TextMeshProUGUI tmProText = GetComponent<TextMeshProUGUI>();
            if(tmProText != null){ 
                tmProText.text = LEManager.Get(GetKey(gameObject));
            }
        }

        public static string GetKey(GameObject obj) {
			StringBuilder sb = new StringBuilder();
			MakeKey(obj, sb);
			return sb.ToString();
		}

		/// <summary>
		/// Recursing before appending puts ancestors first: a root "Main Menu" holding "Button (1)"
		/// yields "MainMenu.Button1".
		/// </summary>
		public static void MakeKey(GameObject obj, StringBuilder sb) {
			if (obj.transform.parent != null) {
				MakeKey(obj.transform.parent.gameObject, sb);
				sb.Append(".");
			}
			sb.Append(NameForKey(obj.name));
		}

		static string NameForKey(string name) {
			// An unnamed object contributes an empty segment, which can produce adjacent dots in
			// the key.
			if(string.IsNullOrEmpty(name))
                return String.Empty;
            return name.Replace(" ", String.Empty).Replace("(", String.Empty).Replace(")", String.Empty);
		}
    }
}
