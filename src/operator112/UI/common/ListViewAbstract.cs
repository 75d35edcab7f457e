/*
 * Defers list-view refreshes: subclasses call the protected Dirty methods to request an update,
 * filter or sort. A static pump later runs the matching abstract hook once per pending request.
 * Each kind of work is throttled per view by an interval from the developer config, unless the
 * pump is told to ignore time. Static counters track how often requests arrive and how often they
 * repeat before being served. Scroll gives subclasses lazy access to the view's ScrollRect.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common
{
  public abstract class ListViewAbstract : MonoBehaviour
  {
    /// <summary>
    /// Static registry keyed by the component; an entry is added on the first Dirty call and lives
    /// until CleanStatic or until a pump finds the view destroyed, so every live view is visited.
    /// </summary>
    private static Dictionary<MonoBehaviour, DirtyHelp> listListViewToUpdate = new Dictionary<MonoBehaviour, DirtyHelp>();

    /// <summary>
    /// Pending work of one view: a flag and last-run time for each of update, filter and sort, plus
    /// the list handed to UpdateDirty.
    /// </summary>
    private class DirtyHelp
    {
      public bool updateThisFrame;
      public float timeLastUpdateDirty;
      public List<System.Object> list = new List<System.Object>();
      public ListViewAbstract listViewAbstract;

      public float timeLastUpdateFilter;
      public bool needFilter;

      public float timeLastUpdateSort;
      public bool needSort;
    }

    /// <summary>
    /// Empties the registry, so views registered before are no longer visited by the pump.
    /// </summary>
    public static void CleanStatic()
    {
      listListViewToUpdate.Clear();
      listListViewToUpdate = new Dictionary<MonoBehaviour, DirtyHelp>();
    }
    /// <summary>
    /// Runs a pump that ignores the interval, so all pending work executes now. It then clears all
    /// three flags on every entry, dropping any work requested again during that pump.
    /// </summary>
    public static void ClearUpdatingList()
    {
      Debug.Log("ListViewClearList");
      UpdateElementForDirtyObject(false);
      if (listListViewToUpdate != null)
      {
        foreach (var element in listListViewToUpdate)
        {
          element.Value.needFilter = false;
          element.Value.needSort = false;
          element.Value.updateThisFrame = false;
        }
      }
    }
    public static void UpdateElementForDirtyObject(bool checkTime = true)
    {
      var timeTime = Time.time;
      if (listListViewToUpdate != null)
      {
        // The loop iterates a copy, so removing destroyed entries, or hooks registering new views,
        // does not alter the dictionary being enumerated.
        Dictionary<MonoBehaviour, DirtyHelp> testCloneListListViewToUpdate = new Dictionary<MonoBehaviour, DirtyHelp>(); // due to enum changed, peace of shi* and next that replace it, didn't
        foreach (KeyValuePair<MonoBehaviour, DirtyHelp> element in listListViewToUpdate)
        {
          testCloneListListViewToUpdate.Add(element.Key, element.Value);
        }
        // Minimum seconds between two runs of the same kind for one view. With 0.5, a sort last
        // run at 10.0 is skipped at 10.3 and stays pending until a pump after 10.5.
        float timeverify = Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.optimizationConfig.listViewAbstract;
        foreach (var element in testCloneListListViewToUpdate)
        {
                      
          // A destroyed component compares equal to null under Unity's equality, so its entry is
          // dropped.
          if (element.Key == null)
          {
            listListViewToUpdate.Remove(element.Key);
            continue;
          }

          if (element.Value.updateThisFrame)
          {
            if (!checkTime || (timeTime - element.Value.timeLastUpdateDirty > timeverify))
            {
              // The flag is cleared before the hook runs, so a hook that requests the same work
              // again leaves it pending for a later pump.
              element.Value.updateThisFrame = false;
              element.Value.listViewAbstract.UpdateDirty(element.Value.list);
              element.Value.timeLastUpdateDirty = timeTime;
            }
          }

          if (element.Value.needFilter)
          {
            if (!checkTime || (timeTime - element.Value.timeLastUpdateFilter > timeverify))
            {
              element.Value.needFilter = false;
              element.Value.listViewAbstract.FiltersDirty();
              element.Value.timeLastUpdateFilter = timeTime;
            }
          }

          if (element.Value.needSort)
          {
            if (!checkTime || (timeTime - element.Value.timeLastUpdateSort > timeverify))
            {
              element.Value.needSort = false;
              element.Value.listViewAbstract.SortingDirty();
              element.Value.timeLastUpdateSort = timeTime;
            }
          }
        }
      }
    }

    public static void DebugLogVariable()
    {
      Debug.Log("debugListViewAbstractPreventyTwoTimeDraw=" + debugListViewAbstractTwoTimeDraw);
      Debug.Log("debugListViewOldDraw=" + debugListViewOldDraw);
      Debug.Log("debugListViewAbstractPreventyTwoTimeDraw2 =" + debugListViewAbstractTwoTimeDraw2);
      Debug.Log("debugListViewOldDraw2=" + debugListViewOldDraw2);
    }

    public static void DebugVariableClear()
    {
      debugListViewOldDraw = 0;
      debugListViewAbstractTwoTimeDraw = 0;
      debugListViewOldDraw2 = 0;
      debugListViewAbstractTwoTimeDraw2 = 0;
    }
    /// <summary>
    /// OldDraw counts every request. TwoTimeDraw counts requests that arrive while the same kind is
    /// still pending. The "2" counters count the same things, but only during mid-duty.
    /// </summary>
    protected void DirtyFiltrList()
    {
      if (gamelogic.TimeController.IsInMidDuty())
      {
        debugListViewOldDraw2++;
      }
      debugListViewOldDraw++;

      // Registers the view on its first request of any kind. Dictionary.Add throws if the key is
      // already present, after the error is logged.
      if (dirtyHelp == null)
      {
        dirtyHelp = new DirtyHelp();
        dirtyHelp.listViewAbstract = this;
        if (listListViewToUpdate.ContainsKey(this))
        {
          Debug.LogError("LiestViewAbstract shoud not hapend");
        }
        listListViewToUpdate.Add(this, dirtyHelp);
      }
      if (dirtyHelp.needFilter)
      {
        debugListViewAbstractTwoTimeDraw++;
      }
      if (gamelogic.TimeController.IsInMidDuty() && dirtyHelp.needFilter)
      {
        debugListViewAbstractTwoTimeDraw2++;
      }
      dirtyHelp.needFilter = true;
    }

    /// <summary>
    /// Same bookkeeping as DirtyFiltrList, for the sort flag.
    /// </summary>
    protected void DirtySortingList()
    {
      if (gamelogic.TimeController.IsInMidDuty())
      {
        debugListViewOldDraw2++;
      }
      debugListViewOldDraw++;

      if (dirtyHelp == null)
      {
        dirtyHelp = new DirtyHelp();
        dirtyHelp.listViewAbstract = this;
        if (listListViewToUpdate.ContainsKey(this))
        {
          Debug.LogError("LiestViewAbstract shoud not hapend");
        }
        listListViewToUpdate.Add(this, dirtyHelp);
      }
      if (dirtyHelp.needSort)
      {
        debugListViewAbstractTwoTimeDraw++;
      }
      if (gamelogic.TimeController.IsInMidDuty() && dirtyHelp.needSort)
      {
        debugListViewAbstractTwoTimeDraw2++;
      }
      dirtyHelp.needSort = true;
    }

    protected void DirtyUpdateList(List<System.Object> list)
    {
      if (gamelogic.TimeController.IsInMidDuty())
      {
        debugListViewOldDraw2++;
      }
      debugListViewOldDraw++;

      if (dirtyHelp == null)
      {
        dirtyHelp = new DirtyHelp();
        dirtyHelp.listViewAbstract = this;
        if (listListViewToUpdate.ContainsKey(this))
        {
          Debug.LogError("LiestViewAbstract shoud not hapend");
        }
        listListViewToUpdate.Add(this, dirtyHelp);
      }
      // The list replaces any pending one, so two calls before a pump pass only the second list to
      // UpdateDirty.
      dirtyHelp.list = list;
      if (dirtyHelp.updateThisFrame)
      {
        debugListViewAbstractTwoTimeDraw++;
      }
      if (gamelogic.TimeController.IsInMidDuty() && dirtyHelp.updateThisFrame)
      {
        debugListViewAbstractTwoTimeDraw2++;
      }
      dirtyHelp.updateThisFrame = true;
    }
    /// <summary>
    /// These counters are static, so they total requests over all views until DebugVariableClear.
    /// </summary>
    private static int debugListViewOldDraw;
    private static int debugListViewAbstractTwoTimeDraw;

    private static int debugListViewOldDraw2;
    private static int debugListViewAbstractTwoTimeDraw2;

    private DirtyHelp dirtyHelp;
    protected abstract void UpdateDirty(List<System.Object> list);
    protected abstract void SortingDirty();
    protected abstract void FiltersDirty();

    private ScrollRect scroll;

    /// <summary>
    /// Looks on this object, then its children, caching a hit. When none exists it logs an error,
    /// returns null and searches again on the next access.
    /// </summary>
    public ScrollRect Scroll
    {
      get
      {
        if (scroll != null)
          return scroll;

        scroll = GetComponent<ScrollRect>();

        if (scroll != null)
          return scroll;

        scroll = GetComponentInChildren<ScrollRect>();

        if (scroll == null)
          Debug.LogError("ListView without scrollrect");

        return scroll;
      }
    }

    public void CenterOnItem(RectTransform rect)
    {
      if (rect != null)
      {
        // Maps the item's anchored y to a scrollbar value: an item at y -200 in content 1000 high
        // gives 1 + (-200/1000) = 0.8.
        float y = 1f + rect.anchoredPosition.y / Scroll.content.rect.height;
        Scroll.verticalScrollbar.value = y;
      }
    }
  }
}
