/*
 * Lists incident scenes as SceneLabel rows built from the prefab named SceneLabel, and returns
 * false from CanWaitTimeUpdateElement.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.UI.management
{
    public class SceneLabelList : ListView<IncidentScene, SceneLabel>
    {
        public SceneLabelList()
        {
            PrefabName = "SceneLabel";
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
