/*
 * Central per-frame driver that calls CustomUpdate on registered objects. Registrations and
 * removals arrive through static queues and are applied only at the start of Update, so the
 * per-category lists never change while being iterated. Each category's objects then run in a
 * fixed order, followed by six global jobs and an optional level data check. The static queues are
 * rebuilt in the static constructor, by CleanStatic and on destroy, while the category lists are
 * built in Start, which runs before the first Update applies the queue.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.updates
{
    public class UpdateSystem : MonoBehaviourSingleton<UpdateSystem>
    {
        /// <summary>
        /// One list per UpdateCategory, keyed by the enum's integer value.
        /// </summary>
        private Dictionary<int, List<IUpdatable>> updateObjects;

        /// <summary>
        /// Pending additions; being static, objects can queue themselves before this instance
        /// exists.
        /// </summary>
        private static List<IUpdatable> addObjects;
        private static Dictionary<int, List<IUpdatable>> removeObjects;

        #region update vars
        /// <summary>
        /// Shared loop index and list, reused by the helper methods below; those helpers run one
        /// after another and never nest.
        /// </summary>
        private int i;
        private List<IUpdatable> currentList;
        #endregion

        /// <summary>
        /// When set, each frame ends by asking the level data to check itself.
        /// </summary>
        public static bool checkLevelDataIsOk;
        private Quaternion camRotationLast;

        static UpdateSystem()
        {
            InitStaticFields();
	    }

        public static void CleanStatic()
        {
            Debug.Log("CleanStatic");
            InitStaticFields();
        }

        public Dictionary<int, List<IUpdatable>> UpdateObjects
        {
            get
            {
                return updateObjects;
            }
        }
        private static void InitStaticFields()
        {
            removeObjects = new Dictionary<int, List<IUpdatable>>();
            addObjects = new List<IUpdatable>();

            foreach (UpdateCategory type in Enum.GetValues(typeof(UpdateCategory)))
            {
                removeObjects[(int)type] = new List<IUpdatable>();
            }

            addObjects = new List<IUpdatable>();
        }

        #region IUpdatable Add/remove
        public static void AddUpdateable(IUpdatable unit)
        {
            addObjects.Add(unit);
        }

        public static void RemoveUpdateable(IUpdatable unit)
        {
            // The removal is filed under the category reported now, so an object's category must
            // not change while it is registered.
            UpdateCategory category = unit.GetUpdateCategory();
            removeObjects[(int)category].Add(unit);
            // Dropping it from the pending additions means an object enabled and then disabled
            // within the same frame is never added.
            addObjects.Remove(unit);
        }
        #endregion

        private void Start()
        {
            updateObjects = new Dictionary<int, List<IUpdatable>>();
            foreach (UpdateCategory type in Enum.GetValues(typeof(UpdateCategory)))
            {
                updateObjects[(int)type] = new List<IUpdatable>();
            }
        }

        public void Update()
        {
            // The per-frame counter on GenericTask is reset before any updatable runs.
            GenericTask.countGenerictaskInthisFrame=0;

            UpdateAddDictionaries();

            UpdateRemoveDictionary(UpdateCategory.TUTORIAL);
            UpdateRemoveDictionary(UpdateCategory.NOTIFICATION);
            UpdateRemoveDictionary(UpdateCategory.MAP_UNITS);
            UpdateRemoveDictionary(UpdateCategory.ONSITE_SCENE);
            UpdateRemoveDictionary(UpdateCategory.ONSITE_UNITS);
            UpdateRemoveDictionary(UpdateCategory.LARGE_AREA_SIMULATION);
            // NEVER objects are removed here but have no UpdateUpdatables call, so they are held
            // without ever being updated.
            UpdateRemoveDictionary(UpdateCategory.NEVER);

            UpdateUpdatables(UpdateCategory.TUTORIAL);
            UpdateUpdatables(UpdateCategory.NOTIFICATION);
            UpdateUpdatables(UpdateCategory.MAP_UNITS);
            UpdateUpdatables(UpdateCategory.ONSITE_SCENE);
            UpdateUpdatables(UpdateCategory.ONSITE_UNITS);
            UpdateUpdatables(UpdateCategory.LARGE_AREA_SIMULATION);

            // Each job runs in its own loop pass inside its own try block, so an exception in one
            // job does not skip the others.
            for (int j = 0; j < 6; j++)
            {
                try
                {
                    if (j == 0)
                        UpdateBilboard();

                    if (j == 1)
                        CustomUpdateBaseMoveTask();

                    if (j == 2)
                        ListViewAbstract.UpdateElementForDirtyObject(true);

                    if (j == 3)
                        CityTileMaterial.UpdateCityTileMaterialCompresTexture();

                    if (j == 4)
                        GraphicDownloader.UpdateWriteFiles();

                    if (j == 5)
                        CityTileMaterial.CheckAndReduceRam();

                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Debug.LogErrorFormat("Exception in custom update Bilboard or line or UpdateElementForDirtyObject i=" + j);
                }
            }

            if (checkLevelDataIsOk && LevelDataHelper.GetLevelData() != null)
                LevelDataHelper.GetLevelData().CheckItIsOk();
        }

        private void UpdateBilboard()
        {
            var bilboards = PrefabsDatabase.instance.listBilboard;
            var nb = bilboards.Count;

            Quaternion camRotation = CameraManager.instance.GameCamera.Cam.transform.rotation;
            // Billboards are turned to match the camera only on frames where its rotation changed;
            // null entries are skipped.
            if (camRotationLast != camRotation)
            {
                camRotationLast = camRotation;

                for (int i = 0; i < nb; i++)
                {
                    if (bilboards[i] != null)
                        bilboards[i].transform.rotation = camRotation;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Resets the static queues so that objects queued for this instance are not carried
            // over to a later one.
            InitStaticFields();
        }

        private void UpdateAddDictionaries()
        {
            currentList = addObjects;
            for (i = 0; i < currentList.Count; i++)
            {
                // Null entries are logged and skipped rather than filed under a category.
                if (currentList[i] == null)
                {
                    Debug.LogWarning("Attempting to add null to udate system");
                    continue;
                }
                UpdateCategory category = currentList[i].GetUpdateCategory();
                updateObjects[(int)category].Add(currentList[i]);
            }

            addObjects.Clear();
        }

        private void UpdateRemoveDictionary(UpdateCategory category)
        {
            int categoryInt = (int)category;
            currentList = removeObjects[categoryInt];

            for (i = 0; i < currentList.Count; i++)
            {
                updateObjects[categoryInt].Remove(currentList[i]);
            }

            removeObjects[categoryInt].Clear();
        }

        private void UpdateUpdatables(UpdateCategory category)
        {
            int maybeCategory = (int)category;
            // A missing category, for example before Start has built the lists, logs an error and
            // skips that category.
            if(!updateObjects.ContainsKey(maybeCategory))
            {
                Debug.LogErrorFormat("No category {0} ({1}) in update system",category,maybeCategory);
                return;
            }
            currentList = updateObjects[(int)category];
            // Count is read once at the start; additions made during the loop cannot land in this
            // list anyway, because they go to the static queue.
            int size = currentList.Count;
            for (i = 0; i < size; i++)
            {
                // Each object is wrapped separately, so one failing CustomUpdate does not stop the
                // rest of the category.
                try
                {
                    currentList[i].CustomUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Debug.LogErrorFormat("Exception in custom update : {0}", currentList[i]);
                    Debug.LogErrorFormat("Exception in custom update category="+category);
                }
            }
        }

		public void CustomUpdateBaseMoveTask()
		{
			BaseMoveTask.UpdateLines();
		}
	}
}
