/*
 * A MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace com.drarezo.utilities.visual
{
    public class TextSecUv:MonoBehaviour
    {

        void Start()
        {

        }

        void Update()
        {
            
        }
    }
}
