/*
 * Registers prefabs by their GameObject name and hands out instances, taking them from a pool when
 * an entry is marked pooled and instantiating them otherwise. Entries come from the serialized
 * PrefabsSources during a one-time Initialize, which singleton setup triggers, and from
 * AddToDatabase calls at any time. Spawn and the static Despawn work as a pair. Spawn names each
 * fresh instance after its prefab because SafeDespawn finds the entry again by the instance's
 * name. SafeDespawn then either returns the object to Pool or destroys it, according to the
 * entry's pooling limits.
 */
using com.drarezo.utilities.extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;

#pragma warning disable 618


namespace com.drarezo.utilities
{
    public class PrefabsDatabase : MonoBehaviourSingleton<PrefabsDatabase>
    {
        /// <summary>
        /// Created in Initialize, replacing any serialized value; PreparePool, CleanupPool, Spawn
        /// and SafeDespawn all read it, so Initialize must have run first.
        /// </summary>
        public PrefabsPool Pool;
        public List<PrefabsSet> PrefabsSources = new List<PrefabsSet>();

        /// <summary>
        /// Keyed by prefab name; the first item registered under a name stays, and later items with
        /// the same name are logged and dropped.
        /// </summary>
        private readonly Dictionary<string, PrefabSetItem> dictionary = new Dictionary<string, PrefabSetItem>();
        /// <summary>
        /// Guards Initialize so the sources are read only once, even if StartLoading is called
        /// again.
        /// </summary>
        private bool isInitalized;

        public List<Billboard> listBilboard = new List<Billboard>();

        /// <summary>
        /// Loading starts as part of singleton setup rather than waiting for a caller to request
        /// it.
        /// </summary>
        protected override void InitializeSingleton()
        {
            Debug.Log("PrefabsDatabase InitializeSingleton");
            StartLoading();
        }

        protected override void Awake()
        {
            base.Awake();
            // Deactivates the database's own object after the base setup; Despawn treats any
            // object parented directly to this transform as already pooled.
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Wraps a single GameObject in a new item; AddToDictionary logs a warning for a null
        /// prefab and skips it.
        /// </summary>
        public void AddToDatabase(GameObject obj)
        {
            PrefabSetItem item = new PrefabSetItem(obj);
            AddToDictionary(item);
        }

        public void AddToDatabase(List<GameObject> prefabsList)
        {
            foreach (GameObject obj in prefabsList)
            {
                AddToDatabase(obj);
            }
        }

        /// <summary>
        /// The args are ignored; calls after the first completed Initialize do nothing.
        /// </summary>
        public void StartLoading(params object[] args)
        {
            Initialize();
        }


        private void Initialize()
        {
            if (isInitalized)
                return;

            Pool = new PrefabsPool(this);

            foreach (var prefabSource in PrefabsSources)
            {
                // Uses Unity's object truth test, so both null entries and destroyed assets in the
                // list are reported and skipped.
                if (!prefabSource)
                {
                    Debug.LogError("Missing source in prefab sources. Ignoring");
                    continue;
                }

                foreach (var item in prefabSource.Prefabs)
                {
                    if (item == null)
                        continue;
                    AddToDictionary(item);
                }
            }
            isInitalized = true;
        }

        private void AddToDictionary(PrefabSetItem item)
        {
            if (item == null)
                return;
            if (item.prefab != null)
            {
                // For example, two items whose prefabs are both named "Car" leave only the first
                // one in the dictionary and log an error for the second.
                if (!dictionary.ContainsKey(item.prefab.name))
                {
                    AddItem(item);
                }
                else
                {
                    Debug.LogError("Trying to add second game object with name " + item.prefab.name + " to PrefabsDatabase!");
                }
            }
            else
            {
                Debug.LogWarning("Trying to add empty GameObject to PrefabsDatabase! ");
            }
        }

        private void AddItem(PrefabSetItem item)
        {
            dictionary.Add(item.prefab.name, item);
            if (!dictionary.ContainsKey(item.prefab.name))
                dictionary.Add(item.prefab.name, item);
        }

        public PrefabSetItem GetItem(string prefabId)
        {
            // Passes an ordinal ignore-case comparison to the TryToGetValue extension; a miss is
            // logged and null is returned, so callers must check the result.
            PrefabSetItem result = dictionary.TryToGetValue(prefabId, StringComparison.OrdinalIgnoreCase);
            if (result == null)
            {
                Debug.LogErrorFormat("Prefab database don't contain key : {0}, default value will be returned", prefabId);
            }
            return result;
        }

        public bool Exists(string prefabId)
        {
            // Uses the dictionary's default comparer, which is ordinal and case-sensitive, unlike
            // the comparison passed in GetItem; it logs nothing on a miss.
            return dictionary.ContainsKey(prefabId);
        }

        public GameObject GetPrefabTemplate(string prefabId)
        {
            var result = GetItem(prefabId);
            return result == null ? null : result.prefab;
        }

        /// <summary>
        /// Returns null after an error log both when the id is unknown and when the prefab has no T
        /// component.
        /// </summary>
        public T GetPrefabTemplate<T>(string prefabId) where T : UnityEngine.Component
        {
            var gameObject = GetPrefabTemplate(prefabId);
            if (gameObject != null)
            {
                var component = gameObject.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
                else
                {
                    Debug.LogError("Prefab " + gameObject.name + " with defId " + prefabId + " doesn't contain component " + typeof(T));
                }
            }
            return null;
        }

        public void PreparePool(string prefabId, int count)
        {
            var item = GetItem(prefabId);
            // The id must exist: GetItem returns null for an unknown id, and reading prefab from
            // null throws.
            Pool.SetAmount(item.prefab, count);
        }

        /// <summary>
        /// Shrinks over-full pools back to each entry's maxPool; for example, maxPool 5 with 8
        /// pooled objects calls SetAmount with 5, while entries at or below their limit are left
        /// alone.
        /// </summary>
        public void CleanupPool()
        {
            foreach (var item in dictionary)
            {
                var prefabItem = item.Value;
                if (prefabItem.isPooled && Pool.GetObjectCount(prefabItem.prefab.name) > prefabItem.maxPool)
                {
                    Pool.SetAmount(prefabItem.prefab, prefabItem.maxPool);
                }
            }
        }

        public GameObject Spawn(string prefabId)
        {
            PrefabSetItem result = GetItem(prefabId);
            if (result == null)
                return null;

            GameObject goResult = null;
            // A null from the pool, such as from an empty pool that may not expand, falls through
            // to plain instantiation below.
            if (result.isPooled)
            {
                goResult = PrefabsDatabase.instance.Pool.GetFromPool(result.prefab.name, result.canExpand);
            }

            if (goResult == null)
            {
                goResult = GameObject.Instantiate(result.prefab);
                // Instantiate appends a clone suffix to the name; resetting it keeps the name
                // equal to the dictionary key that SafeDespawn looks up.
                goResult.name = result.prefab.name;
            }
            // SafeDespawn deactivates objects before pooling them, so the spawned object is
            // activated here whether it came from the pool or was just created.
            goResult.SetActive(true);
            return goResult;
        }

        public static void Despawn(GameObject obj)
        {
            // Without a database instance, the object is simply destroyed.
            if (PrefabsDatabase.instance != null)
            {
                // An object already parented to the database counts as despawned twice and is left
                // untouched apart from the error log.
                if (obj.transform.parent == PrefabsDatabase.instance.transform)
                    Debug.LogError("Object already in pool: " + obj.name);
                else
                    PrefabsDatabase.instance.SafeDespawn(obj);
            }
            else
            {
                GameObject.Destroy(obj);
            }
        }

        private void SafeDespawn(GameObject obj)
        {
            // Looks up the entry by the object's name, so a renamed or unknown object logs a
            // GetItem error and is destroyed below.
            PrefabSetItem prefabItem = GetItem(obj.name);
            if (prefabItem != null)
            {
                PrefabsPool objPool = Pool;
                string objName = prefabItem.prefab.name;
                bool poolShouldExpand = prefabItem.isPooled && prefabItem.canExpand;
                // The object is pooled when its entry is pooled and either may expand or holds
                // fewer than maxPool objects; with maxPool 3 and canExpand false, an object
                // arriving when 3 are pooled is destroyed, and one arriving when 2 are pooled is
                // kept.
                bool needsTrimming = prefabItem.isPooled && objPool.GetObjectCount(objName) < prefabItem.maxPool;
                if (needsTrimming || poolShouldExpand)
                {
                    obj.SetActive(false);
                    objPool.AddToPool(obj);
                    return;
                }
            }
            GameObject.Destroy(obj);
        }
    }
}
