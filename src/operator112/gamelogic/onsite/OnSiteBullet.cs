/*
 * Holds inspector references to a bullet's trail and sprite renderers.
 */
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class OnSiteBullet : MonoBehaviour
    {
        public TrailRenderer trailRenderer;
        public SpriteRenderer sprite;
    }
}
