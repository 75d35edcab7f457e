/*
 * Plays random radio chatter on one source: the constructor loads every clip under
 * "Audio/Radio/chatter" from the audio library, and the endless loop started by AudioManager plays
 * a new clip whenever the source is unmuted and idle.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.audio
{
	public class RadioChatter{

        private string audioPath = "Audio/Radio/chatter";

		private AudioSource chatterAudioSource;
        private AudioClip[] chatter;
        private int chat1;
        private int chat2;

        public RadioChatter(AudioSource chatterAudioSource)
        {
            this.chatterAudioSource = chatterAudioSource;
            chatter = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.audioLibrary.GetAll(audioPath); 
        }
        
        public IEnumerator UpdateRadioChatter()
        {
            if (!Config.instance.devConfig.game.radioChatter)
            {
                yield return(null);
            }

            while (true)
            {
                if (!chatterAudioSource.mute && !chatterAudioSource.isPlaying)
                {
                    PlayRandomChatter();
					// Waiting twice the clip's length leaves a gap of silence roughly as long as
					// the clip before the next one.
					yield return new WaitForSeconds(chatterAudioSource.clip.length * 2);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Rerolls once if the pick equals the previous index, so an immediate repeat is less
        /// likely but still possible; chat2 keeps the last index and starts at 0.
        /// </summary>
        public void PlayRandomChatter()
        {
            chat1 = Random.Range(0, chatter.Length);

            if (chat1 == chat2)
            {
                chat1 = Random.Range(0, chatter.Length);
            }

			chat2 = chat1;
            chatterAudioSource.clip = chatter[chat1];
            chatterAudioSource.Play();
        }

        public void ToggleMute()
        {
            chatterAudioSource.mute = !chatterAudioSource.mute;
        }
	}
}
