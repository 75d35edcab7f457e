/*
 * Loads clip sets for light, medium and strong wind and rain and for storms, each from .ogg files
 * found in a StreamingAssets folder plus one fixed Resources path. AudioManager subscribes
 * UpdateSounds to weather time changes. Each call reads the level's wind speed and precipitation
 * at that time index, picks a set, and asks AudioManager to crossfade the background source to a
 * random clip from it. A set that is already current is not restarted, and calm, dry weather
 * clears the selection.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.utilities;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using com.drarezo.worldmaker.data.weather;

namespace com.drarezo.operator112.gamelogic.audio
{
    public class WeatherSound
    {
        private string audioPath = "Sounds/WeatherSounds";

        private string[] windLight = { "Sounds\\WeatherSounds\\Wind\\Light\\light_wind_loop_interior" };
        private string[] rainLight = { "Sounds\\WeatherSounds\\Rain\\Light\\light_rain_interior_loop" };
        private string[] windMedium = { "Sounds\\WeatherSounds\\Wind\\Medium\\medium_wind_interior_loop" };
        private string[] rainMedium = { "Sounds\\WeatherSounds\\Rain\\Medium\\medium_rain_loop_interior" };
        private string[] windStrong = { "Sounds\\WeatherSounds\\Wind\\Strong\\strong_wind_interior_loop" };
        private string[] rainStrong = { "Sounds\\WeatherSounds\\Rain\\Strong\\strong_rain_interior_loop" };

        private string[] stormClip = { "Sounds\\WeatherSounds\\Storm\\storm_interior_loop" };

        private AudioClip[] currentWeatherClips;

        private AudioClip[] lightWindClips;
        private AudioClip[] mediumWindClips;
        private AudioClip[] strongWindClips;

        private AudioClip[] lightRainClips;
        private AudioClip[] mediumRainClips;
        private AudioClip[] strongRainClips;

        private AudioClip[] stormClips;

        private AudioSource audioSource;

        public WeatherSound(AudioSource audioSource)
        {
            this.audioSource = audioSource;

            LoadClipsFromStreamingAssets(ref lightWindClips, "Wind/Light", windLight);
            LoadClipsFromStreamingAssets(ref lightRainClips, "Rain/Light", rainLight);

            LoadClipsFromStreamingAssets(ref mediumWindClips, "Wind/Medium", windMedium);
            LoadClipsFromStreamingAssets(ref mediumRainClips, "Rain/Medium", rainMedium);

            LoadClipsFromStreamingAssets(ref strongWindClips, "Wind/Strong", windStrong);
            LoadClipsFromStreamingAssets(ref strongRainClips, "Rain/Strong", rainStrong);

            LoadClipsFromStreamingAssets(ref stormClips, "Storm", stormClip);
        }

        /// <summary>
        /// Disk files come first in the array, then the fixed Resources entries. Example: two .ogg
        /// files and one fixed name give three clips, indices 0 and 1 from disk and 2 from
        /// Resources. A missing or unreadable folder only logs a warning and leaves the fixed
        /// entries.
        /// </summary>
        private void LoadClipsFromStreamingAssets(ref AudioClip[] audioClips, string pathInFolder, string[] allFilesInFolderFake)
        {
            var fullPath = string.Format("{0}//{1}",
                Application.streamingAssetsPath,
                string.Format("{0}/{1}", audioPath, pathInFolder));

            string[] files = new string[0];

            try
            {
                files = Directory.GetFiles(fullPath, "*.ogg");
            }
            catch (System.Exception)
            {
                Debug.LogWarning("LoadClipsFromStreamingAssets catch");
                files = new string[0];
            }

            audioClips = new AudioClip[files.Length + allFilesInFolderFake.Length];

            for (int i = 0; i < files.Length; i++)
            {
                var ending = ".ogg";

                // Drops the four-character ".ogg" suffix from the full file path before passing it
                // to ResourcesLoader.GetAudioClip.
                var nameWithoutEnding = files[i].Remove(files[i].Length - ending.Length);

                audioClips[i] = ResourcesLoader.GetAudioClip(nameWithoutEnding);
            }

            for (int i = files.Length; i < files.Length + allFilesInFolderFake.Length; i++)
            {
                audioClips[i] = Resources.Load<AudioClip>(allFilesInFolderFake[i - files.Length]);

                if (audioClips[i] == null)
                {
                    Debug.LogError("this shoud not be null");
                }
            }
        }

        public void UpdateSounds(int time)
        {
            Debug.Log("UpdateSound");

            PlaySound(time);
        }

        private void PlaySound(int time)
        {
            SelectSoundToPlay(time);
        }

        /// <summary>
        /// Thresholds are checked from weakest to strongest and each match overwrites the last, so
        /// the final true check wins. Example: wind 12 and precipitation 3 pass the light wind,
        /// light rain and medium wind checks and end on medium wind; wind 8 and precipitation 7 end
        /// on medium rain. time must be a valid index into both windSpeed and precipitation.
        /// </summary>
        private void SelectSoundToPlay(int time)
        {
            WeatherForecast weatherData = LevelDataHelper.GetLevelData().weatherData;

            AudioClip[] audioClipsToPlay = null;

            if (weatherData.windSpeed[time] > 5)
            {
                audioClipsToPlay = lightWindClips;
            }

            if (weatherData.precipitation[time] > 0)
            {
                audioClipsToPlay = lightRainClips;
            }

            if (weatherData.windSpeed[time] > 10)
            {
                audioClipsToPlay = mediumWindClips;
            }

            if (weatherData.precipitation[time] > 5)
            {
                audioClipsToPlay = mediumRainClips;
            }

            if (weatherData.windSpeed[time] > 15)
            {
                audioClipsToPlay = strongWindClips;
            }

            if (weatherData.precipitation[time] > 10)
            {
                audioClipsToPlay = strongRainClips;
            }

            // changeRainToSnow does not depend on time and replaces every earlier choice with
            // medium wind; only a storm can override it.
            if (weatherData.changeRainToSnow)
            {
                audioClipsToPlay = mediumWindClips;
            }

            // A storm at this time counts only when there is some wind and some precipitation.
            if (weatherData.storm[time])
            {
                if (weatherData.windSpeed[time] > 0 && weatherData.precipitation[time] > 0)
                {
                    audioClipsToPlay = stormClips;
                }
            }

            // With no wind and no rain, only the clip and the current selection are cleared. A clip
            // that is already playing is not stopped here.
            if (weatherData.windSpeed[time] <= 0 && weatherData.precipitation[time] <= 0)
            {
                audioSource.clip = null;
                currentWeatherClips = null;
            }
            else if (audioClipsToPlay != null)
            {
                TryToPlayWeatherSound(audioClipsToPlay);
            }
            else
            {
                // Reached, for example, with wind above 0 but at most 5 and no precipitation:
                // nothing matched, so the current sound is left as it is.
                Debug.Log("no sounds for weather");
            }
        }

        /// <summary>
        /// Compares array references, so repeated calls with the same set keep the current clip;
        /// clearing currentWeatherClips in the calm case lets the next non-calm call start a fade
        /// again.
        /// </summary>
        private void TryToPlayWeatherSound(AudioClip[] audioClipsToPlay)
        {
            if (currentWeatherClips != audioClipsToPlay)
            {
                currentWeatherClips = audioClipsToPlay;
                MonoBehaviourSingleton<AudioManager>.instance.CrossFadeBetweenClips(audioSource, audioClipsToPlay[UnityEngine.Random.Range(0, audioClipsToPlay.Length)]);
            }
        }

        /// <summary>
        /// Flips mute directly, outside AudioManager's mute reasons, so a later AudioManager Mute
        /// or UnMute that sets the background source overrides it.
        /// </summary>
        public void ToggleMute()
        {
            audioSource.mute = !audioSource.mute;
        }
    }
}
