/*
 * Options panel that binds four volume sliders and an operator mute toggle to AudioMixer and the
 * player config. Moving a slider updates the mixer at once, so the change is heard live. Confirm
 * saves the values, and Discard reloads the saved ones, which undoes unconfirmed moves through the
 * mixer's change events.
 */
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.UI.menu.options
{
    public class AudioOptionsPanel : MonoBehaviour
    {
        [SerializeField] Slider mainSlider;
        [SerializeField] Slider backgroundSlider;
        [SerializeField] Slider ambientSlider;
        [SerializeField] Slider dialogsSlider;

        [SerializeField] Toggle muteOperator;

        public void Init()
        {
            // Each call adds listeners rather than replacing them.
            mainSlider.onValueChanged.AddListener(SetMain);
            backgroundSlider.onValueChanged.AddListener(SetBackground);
            ambientSlider.onValueChanged.AddListener(SetAmbient);
            dialogsSlider.onValueChanged.AddListener(SetDialogs);
        }

        public void Activate()
        {
            // Setting a slider's value can fire its listener, which writes the same value back.
            // The mixer setter ignores equal values, so no event follows.
            mainSlider.value = AudioMixer.Main;
            backgroundSlider.value = AudioMixer.Background;
            ambientSlider.value = AudioMixer.Ambient;
            dialogsSlider.value = AudioMixer.Dialogs;

            // The mute toggle is only read from and written to the config; it has no live effect
            // in this panel.
            muteOperator.isOn = Config.instance.playerConfig.options.audio.muteOperator;
        }

        public void Confirm()
        {
            Config.instance.playerConfig.options.audio.muteOperator = muteOperator.isOn;
            AudioMixer.SaveToConfig();
        }

        public void Discard()
        {
            AudioMixer.LoadFromConfig();
        }

        public void SetMain(float value)
        {
            AudioMixer.Main = value;
        }

        public void SetBackground(float value)
        {
            AudioMixer.Background = value;
        }

        public void SetAmbient(float value)
        {
            AudioMixer.Ambient = value;
        }

        public void SetDialogs(float value)
        {
            AudioMixer.Dialogs = value;
        }
    }
}
