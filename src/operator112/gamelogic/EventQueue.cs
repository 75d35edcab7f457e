/*
 * Runs scripted events from the level data's queue whenever a duty ends. The constructor
 * subscribes ExecQueuedEvents to GameManager's DutyEnded event. Each call runs the events due for
 * the current duty, then prunes the queue.
 */
using System.Linq;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic
{
    public class EventQueue
    {
        private OperatorExpressions exp = new OperatorExpressions();


        public EventQueue()
        {
            GameManager.instance.DutyEnded += ExecQueuedEvents;
        }


        public void ExecQueuedEvents()
        {
            int currentDuty = GameManager.instance.levelData.dutyNumber;

            foreach (var ev in GameManager.instance.levelData.eventQueue)
            {
                if (ev.DutyToHappen == currentDuty)
                    ev.Run();

                if (ev.DutyToHappen < currentDuty)
                    Debug.LogWarningFormat("Skipping event because duty number too low (current:{0}, event:{1})",  currentDuty, ev.DutyToHappen);
            }
            // Keeps only events for later duties, so both run and overdue events leave the queue.
            // Example: at duty 5 with events for duties 4, 5 and 7, the 4 is warned about, the 5
            // runs, and only the 7 remains.
            GameManager.instance.levelData.eventQueue = GameManager.instance.levelData.eventQueue.Where(s => {return s.DutyToHappen > currentDuty; }).ToList();
        }   
    }
}
