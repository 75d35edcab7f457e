/*
 * Ignites fire on a set of grid cells as a scenario event action. Execute runs the optional start
 * callback, then starts one fire-grid AddFire coroutine per cell through the shared coroutine
 * runner. It reports no calls and never asks to be waited for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.gamelogic.incidents;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;
using UnityEngine.Experimental.UIElements;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class SpawnAreaFireEventAction : IEventAction, ICallSource
    {
        private IEnumerable<Vector2Int> cells;
        private System.Action actionOnStart;

        public SpawnAreaFireEventAction(IEnumerable<Vector2Int> cells, object delayBeforeExecution = null, System.Action actionOnStart = null)
        {
            // The cell sequence is stored as given and only enumerated when Execute runs, so a
            // lazy sequence is evaluated at that point.
            this.cells = cells;
            this.DelayBeforeExecution = delayBeforeExecution;
            this.actionOnStart = actionOnStart;
        }

        public Coroutine ActionCoroutine { get; set; }
        public object DelayBeforeExecution { get; set; }
        public bool WaitForFinish
        {
            get { return false; }
        }

        public void Execute()
        {
            if (actionOnStart != null) actionOnStart();
            // ActionCoroutine is cleared first, so an empty or null cell set leaves it null. With
            // several cells it ends up holding only the last cell's coroutine.
            ActionCoroutine = null;
            int count = 0;
            if (cells != null)
            {
                foreach (Vector2Int cell in cells)
                {
                    ActionCoroutine = CoroutineRunner.instance.StartCoroutine(GameManager.instance.GridsParent.FireGrid.AddFire(cell.x, cell.y, 10f, true));
                    // The warning fires on the second cell and on every later one, so three cells
                    // log it twice.
                    if (++count >= 2) Debug.LogWarning("Multiple cells ignited for fire - ActionCouroutine might not work here");
                }
            }
        }

        public void UnhookStaticEvent()
        {
        }

        public int GetCallCount()
        {
            return 0;
        }
    }
}
