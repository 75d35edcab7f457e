/*
 * Asset that stores radio message definitions and plays them. GetMessage looks up a plain
 * RadioMessage by id. TellInRadioMessageDispatcher picks a dispatcher-specific variant and plays
 * one random clip for the dispatcher's sex. It then optionally shows a bubble on the given
 * district and posts a report to the radio bar. Both displays use the text key "rvoice_" plus the
 * message id, which RadioTooltip then expands into a localization key.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.worldmaker.data;
using JetBrains.Annotations;
using LocalizationEditor;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    [CreateAssetMenu(fileName = "RadioMessageLibrary", menuName = "ScriptableObjects/RadioMessageLibrary")]
    public class RadioMessageLibrary : ScriptableObject
    {
        public static readonly int VoiceSetAmount = 2;

        public List<RadioMessage> radioMessages;

        [SerializeField]
        public int[] messageDispatcherIDMale;

        [SerializeField]
        public int[] messageDispatcherIDFemale;

        public List<RadioMessageDispatcher> dispatcherRadioMessages;

        /// <summary>
        /// Linear search that returns the first entry with this id; when none matches, it logs and
        /// returns null, so callers must handle null.
        /// </summary>
        public RadioMessage GetMessage(string id)
        {
            RadioMessage rm = this.radioMessages.Find((m) => m.id == id);
            if (rm == null)
            {
                Debug.LogError("rm==null RadioMessage GetMessage id=" + id);
            }

            return rm;
        }

        public void TellInRadioMessageDispatcher(string id, Dispatcher dispatcher, District districtToolTip = null)
        {
            Debug.Log("id=" + id + "dispatcher.IdVoice=" + dispatcher.IdVoice);
            // First tries the recording made for this dispatcher's voice, then any variant with
            // the same id; if neither exists, nothing is played or shown.
            RadioMessageDispatcher rm =
                this.dispatcherRadioMessages.Find((m) => m.id == id && m.idDispatcher == dispatcher.IdVoice);
            if (rm == null)
            {
                Debug.LogError("rm==null RadioMessage GetMessage id=" + id + "dispatcher.IdVoice =" + dispatcher.IdVoice);
                rm = this.dispatcherRadioMessages.Find((m) => m.id == id);
                if (rm == null)
                {
                    Debug.LogError("rm==null RadioMessage GetMessage id=" + id);
                    return;
                }
            }

            AudioClip[] clipVariants = null;

            // Uses the primary clip set for the dispatcher's sex, and falls back to the other
            // sex's primary set when that array is empty.
            if (dispatcher.appearance.appearance.GetSex() == PeopleEnums.Sex.MALE)
            {
                if (rm.GetAudioMale().Length != 0)
                {
                    clipVariants = rm.GetAudioMale();
                }
                else
                {
                    Debug.LogError("shoud not hapen eventualy from cheat addDispatcher");
                    clipVariants = rm.GetAudioFemale();
                }
            }
            else
            {
                if (rm.GetAudioFemale().Length != 0)
                {
                    clipVariants = rm.GetAudioFemale();
                }
                else
                {
                    Debug.LogError("shoud not hapen eventualy from cheat addDispatcher");
                    clipVariants = rm.GetAudioMale();
                }
            }

            // The int overload excludes the upper bound, so with 3 clips finalId is 0, 1 or 2;
            // with no clips it returns 0, and the check below logs instead of indexing.
            int finalId = UnityEngine.Random.Range(0, clipVariants.Length);

            if (finalId < clipVariants.Length)
            {
                AudioManager.instance.PlayAudio(clipVariants[finalId], AudioManager.MuteReason.UNIT, false, true, rm);
            }
            else
            {
                Debug.LogError("finalId >= clipVariants.Length finalId=" + finalId);
            }

            string message = "rvoice_" + rm.id;
            // Stays null unless the tooltip branch finds a district scene transform, and is then
            // handed to the radio bar report.
            Transform localPlayTransform = null;

            if (rm.useTooltip)
            {
                if (districtToolTip != null && districtToolTip.MergeSceneTransfrom() != null)
                {
                    localPlayTransform = districtToolTip.MergeSceneTransfrom();
                }

                if (districtToolTip != null && districtToolTip.RadioTooltip != null)
                {
                    // The district decides whether the message goes into its RadioTooltip bubble
                    // or through its own ShowMessage.
                    if (districtToolTip.ShowRadioToolTip())
                    {
                        districtToolTip.RadioTooltip.ShowRadioTooltip(message, null, null, false);
                    }
                    else
                    {
                        districtToolTip.ShowMessage(message);
                    }
                }
                else
                {
                    Debug.LogError("Shoud not hapend districtToolTip != null && districtToolTip.RadioTolTip != null");
                }
            }

            if (rm.useRadioBar)
            {
                // Checked independently of useTooltip, so a message can go to the bar, the bubble,
                // both or neither.
                GameManager.instance.radioBar.NewReport(rm, message, localPlayTransform);
            }
        }
    }

    /// <summary>
    /// Dispatcher-specific variant; idDispatcher is matched against Dispatcher.IdVoice when
    /// choosing which recording to play.
    /// </summary>
    [Serializable]
    public class RadioMessageDispatcher : RadioMessage
    {
        [SerializeField] public int idDispatcher;
    }
}
