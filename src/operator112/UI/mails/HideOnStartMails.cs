/*
 * Hides an image for its first frame by zeroing its alpha in Awake, then sets the alpha to 1 after
 * Start waits one frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.mails
{
    public class HideOnStartMails : MonoBehaviour
    {
        [SerializeField] private Image image;
        private Color color;

        private void Awake()
        {
            color = image.color;
            color.a = 0;
            image.color = color;
        }

        private IEnumerator Start()
        {
            yield return null;
            
            color.a = 1;
            image.color = color;
        }
    }
}
