/*
 * Keeps inactive prefab instances in stacks keyed by GameObject name, so objects can be reused
 * instead of created. The constructor loads right away: it walks each prefab set in the database
 * and, for every item marked as pooled, calls SetAmount to reach that item's initial count.
 * SetAmount fills the gap by instantiating disabled clones through AddToPool, or trims the surplus
 * by popping stacks through GetFromPool and destroying those objects. Stack instances themselves
 * are recycled through a SimplePool whenever GetFromPool empties a name's stack with canExpand
 * false.
 */
using System;
using System.Collections.Generic;
using Call911.General;
using UnityEngine;

namespace com.drarezo.utilities
{
	public class PrefabsPool
	{
		public PrefabsDatabase DatabaseToInitialize;
		public readonly Dictionary<string, Stack<GameObject>> objects = new Dictionary<string, Stack<GameObject>>();
		/// <summary>
		/// Supplies and takes back the per-name stacks, so names that empty and refill reuse Stack
		/// objects.
		/// </summary>
		private SimplePool<Stack<GameObject>> stackPool = new SimplePool<Stack<GameObject>>(null);

		public PrefabsPool(PrefabsDatabase database)
		{
			this.DatabaseToInitialize = database;
			this.StartLoading(new object[0]);
		}

		public void StartLoading(params object[] args)
		{
			// Without a database nothing is preloaded.
			if (DatabaseToInitialize == null)
			{
				Debug.LogError("Pool not initialized, but still usable");
				return;
			}

			foreach (var prefabsSet in DatabaseToInitialize.PrefabsSources)
			{
				if (prefabsSet == null)
				{
					continue;
				}
				foreach (var prefab in prefabsSet.Prefabs)
				{
					if (prefab != null && prefab.isPooled)
					{
						this.SetAmount(prefab.prefab, prefab.initialPool);
					}
				}
			}
		}

		public void SetAmount(GameObject obj, int amount)
		{
			try
			{
				if (obj == null)
				{

					return;
				}
				// Counting and lookup both use the prefab's name, which is why each clone below is
				// renamed to match it.
				int objectCount = this.GetObjectCount(obj.name);
				if (objectCount < amount)
				{
					// Example: 2 pooled and amount 5 gives 3 new clones; 5 pooled and amount 2
					// destroys 3 in the else branch; equal counts do nothing.
					for (int i = 0; i < amount - objectCount; i++)
					{
						GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(obj);
						gameObject.name = obj.name;
						gameObject.SetActive(false);
						this.AddToPool(gameObject);
					}
				}
				else
				{
					for (int j = 0; j < objectCount - amount; j++)
					{
						// Passing false drops the name's entry once its stack empties, so trimming
						// to zero leaves GetObjectCount at 0.
						GameObject fromPool = this.GetFromPool(obj.name, false);
						UnityEngine.Object.Destroy(fromPool);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Missing object with amount " + amount);
				Debug.LogException(e);
			}
		}

		public void AddToPool(GameObject obj)
		{
			if (this.objects.ContainsKey(obj.name))
			{
				this.objects[obj.name].Push(obj);
			}
			else
			{
				Stack<GameObject> stack = this.stackPool.GetObject();
				stack.Push(obj);
				this.objects.Add(obj.name, stack);
			}
			// Every pooled object is reparented under the database's transform, with
			// worldPositionStays false.
			obj.transform.SetParent(DatabaseToInitialize.transform, false);
		}

		public GameObject GetFromPool(string prefabName, bool canExpand)
		{
			// Returns null when the name is unknown or its stack is empty, so callers must check
			// for null.
			if (this.objects.ContainsKey(prefabName) && this.objects[prefabName].Count > 0)
			{
				GameObject result = this.objects[prefabName].Pop();
				if (!canExpand && this.objects[prefabName].Count == 0)
				{
					this.stackPool.ReturnObject(this.objects[prefabName]);
					this.objects.Remove(prefabName);
				}
				return result;
			}
			return null;
		}

		public int GetObjectCount(string prefabName)
		{
			if (this.objects.ContainsKey(prefabName))
			{
				return this.objects[prefabName].Count;
			}
			return 0;
		}
	}
}
