/*
 * Serializable data for one radio message: an id, flags for how it is shown (tooltip, radio bar,
 * dispatcher radio) and up to two voice clip sets per speaker sex. Callers pick a set through
 * GetAudioMale or GetAudioFemale. An editor step records a translation index range with
 * SetTrueEditorTryFix, and the range is exposed through read-only properties.
 */
using System;
using com.drarezo.operator112.UI.common;
using LocalizationEditor;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    [Serializable]
    public class RadioMessage
    {
        [SerializeField] public bool toolTipStay;
        [SerializeField] public bool tellInRadioWhenDispatcher;

        /// <summary>
        /// Becomes true only through SetTrueEditorTryFix, together with the two index fields below.
        /// </summary>
        [SerializeField, ReadOnly]
        private bool editorTryFix;
        public bool EditorTryFix => this.editorTryFix;

        public string id;
        public bool useVoice;
        
        [SerializeField]
        public AudioClip [] audioMale;
        [SerializeField]
        public AudioClip [] secondAudioMale;
        [SerializeField]
        public AudioClip [] audioFemale;
        [SerializeField]
        public AudioClip [] secondAudioFemale;
        
        /// <summary>
        /// Stays -1 until SetTrueEditorTryFix stores a range, as does the end index below.
        /// </summary>
        [SerializeField, ReadOnly]
        private int translateStartIndexx = -1;
        public int TranslateStartIndex => this.translateStartIndexx;
        
        [SerializeField, ReadOnly]
        private int translateEndIndexx = -1;
        public int TranslateEndIndex => this.translateEndIndexx;

        public bool useTooltip;
        public bool useRadioBar;
        
        /// <summary>
        /// Copies only id; every other field, including the audio arrays and flags, keeps its
        /// default value.
        /// </summary>
        public RadioMessage(RadioMessage message)
        {
            id = message.id;
        }

        public RadioMessage()
        {
        }

        public void SetTrueEditorTryFix(int _translateStartIndex, int _translateEndIndex)
        {
            this.translateStartIndexx = _translateStartIndex;
            this.translateEndIndexx = _translateEndIndex;
            this.editorTryFix = true;
        }

        /// <summary>
        /// -1 and 0 select the first set, 1 selects the second, and any other value falls back to
        /// the first; for example GetAudioMale(2) returns audioMale.
        /// </summary>
        public AudioClip [] GetAudioMale(int index = -1)
        {
            if (index == -1)
            {
                index = 0;
            }

            switch (index)
            {
                case 0:
                    return this.audioMale;
                case 1:
                    return this.secondAudioMale;
                default:
                    return this.audioMale;
            }
        }

        /// <summary>
        /// Uses the same index mapping as GetAudioMale, applied to the female clip sets.
        /// </summary>
        public AudioClip [] GetAudioFemale(int index = -1)
        {
            if (index == -1)
            {
                index = 0;
            }

            switch (index)
            {
                case 0:
                    return this.audioFemale;
                case 1:
                    return this.secondAudioFemale;
                default:
                    return this.audioFemale;
            }
        }
    }
}
