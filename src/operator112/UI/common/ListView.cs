/*
 * Mirrors a sequence of data items as pooled row objects under ContentRoot, keyed by item in
 * elementsMap. UpdateList spawns rows for new items from PrefabsDatabase, places rows in input
 * order, despawns trailing children and toggles a localized empty-list label. Row refreshes,
 * filtering and sorting either run at once or are handed to the base class's dirty calls, chosen
 * by CanWaitTimeUpdateElement, and return through the UpdateDirty, FiltersDirty and SortingDirty
 * overrides. Sorting uses the items themselves as comparers when T implements IComparer<T>.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using com.drarezo.utilities;
using com.drarezo.operator112.util;
using TMPro;
using LocalizationEditor;

namespace com.drarezo.operator112.UI.common
{
    public class ListView<T, H> : ListViewAbstract
        where H : ListElement<T>
    {
        public Transform ContentRoot;
        public string PrefabName;
        /// <summary>
        /// Item-to-row map. Items are looked up by key, so T's equality and hash must stay stable
        /// while an item is listed.
        /// </summary>
        [NonSerialized]
        protected Dictionary<T, H> elementsMap;

        [SerializeField] private TextMeshProUGUI noElements;
        [SerializeField] private string noElementsKey;

        /// <summary>
        /// These flags are set once in the constructor from T's interfaces and hold for the list's
        /// lifetime.
        /// </summary>
        bool runtimeChangingSortingOrder = false;
        bool sortingHaveInterface = false;
        /// <summary>
        /// sortingToggle enables UpdateSorting, while sortingToggleTmp decides whether SortingDirty
        /// applies the comparer; the two differ only briefly inside SortingToggle.
        /// </summary>
        bool sortingToggle = false;
        bool sortingToggleTmp = false;

        public ListView()
        {
            elementsMap = new Dictionary<T, H>();
            runtimeChangingSortingOrder = typeof(IRuntimeChangingSortingOrder).IsAssignableFrom(typeof(T));
            Type interfType = typeof(IComparer<T>);
            sortingHaveInterface = interfType.IsAssignableFrom(typeof(T));
        }

        public int HowMuchElemnts()
        {
            if (elementsMap != null)
                return elementsMap.Count;
            else
                return 0;
        }

        /// <summary>
        /// should return sumed y size of all elements
        /// </summary>
        public float GetCustomSizeY()
        {
            // Sums each row's own GetCustomSizeY, so rows of 40 and 60 give 100. Rows that do not
            // override it add 0 and log a warning.
            float sizeY = 0.0f;
            foreach (KeyValuePair<T, H> elementInfo in elementsMap)
            {
                sizeY += elementInfo.Value.GetCustomSizeY();
            }
            return sizeY;
        }

        protected override void UpdateDirty(List<object> list)
        {
            // In immediate mode UpdateList has already refreshed the rows, so this pass does
            // nothing.
            if (!CanWaitTimeUpdateElement())
                return;
            // Items without a row are skipped; the list holds objects, which are cast back to T
            // here.
            foreach (T item in list)
            {
                H element = null;
                if (elementsMap.ContainsKey(item))
                {
                    element = elementsMap[item];
                    element.UpdateElement(item);
                }
            }
        }

        /// <summary>
        /// Defaults to true, so refreshes, filtering and sorting go through the base class's dirty
        /// calls; overriding it to return false makes them run immediately.
        /// </summary>
        protected virtual bool CanWaitTimeUpdateElement()
        {
            return true;
        }

        public void UpdateList(IEnumerable<T> list)
        {
            if (CommandManager.debugStopUpdateList)
            {
                return;
            }
            if (ContentRoot == null)
            {
                Debug.LogErrorFormat("ContentRoot for list view is null at {0}", UnityEngine.StackTraceUtility.ExtractStackTrace());
                return;
            }

            // Create Clone List
            List<object> listClone = new List<object>();
            // The input is enumerated here and again below, so it must yield the same items each
            // time.
            foreach (T item in list)
            {
                listClone.Add(item);
            }
            DirtyUpdateList(listClone);

            // Update or Create Elements
            int siblingIndex = 0;
            foreach (T element in list)
            {
                H item = null;
                if (elementsMap.ContainsKey(element))
                {
                    item = elementsMap[element];
                    // Existing rows are refreshed here only in immediate mode; otherwise
                    // UpdateDirty refreshes them.
                    if (!CanWaitTimeUpdateElement())
                    {
                        item.UpdateElement(element);
                    }
                }
                else
                {
                    item = CreateElement(element);
                    elementsMap[element] = item;
                }

                item.listViewIndex = siblingIndex;
                // Each row takes the position of its item. For [A, B, C], the rows sit at 0, 1 and
                // 2, and siblingIndex ends at 3.
                item.transform.SetSiblingIndex(siblingIndex++);
            }

            int childCount = ContentRoot.childCount;
            List<T> removeList = new List<T>();
            // Children from the last one down to siblingIndex belong to items that are no longer
            // listed. With 5 children and 3 items, indices 4 and 3 are removed from the map,
            // despawned and returned to the pool. Children whose row has no bound element are
            // skipped.
            for (int i = childCount - 1; i >= siblingIndex; i--)
            {
                GameObject childGameObject = ContentRoot.GetChild(i).gameObject;
                H item = (H)childGameObject.GetComponent(typeof(H));
                if (item.Element == null)
                    continue;
                removeList.Add(item.Element);
                elementsMap.Remove(item.Element);
                item.DespawnElement();
                PrefabsDatabase.Despawn(item.gameObject);
            }

            // Checked after despawning, so the label shows the localized noElementsKey text only
            // when ContentRoot has no children left.
            if (ContentRoot.childCount == 0)
            {
                if (noElements != null)
                {
                    noElements.text = LEManager.Get(noElementsKey);
                    noElements.gameObject.SetActive(true);
                }
            }
            else
            {
                if (noElements != null)
                    noElements.gameObject.SetActive(false);
            }

            if (runtimeChangingSortingOrder)
            {
                // Unsubscribes removed items and subscribes the current ones; each current item
                // keeps a single subscription.
                foreach (T item in removeList)
                {
                    if (item is IRuntimeChangingSortingOrder)
                        ((item as IRuntimeChangingSortingOrder)).SetSortingOrderChange -= ListView_SetSortingOrderChange;
                    else
                        Debug.LogError("shoud not hapent");
                }
                foreach (var item in elementsMap)
                {
                    if (item.Key is IRuntimeChangingSortingOrder)
                    {
                        ((item.Key as IRuntimeChangingSortingOrder)).SetSortingOrderChange -= ListView_SetSortingOrderChange;
                        ((item.Key as IRuntimeChangingSortingOrder)).SetSortingOrderChange += ListView_SetSortingOrderChange;
                    }
                    else
                        Debug.LogError("shoud not hapent");

                }
            }
        }

        /// <summary>
        /// Raised by items implementing IRuntimeChangingSortingOrder, which UpdateList subscribes.
        /// </summary>
        private void ListView_SetSortingOrderChange()
        {
            UpdateSorting();
        }

        protected override void FiltersDirty()
        {
            foreach (H item in elementsMap.Values)
            {
                GameObject gameObject = item.gameObject;
                if (IsFiltered(item.Element))
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    gameObject.SetActive(true);
                }
            }
            UpdateSorting();
        }

        public void UpdateFilters()
        {
            if (CanWaitTimeUpdateElement())
                DirtyFiltrList();
            else
                FiltersDirty();
        }

        protected override void SortingDirty()
        {
            Dictionary<GameObject, int> savedSorted = new Dictionary<GameObject, int>();
            List<T> list = new List<T>();

            foreach (T item in elementsMap.Keys)
            {
                list.Add(item);
            }
            // Without sortingToggleTmp, the rows follow the map's key order. With it, the first
            // item is used as the comparer for the whole list.
            if (sortingToggleTmp && list.Count > 0)
            {
                list.Sort(list[0] as IComparer<T>);
            }
            int index = 0;
            foreach (T item in list)
            {
                H element = elementsMap[item];
                element.gameObject.transform.SetSiblingIndex(index);
                index++;
            }

            // Checks that every row ended at its intended index and logs an error otherwise.
            index = 0;
            foreach (T item in list)
            {
                if (index != elementsMap[item].gameObject.transform.GetSiblingIndex())
                {
                    Debug.LogError("shoud not hapend index is bad");
                }

                index++;
            }
        }

        public void UpdateSorting()
        {
            // Does nothing unless sorting is switched on and T implements IComparer<T>.
            if (!sortingToggle) return;
            if (!sortingHaveInterface) return;

            if (CanWaitTimeUpdateElement())
                DirtySortingList();
            else
                SortingDirty();
        }

        protected virtual int SortOrder(T element)
        {
            return 0;
        }

        /// <summary>
        /// Returning true hides the row in FiltersDirty, so without an override every row is
        /// hidden.
        /// </summary>
        protected virtual bool IsFiltered(T element)
        {
            return true;
        }

        private H CreateElement(T element)
        {
            GameObject labelObject = PrefabsDatabase.instance.Spawn(PrefabName);
            labelObject.SetActive(true);
            // Passing false for worldPositionStays keeps the prefab's local layout values under
            // ContentRoot.
            labelObject.transform.SetParent(ContentRoot, false);
            H item = (H)labelObject.GetComponent(typeof(H));
            if (item != null)
                item.Parent = this;
            else
                Debug.LogErrorFormat("labelObject don't contains type of {0}", typeof(H));
            // In deferred mode the new row stays unbound until UpdateDirty calls UpdateElement on
            // it.
            if (!CanWaitTimeUpdateElement())
                item.UpdateElement(element);
            return item;
        }

        public void SortingToggle(bool _sortingToggle)
        {
            // When turning sorting off, UpdateSorting runs while sortingToggle is still true but
            // sortingToggleTmp is false. That last pass puts the rows in the map's key order
            // before sorting is disabled.
            if (_sortingToggle == false)
            {
                sortingToggleTmp = _sortingToggle;
                UpdateSorting();
                sortingToggle = _sortingToggle;
            }
            else
            {
                // When turning sorting on, both flags are set before the pass, so it sorts with
                // the comparer.
                sortingToggleTmp = _sortingToggle;
                sortingToggle = _sortingToggle;
                UpdateSorting();
            }
        }
    }

}
