/*
 * Supplies four ways of turning a click on a scene, or a dispatcher's order, into unit orders. The
 * solving variant moves units to the scene or queues them there. The big-fire variant gives
 * extinguishing tasks on the fire grid, and the unsolvable variant only has a unit refuse on
 * radio. The backup variant sends units of one squad type and, when the scene ends, sets the units
 * on the scene back to normal. Every variant returns the scene unchanged from GetSceneToInteract,
 * and only the solving variant accepts dispatcher orders.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.units;
using com.drarezo.utilities.pathfinding;
using UnityEngine;
namespace com.drarezo.operator112.gamelogic.incidents
{
    public class SolveSceneInteraction : ISceneInteraction
    {
        public Scene GetSceneToInteract(Scene scene) => scene;

        public bool InteractAsDispatcher(Scene scene, Unit[] units, DispatcherController controller)
        {
            // Units are sent with the order key aar_squad_order_solve and the dispatcher's full
            // name, and the method always returns true.
            MonoBehaviourSingleton<GameManager>.instance.MoveUnitsToScene(units, scene, "aar_squad_order_solve", controller.DispatcherPerson.appearance.FullName, false);
            return true;
        }

        public bool InteractAsDispatcherSendTogheter(Scene scene, Unit[] units, DispatcherController controller)
        {
            // The factory builds a separate GoToTheSceneAndWaitTask for each unit, tagged with the
            // dispatcher's full name.
            System.Func<Unit, ITask> factory = (u =>  new GoToTheSceneAndWaitTask(scene, u, controller.DispatcherPerson.appearance.FullName));
            MonoBehaviourSingleton<GameManager>.instance.EnqueueTask(units, factory, null, false, true);
            return true;
        }

        public bool InteractBySquads(Scene scene)
        {
            // Path colors are reset before the selection check, so the reset happens even when
            // nothing is selected.
            MonoBehaviourSingleton<PathLineHolder>.instance.ChangeAllPathColor(false);
            List<Unit> selectedUnits = MonoBehaviourSingleton<GameManager>.instance.selectedUnits;
            if (selectedUnits.Count == 0)
                return false;
            // Shift is tested first, so Shift with Alt queues the scene. Alt alone goes to the
            // scene and waits, and no modifier goes there directly.
            if (InputManager.GetKey(KeyCode.LeftShift) || InputManager.GetKey(KeyCode.RightShift))
                MonoBehaviourSingleton<GameManager>.instance.EnqueueScene(scene);
            else if (InputManager.GetKey(KeyCode.LeftAlt) || InputManager.GetKey(KeyCode.RightAlt))
                MonoBehaviourSingleton<GameManager>.instance.GoToSceneAndWait(scene);
            else
                MonoBehaviourSingleton<GameManager>.instance.GoToScene(scene);
            return true;
        }
    }

    public class BigfireSceneInteration : ISceneInteraction
    {
        private BigFireGrid grid;
        

        public BigfireSceneInteration(BigFireGrid grid)
        {
            this.grid = grid;
        }

        public Scene GetSceneToInteract(Scene scene) => scene;

        public bool InteractAsDispatcher(Scene scene, Unit[] units, DispatcherController controller) => false;

        public bool InteractAsDispatcherSendTogheter(Scene scene, Unit[] units, DispatcherController controller) => false;

        public bool InteractBySquads(Scene scene)
        {
          
            GameManager instance = MonoBehaviourSingleton<GameManager>.instance;
            // Selected units that cannot extinguish are dropped without any radio reply.
            var extinguishers = MonoBehaviourSingleton<GameManager>.instance.selectedUnits.Where(u => u.CanExtinguish());
            System.Func<Unit, ITask> factory = u => new ExtinguishAnyGridFireTask(u, grid, scene);
            // Holding Shift keeps each unit's existing queue and appends the task; otherwise the
            // queue is cleared. The method returns true even when no extinguisher is selected.
            bool clearQueue = !InputManager.GetKey(KeyCode.LeftShift) && !InputManager.GetKey(KeyCode.RightShift);
            instance.EnqueueTask(extinguishers, factory, null, true, clearQueue);
            return true;
        }
    }

    public class NoSolvableSceneInteraction : ISceneInteraction
    {
        public Scene GetSceneToInteract(Scene scene) => scene; 

        public bool InteractAsDispatcher(Scene scene, Unit[] units, DispatcherController controller) => false;

        public bool InteractAsDispatcherSendTogheter(Scene scene, Unit[] units, DispatcherController controller) => false;

        /// <summary>
        /// The first selected unit, if any, answers on radio that it is unable.
        /// </summary>
        public bool InteractBySquads(Scene scene)
        {
            List<Unit> selectedUnits = MonoBehaviourSingleton<GameManager>.instance.selectedUnits;
            // Returns false even after the refusal is spoken.
            if (selectedUnits.Count > 0)
                selectedUnits[0].TellOnRadioUnable();
            return false;
        }
    }

    public class BackupInteraction : ISceneInteraction
    {
        /// <summary>
        /// Bound to the first scene passed to InteractBySquads and not replaced afterwards.
        /// </summary>
        private Scene backupScene;
        private ManagementObject.ObjectType neededType;
        private int currentAmountNeeded;

        public BackupInteraction(ManagementObject.ObjectType unitType, int amountNeeded)
        {
            this.neededType = unitType;
        }

        public Scene GetSceneToInteract(Scene scene) => scene;

        public bool InteractAsDispatcher(Scene scene, Unit[] units, DispatcherController controller) => false;

        public bool InteractAsDispatcherSendTogheter(Scene scene, Unit[] units, DispatcherController controller) => false;

        public bool InteractBySquads(Scene scene)
        {
            // Binding and subscribing only on the first call keeps a single handler. The binding
            // happens before the empty-selection check. When the scene ends, every unit then on
            // site is set back to normal state, whatever its squad.
            if (backupScene == null)
            {
                this.backupScene = scene;
                this.backupScene.IncidentScene.onSceneEnd += (_, immediate) => this.SetNormalStateToUnitsOnScene();
            }
            List<Unit> selectedUnits = MonoBehaviourSingleton<GameManager>.instance.selectedUnits;
            if (selectedUnits.Count == 0)
                return false;
            foreach (Unit unit in selectedUnits)
            {
                // Units of other squad types are not sent; they only report on radio that they are
                // unable.
                if (neededType != unit.Squad.Type)
                    unit.TellOnRadioUnable();
            }
            List<Unit> list = selectedUnits.Where((u => u.Squad.Type == this.neededType)).ToList();
            foreach (Unit unit in list)
            {
                // Matching units drop all current tasks before getting the solve task, which first
                // moves them to the incident. The method returns true even if no unit matched.
                unit.AbortAllTasks();
                unit.TryEnqueueTask(new SolveSceneTask(unit, scene, unit.Squad, moveToIncidentBeforeSolving: true));
            }

            return true;
        }

        private void SetNormalStateToUnitsOnScene()
        {
            foreach (Unit unit in backupScene.Onsite.GetUnits())
                unit.SetNormalState();
        }

      
    }
}
