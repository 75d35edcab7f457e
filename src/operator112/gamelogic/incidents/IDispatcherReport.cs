/*
 * A report tied to an incident scene. It holds a read-write scene type, title and description, and
 * has methods that refresh the scene's icon, tooltip and name.
 */
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents {
    public interface IDispatcherReport {
        Scene.SceneType SceneType {
            get;
            set;
        }
        string Title {
            get;
            set;
        }
        string Description {
            get;
            set;
        }
        string GetIncidentId();
        void UpdateSceneIcon();
        void UpdateSceneTooltip();
        void UpdateSceneName();
    }
}
