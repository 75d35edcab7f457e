/*
 * Handles interaction with event-zone scenes. Both dispatcher entry points refuse by returning
 * false, and GetSceneToInteract returns the scene unchanged. Squad interaction is passed to
 * Scene.DEFAULT_INTERACTION, but for one incident type it is redirected to a scene listed in
 * eventZone2 instead of the clicked one.
 */
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.updates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class EventZoneInteraction : ISceneInteraction
    {
        public Scene GetSceneToInteract(Scene scene)
        {
            return scene;
        }

        public bool InteractAsDispatcher(Scene scene, units.Unit[] units, DispatcherController controller)
        {
            return false;
        }

        public bool InteractAsDispatcherSendTogheter(Scene scene, units.Unit[] units, DispatcherController controller)
        {
            return false;
        }

        public bool InteractBySquads(Scene scene)
        {
            // Only this type id redirects. Any other type logs an error and falls through to the
            // default interaction on the scene itself.
            if (scene.IncidentInstance.Type.id == "c_op_last_defend")
            {
                // Takes the first non-null entry of listSceneDefBarque and ignores later ones. A
                // null eventZone2, or a list holding only nulls, leaves this null.
                Scene sceneToDefend = null;
                if (scene.eventZone2 != null)
                {
                    foreach (var f in scene.eventZone2.listSceneDefBarque)
                    {
                        if (f != null)
                        {
                            sceneToDefend = f;
                            break;
                        }
                    }
                }

                if (sceneToDefend != null)
                {
                    Scene.DEFAULT_INTERACTION.InteractBySquads(sceneToDefend);
                    return sceneToDefend != null;
                }

                // No defend target was found, so an error is logged and the scene itself is used.
                // The result is then true whenever scene is non-null.
                Debug.LogError("Shoud not hapend?");
                Scene.DEFAULT_INTERACTION.InteractBySquads(scene);
                return scene != null;
            }
            Debug.LogError("Shoud not hapend?");
            Scene.DEFAULT_INTERACTION.InteractBySquads(scene);
            return scene != null;
        }
    }
}
