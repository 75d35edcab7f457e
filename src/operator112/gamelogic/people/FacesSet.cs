/*
 * Editor asset pairing a face atlas with the AppearanceType its faces belong to; FacesDatabase
 * indexes atlases by that appearance.
 */
namespace com.drarezo.operator112.gamelogic.people
{
    using UnityEngine;
    using UnityEngine.U2D;

    [CreateAssetMenu(fileName = "FacesSet", menuName = "ScriptableObjects/Faces Set")]
    public class FacesSet : ScriptableObject
    {
        public AppearanceType appearance;
        public SpriteAtlas atlas;
    }
}
