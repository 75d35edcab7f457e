/*
 * Ways to interact with a scene: by squads, or as a dispatcher sending units either separately or
 * together, each reporting success as a bool. GetSceneToInteract returns the scene that the
 * interaction should use.
 */
using com.drarezo.operator112.gamelogic.dispatchers;
using Pathfinding;
using UnityEngine;
using com.drarezo.operator112.units;

namespace com.drarezo.operator112.gamelogic.incidents {
	public interface ISceneInteraction {
        bool InteractBySquads(Scene scene);
        bool InteractAsDispatcher(Scene scene, Unit[] units, DispatcherController controller);
        bool InteractAsDispatcherSendTogheter(Scene scene, Unit[] units, DispatcherController controller);

        Scene GetSceneToInteract(Scene scene);
    }
}
