/*
 * Holds serialized lists set in the inspector: prefabs, ButtonStyle components, and ColorBlocks
 * each keyed by an id string. No logic runs here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common.Style
{
    public class StyleManager : MonoBehaviour
    {
        [SerializeField]
        public List<GameObject> listPrefabsWitchButtons;

        [SerializeField]
        public List<ButtonStyle> listButtonStyle;

        [SerializeField]
        public List<StyleColorBlock> styles;

        /// <summary>
        /// Pairs an id string with a ColorBlock, the same kinds of value that ButtonStyle exposes
        /// through its id field and SetColor.
        /// </summary>
        [System.Serializable]
        public class StyleColorBlock
        {
            public string id;

            public ColorBlock colors;
        }
    }
}
