/*
 * Lists incidents using the "IncidentLabelNew" prefab. It can force its vertical layout to lay out
 * again by switching the layout group off and turning it back on at the end of the frame.
 */
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.UI.common;
using System.Collections;

namespace com.drarezo.operator112.UI.management
{
    public class IncidentLabelList : ListView<IncidentInstance, IncidentLabelNew>
    {
        [SerializeField]
        private VerticalLayoutGroup layoutGroup;

        public IncidentLabelList()
        {
            PrefabName = "IncidentLabelNew";
        }

        public void Recalculate()
        {
            // Runs on this list's own object, so the list must be active for the coroutine to
            // start.
            StartCoroutine(RecalculateRoutine());
        }

        IEnumerator RecalculateRoutine()
        {
            // The layout group is re-enabled at the end of the frame, which makes it lay out its
            // children again after their sizes have changed this frame.
            layoutGroup.enabled = false;
            yield return new WaitForEndOfFrame();
            layoutGroup.enabled = true;
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
