/*
 * Runs an unattended loop that loads random districts and records each one. Generate switches the
 * game to LoadRandomDistrictState; Save screenshots the current district, appends a CSV row and
 * then calls Generate again. Results go to a GenerationTest folder under streaming assets.
 * Numbering continues after the PNGs already there, and the loop stops once the number passes 200.
 */
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI;
using com.drarezo.utilities;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace com.drarezo.worldmaker
{
    public static class GenerateCitiesTest
    {
        static string filePath;
        static int num;

        public static float startTime;
        public static float endTime;
        public static int retryCounter;

        private static string directory;

        /// <summary>
        /// Runs once, before first use. It creates the folder if needed, writes the
        /// semicolon-separated header only when the CSV is new, and counts existing PNGs to seed
        /// num.
        /// </summary>
        static GenerateCitiesTest()
        {
            directory = Application.streamingAssetsPath + "/GenerationTest";
            
            Directory.CreateDirectory(directory);

            filePath = directory + "/generatedCities.csv";

            if (!File.Exists(filePath))
            {
                File.WriteAllText(filePath, "Nr; ID; District name; Country; Time [s]; Retry count; Total tiles; Lat; Lon; Area [km^2]");
            }

            var files = Directory.GetFiles(directory, "*.png");

            num = files.Length;

        }

        public static void Generate()
        {
            retryCounter = 0;
            MonoBehaviourSingleton<GameStateManager>.instance.SetState(new operator112.gameStates.LoadRandomDistrictState());
        }

        public static void Save(long id, string name, string country, int tiles, float lat, float lon, float area)
        {
            MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(ScreenShotAndRestart(id, name, country, tiles, lat, lon, area));
        }

        static void SaveToCSV(long id, string name, string country, int tiles, float lat, float lon, float area)
        {
            // The time column is endTime minus startTime, taken from the public fields as they
            // stand when the row is written.
            float totaltime = endTime - startTime;

            File.AppendAllText(filePath, Environment.NewLine + $"{num}" + "; " + id + "; " + name + "; " + country + "; " + totaltime.ToString("0.00") + "; " + retryCounter + "; " + tiles + "; " + lat.ToString("0.00") + "; " + lon.ToString("0.00") + "; " + area.ToString("0.00"));
        }

        public static IEnumerator ScreenShotAndRestart(long id, string name, string country, int tiles, float lat, float lon, float area)
        {
            // num is raised before the check, so with 200 screenshots already present the next
            // call ends the loop without a capture.
            num++;

            if(num > 200)
            {
                yield break;
            }

            yield return new WaitForSeconds(5);

            ScreenCapture.CaptureScreenshot(directory + $"/{num}.png");

            yield return new WaitForSeconds(5);

            SaveToCSV(id, name, country, tiles, lat, lon, area);

            GC.Collect();

            Generate();
        }
    }
}
