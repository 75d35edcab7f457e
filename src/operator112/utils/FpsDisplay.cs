/*
 * Measures frame rate in two ways. A coroutine counts frames over each real-time interval and
 * writes the rounded rate to the attached Text. Update folds each frame's instant rate into static
 * minimum and average figures.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic;

namespace com.drarezo.operator112.utils
{
[RequireComponent(typeof(Text))]
public class FpsDisplay : MonoBehaviour
{
    /// <summary>
    /// Starts at int.MaxValue so that the first frame's rate always replaces it.
    /// </summary>
    public static float frameCountMin = int.MaxValue;
    public float frequency = 0.5F;
    public int FramesPerSec { get; protected set; }

    private Text guiTextFps;
    public static float frameAvarage;
    private int count = 0;
    private float help = 0;
    private int count2 = 0;
    public static float frameAvarageInMidDuty;
    private float help2 = 0;
		
    void Start()
    {
        StartCoroutine(FPS());
        gameObject.SetActive(true);
        guiTextFps = GetComponent<Text>();
        if (Config.instance.devConfig.fpsCounter)
        {
				
        }
        else
        {
            // Hiding the text does not stop the coroutine, so FramesPerSec keeps updating.
            this.guiTextFps.enabled = false;
        }
    }
		
    private IEnumerator FPS()
    {
        for (;;)
        {
            // Capture frame-per-second
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            // Time is measured with realtimeSinceStartup, e.g. 30 frames over 0.5 s gives 60.
            yield return new WaitForSeconds(frequency);
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;
				
            // Display it
            FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);
            guiTextFps.text = FramesPerSec.ToString() + " fps";
        }
    }

    void Update()
    {
        float currentFps = 1.0f / Time.deltaTime;
        if(currentFps < FpsDisplay.frameCountMin){
            FpsDisplay.frameCountMin = currentFps;
        }
        help += currentFps;
        count++;
        frameAvarage = help / count;
        // Counts frames only between 25% and 75% of duty time, both ends excluded, e.g. from 150 s
        // to 450 s when DutyTime is 600.
        if (TimeController.TimeSinceDutyStart / TimeController.DutyTime < 0.75f && TimeController.TimeSinceDutyStart / TimeController.DutyTime > 0.25f)
        {         
            help2 += currentFps;
            count2++;
            frameAvarageInMidDuty = help2 / count2;
        }
    }
		
}
}
