/*
 * Animates a row of voice bars under a menu unit label. Every frame, each bar shrinks at falloff
 * per second, down to a minimum height of 1. Now and then a random centre bar gets a sine-shaped
 * bump spread over up to eleven neighbouring bars. How often bumps happen depends on prob, which
 * is rerolled at times set by the object's name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace com.drarezo.operator112.units
{
    public class MenuUnitLabel : MonoBehaviour
    {
        public Image UnitIcon;

        public GameObject VoiceBarsContainer;

        private RectTransform[] VoiceBars;

        public float falloff = 0.1f;

        public float prob;

        public int hash;

        public void Start()
        {
            // GetComponentsInChildren also returns the container's own RectTransform, so the
            // container is sized and animated like a bar.
            VoiceBars = VoiceBarsContainer.GetComponentsInChildren<RectTransform>();
            RectTransform[] array = VoiceBars;
            foreach(RectTransform rectTransform in array)
            {
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1f);
            }
            // Taking % 100 before Math.Abs keeps the value in 0 to 99 and avoids Math.Abs
            // overflowing on int.MinValue.
            hash = Math.Abs(base.gameObject.name.GetHashCode() % 100);
        }

        private void Update()
        {
            // The current time in milliseconds, mod 100, is compared with hash. A reroll happens
            // only on frames that land on that exact value, so rerolls come at irregular
            // intervals.
            int num = (int)(Time.time * 1000f) % 100;
            if(num == hash)
            {
                // Squaring a uniform value biases prob towards 0 within the range 0 to 0.3. For
                // example, 0.5 gives 0.25 times 0.3, which is 0.075 per frame.
                prob = Mathf.Pow(UnityEngine.Random.value, 2f) * 0.3f;
            }
            if(UnityEngine.Random.value < prob)
            {
                Seed((int)(UnityEngine.Random.value * (float)VoiceBars.Length));
            }
            RectTransform[] voiceBars = VoiceBars;
            foreach(RectTransform rectTransform in voiceBars)
            {
                float height = rectTransform.rect.height;
                float height2 = Mathf.Max(height - falloff * Time.deltaTime, 1f);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height2);
            }
        }

        private void Seed(int v)
        {
            // The eleven offsets get weights of sin((i+5)/10 times pi) times 15. That is 0 at i =
            // -5, 15 at the centre (i = 0), and about 0 at i = 5. Indices below 0 are skipped, the
            // loop stops past the last bar, and each height is capped at 20.
            for(int i = -5; i <= 5; i++)
            {
                int num = v + i;
                if(num >= 0)
                {
                    if(num >= VoiceBars.Length)
                    {
                        break;
                    }
                    float height = VoiceBars[num].rect.height;
                    float num2 = Mathf.Sin((float)(i + 5) / 10f * (float)Math.PI) * 15f;
                    float height2 = Mathf.Min(20f, height + num2);
                    VoiceBars[num].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height2);
                }
            }
        }
    }
}
