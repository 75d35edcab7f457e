/*
 * Reveals the children of BuidlingRoot in order of distance from an epicenter as the Radius value
 * grows. StartAnimationOnEpicenter drops a random part of them with Resample, sorts the rest
 * nearest first and starts ShowBuildings. ShowBuildings hides them all, waits for StartIt, then
 * every 0.1 seconds activates each building inside Radius. Each frame, Update copies Radius into
 * the reveal materials and the global _GlobalExtent shader value, so the shader reveal and the
 * building activation follow the same radius.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.animation
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Yields each element of 'target' with probability 'factor' and deactivates the ones skipped
		/// </summary>
		public static IEnumerable<GameObject> Resample(this IEnumerable<GameObject> target, float factor)
		{
			foreach (GameObject go in target)
			{
				// Random.value lies between 0 and 1, so a factor of 1 keeps every element and 0.5
				// keeps about half. Skipped objects are deactivated only while the sequence is
				// being enumerated.
				if (UnityEngine.Random.value <= factor)
				{
					yield return go;
				}
				else
				{
					go.SetActive(false);
				}
			}
		}
	}

	public class CityShowAnimation : MonoBehaviour
	{
		public Transform Epicenter;
		public Transform BuidlingRoot;
		public RuntimeAnimatorController AnimationCtrl;
		public Material RevealMaterial;
		public Material RevealMaterial2;
		public bool ActivateOnStart;

		public bool StartIt = false;
		private Animator radiusAnimator;
		public float Radius;
		private int index;

		public float ResampleFactor = 1.0f;

		void Start()
		{
			if (ActivateOnStart)
			{
				StartAnimation();
			}

			radiusAnimator = GetComponent<Animator>();
		}

		public void StartAnimation()
		{
			StartAnimationOnEpicenter(Epicenter.position);
		}

		private void StartAnimationOnEpicenter(Vector3 epicenter)
		{
			List<GameObject> buildingList = null;
			if (BuidlingRoot != null)
			{
				var buildingGO = BuidlingRoot.gameObject;
				buildingGO.SetActive(true);
				var buildings = Children(buildingGO).Resample(ResampleFactor);
				// ToList enumerates the lazy Resample sequence, and that is when the dropped
				// buildings get deactivated.
				buildingList = buildings.ToList();
				// Sorting by ascending distance lets the reveal loop stop at the first building
				// outside Radius, since every later one is farther away.
				buildingList.Sort(
					(o1, o2) => CompareByDist(o1, o2, epicenter));
			}

			Shader.SetGlobalFloat("_GlobalExtent", 0.0f);
			Shader.SetGlobalVector("_GlobalCenter",
				new Vector4(Epicenter.position.x, Epicenter.position.y, Epicenter.position.z, 1.0f));

			if (buildingList != null)
			{
				StartCoroutine(ShowBuildings(buildingList, epicenter));
			}
		}

		private int CompareByDist(GameObject o1, GameObject o2, Vector3 epicenter)
		{
			var d1 = epicenter - o1.transform.position;
			var d2 = epicenter - o2.transform.position;
			return d1.magnitude.CompareTo(d2.magnitude);
		}

		private static IEnumerable<GameObject> Children(GameObject parent)
		{
			var count = parent.transform.childCount; 
			for (var i = 0; i < count; i++)
			{
				yield return parent.transform.GetChild(i).gameObject;
			}
		}

		private IEnumerator ShowBuildings(List<GameObject> buildings, Vector3 epicenter)
		{
			buildings.ForEach(b =>
				{
					b.GetComponent<Animator>().SetBool("isShown", false);
					b.SetActive(false);
				}
			);

			yield return new WaitUntil(() =>
			{
                bool i = true;
                return StartIt == i;
            });

            index = 0;
			yield return new WaitForSeconds(0.1f);
			while (index < buildings.Count)
			{
				// Activates every consecutive building now inside Radius; the break stops before
				// indexing past the end once the last building is shown.
				while ((buildings[index].transform.position - epicenter).magnitude < Radius)
				{
					buildings[index].SetActive(true);
					buildings[index].GetComponent<Animator>().SetBool("isShown", true);
					index++;

					if (index >= buildings.Count)
						break;
				}

				yield return new WaitForSeconds(0.1f);
			}
		}

		void Update()
		{
			if (RevealMaterial != null)
			{
				RevealMaterial.SetFloat("_Extent", Radius);
			}

			if (RevealMaterial2 != null)
			{
				RevealMaterial2.SetFloat("_Extent", Radius);
			}

			Shader.SetGlobalFloat("_GlobalExtent", Radius);
		}

		void OnDrawGizmos()
		{
			Gizmos.DrawWireSphere(Epicenter.position, Radius);
		}
	}
}
