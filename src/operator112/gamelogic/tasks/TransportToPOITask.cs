/*
 * Base for tasks that drive a unit to a point of interest, act there and then either return to the
 * scene or report the job resolved. Execute runs a GoToPOITask to completion, tells the unit it
 * arrived, yields the subclass's ActionOnArrival, and if DecideReturnWhenInBase agrees runs a new
 * SolveSceneTask between TaskStarted and TaskEnded. Destination and path drawing follow the trip
 * to the point of interest until that SolveSceneTask exists, then follow the scene trip.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public abstract class TransportToPOITask : GenericTask, ITaskWithDestination, ITask
    {
        protected Unit unit;
        protected Scene scene;
        private readonly PoiType poiType;
        private GoToPOITask goToPOI;

		private float waterRefillAmount;

        private SolveSceneTask solveSceneTask;

        protected TransportToPOITask(Unit unit, Scene scene, PoiType poiType, bool searchOutsideCity = false)
		{
            this.unit = unit;
            this.scene = scene;
            this.poiType = poiType;
			goToPOI = new GoToPOITask(unit, unit.GetPoiType(), true, null, searchOutsideCity);
			waterRefillAmount = Singleton<Config>.instance.devConfig.fireParameters.waterRefillAmount;
		}

		public bool PathFailed => false;

        protected abstract IEnumerator ActionOnArrival();
        protected abstract bool DecideReturnWhenInBase();

        /// <summary>
        /// The SolveSceneTask is aborted only if Execute got far enough to create it.
        /// </summary>
        public override void Abort()
        {
            if (goToPOI != null)
            {
                goToPOI.Abort();
            }
            if (solveSceneTask != null)
            {
                solveSceneTask.Abort();
            }
        }

        public override IEnumerator Execute()
        {
			IEnumerator goingToPOI = goToPOI.Execute();
            while (goingToPOI.MoveNext())
            {
                yield return goingToPOI.Current;
            }            
            unit.TransportedToPOI();

            // The arrival action and the scene task are yielded as nested enumerators rather than
            // stepped through here as goToPOI is.
            yield return ActionOnArrival();

			if (DecideReturnWhenInBase())
            {
                solveSceneTask = new SolveSceneTask(unit, scene, unit.Squad);
                solveSceneTask.TaskStarted();
                yield return solveSceneTask.Execute();
                solveSceneTask.TaskEnded();
            }
			else
            {
                // Fire squads skip the resolved radio message when they do not return.
                if(unit.Squad.Type != ManagementObject.ObjectType.FIRE)
                {
                    unit.TellOnRadioResolved();
                }
            }
        }

        public Vector3 GetDestination()
        {
            return solveSceneTask != null ? solveSceneTask.GetDestination() : goToPOI.GetDestination();
        }

        public bool CanMove()
        {
            return true;
        }

        public bool ShouldDrawPath()
        {
            return solveSceneTask != null ? solveSceneTask.ShouldDrawPath() : goToPOI.ShouldDrawPath();
        }
    }
}
