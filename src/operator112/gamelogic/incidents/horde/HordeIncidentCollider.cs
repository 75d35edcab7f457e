/*
 * Lets a horde dot react to incident scenes: trigger contacts with colliders tagged "IncidentDot"
 * are traced to their parent Scene and passed to the SceneHorde, ManageScene on enter and
 * RemoveScene on exit. Init has to set the horde before any contact happens.
 */
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents.horde
{
    public class HordeIncidentCollider : MonoBehaviour
    {
        /// <summary>
        /// Tag shared with HordeTargetSeeker for the colliders of incident scenes.
        /// </summary>
        public const string SCENE_COLLIDER = "IncidentDot";

        private SceneHorde sceneHorde;

        public void Init(SceneHorde sceneHorde)
        {
            this.sceneHorde = sceneHorde;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag(SCENE_COLLIDER))
            {
                Scene scene = other.GetComponentInParent<Scene>();
                if (scene != null)
                {
                    this.sceneHorde.ManageScene(scene);
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.CompareTag(SCENE_COLLIDER))
            {
                Scene scene = other.GetComponentInParent<Scene>();
                if (scene != null)
                {
                    this.sceneHorde.RemoveScene(scene);
                }
            }
        }
    }
}
