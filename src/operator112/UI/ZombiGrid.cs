/*
 * A grid cell that can be marked and unmarked, starting or stopping its assigned particle system.
 * Each call is logged at error level. Both calls do nothing to particles when no system is
 * assigned.
 */
using com.drarezo.utilities.visual;
using UnityEngine;
namespace com.drarezo.operator112.UI
{
    public class ZombiGrid : GridCell
    {
        [SerializeField]
        private ParticleSystem particleSystemZombi;

        [SerializeField]
        private Sprite searchingSprite;

        [SerializeField]
        private Sprite defaultSprite;

        protected MaterialPropertyBlock mpb;

        /// <summary>
        /// Four nine-slot arrays are allocated for each instance. Nothing in this class fills or
        /// reads them.
        /// </summary>
        public ZombiGrid[] neghbersAndMe = new ZombiGrid[9];

        public float[] currentValues = new float[9];

        public float[] targetValues = new float[9];

        public bool[] change = new bool[9];

        public void MarkZombi()
        {
            UnityEngine.Debug.LogError("MarkZombi");
            if(particleSystemZombi != null)
            {
                particleSystemZombi.Play();
            }
        }

        public void UnMarkZombi()
        {
            UnityEngine.Debug.LogError("UnMarkZombi");
            if(particleSystemZombi != null)
            {
                particleSystemZombi.Stop();
            }
        }
    }
}
