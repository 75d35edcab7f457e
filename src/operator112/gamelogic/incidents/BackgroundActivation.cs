/*
 * Records on/off states for named background images and applies them to the children of a
 * container. States set before the container is known are kept and applied when SetupBackground
 * runs. After that, each set also toggles the matching child at once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class BackgroundActivation
	{
		private Transform backgroundImagesContainer;

		private Dictionary<string, bool> preActivate;

		/// <summary>
		/// Before any key is set, reading returns false; after that, reading a key that was never
		/// set throws, because the dictionary indexer is used.
		/// </summary>
		public bool this[string key]
		{
			get
			{
				if (preActivate != null)
				{
					return preActivate[key];
				}
				return false;
			}
			set
			{
				if (preActivate == null)
				{
					preActivate = new Dictionary<string, bool>();
				}
				preActivate[key] = value;
				if (!(backgroundImagesContainer == null))
				{
					SetChild(key, value);
				}
			}
		}

		/// <summary>
		/// A missing child only logs a warning; the stored state stays.
		/// </summary>
		private void SetChild(string name, bool active)
		{
			Transform transform = backgroundImagesContainer.Find(name);
			if (transform == null)
			{
				Debug.LogWarningFormat("No child in background with name '{0}'", new object[1] { name });
			}
			else
			{
				transform.gameObject.SetActive(active);
			}
		}

		public void SetupBackground(Transform imagesContainer)
		{
			backgroundImagesContainer = imagesContainer;
			if (preActivate == null)
			{
				return;
			}
			foreach (KeyValuePair<string, bool> item in preActivate)
			{
				SetChild(item.Key, item.Value);
			}
		}
	}
}
