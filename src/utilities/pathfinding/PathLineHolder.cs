/*
 * Groups path lines by the transform that owns them, and recolors or lifts them as units are
 * selected, using colors from the serialized unitColors. PathLineFactory.CreateLine registers each
 * line here, which moves the line's rendering object under this holder; CleanOldLine destroys
 * those objects along with any other children. Lookups go through two owner-keyed dictionaries,
 * and the recoloring methods act only on owners found in them. The dictionaries hold references
 * only: removing an entry leaves the scene objects alone, and destroying children leaves the
 * entries in place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.UI.ingame;

namespace com.drarezo.utilities.pathfinding
{
	public class PathLineHolder : MonoBehaviourSingleton<PathLineHolder> {
		public UnitColors unitColors;
		public Dictionary<Transform, PathLineFactory.PathLine> toInnerPathLine = new Dictionary<Transform, PathLineFactory.PathLine> ();
		public Dictionary<Transform, PathLineFactory.PathLine> toOuterPathLine = new Dictionary<Transform, PathLineFactory.PathLine> ();
		[SerializeField] bool isFocusedOnIncident;

		public bool IsFocusedOnIncident{
			get {
				return isFocusedOnIncident;
			}
		}

		/// <summary>
		/// Only the first line per owner is stored; a later line with the same owner is still
		/// reparented but not tracked, so color and position changes skip it.
		/// </summary>
		public void AddPathLine(PathLineFactory.PathLine pathLine){
			if (pathLine.Owner != null) {
				if (!toOuterPathLine.ContainsKey(pathLine.Owner)) {
					toOuterPathLine.Add (pathLine.Owner, pathLine);
				}
			}
			// SetParent keeps the world position, so moving the renderer under the holder does not
			// shift the drawn line.
			if (pathLine.lineRender.transform.parent != this.transform) {
				pathLine.lineRender.transform.SetParent (this.transform);
			}
		}

		public void DeletePathLine(PathLineFactory.PathLine pathLine){
			// Finds the owner key by scanning the values, a linear search; only the dictionary
			// entry is removed, and the line's objects stay in the scene.
			if (toOuterPathLine.ContainsValue (pathLine)) {
				var outerPair = toOuterPathLine.First(kvp => kvp.Value == pathLine);
				toOuterPathLine.Remove (outerPair.Key);
			}	
		}

		public void DeletePathLine(Transform owner){
			if (toInnerPathLine.ContainsKey (owner)) {
				toInnerPathLine.Remove (owner);
			}	
			if (toOuterPathLine.ContainsKey (owner)) {
				toOuterPathLine.Remove (owner);
			}	
		}

	

		public void ChangePathColor(Transform owner, Color color){
			ChangePathColor(owner, color, color);
		}

		/// <summary>
		/// Applies the selected or standard color pair from unitColors, then raises or lowers the
		/// owner's lines to match.
		/// </summary>
		public void ChangePathColor(Transform owner, bool isSelected){
			if (isSelected) {
                ChangePathColor(owner, unitColors.selectedInnerPathColor, unitColors.selectedOuterPathColor);
			} else {
                ChangePathColor(owner, unitColors.standardInnerPathColor, unitColors.standardOuterPathColor);
			}
			ChangePathPosition(owner, isSelected);
		}

		/// <summary>
		/// Stores the focus flag as given, so passing false clears a focus set earlier by
		/// FocusOnIncident.
		/// </summary>
		public void ChangePathColor(Transform owner, bool isSelected, bool isFocusedOnIncident){
			ChangePathColor(owner,isSelected);
			this.isFocusedOnIncident = isFocusedOnIncident;
		}
			

		public void ChangePathColor(Transform owner, Color innerColor, Color outerColor){
			if (toInnerPathLine.ContainsKey (owner)) {
				toInnerPathLine [owner].SetColor (innerColor);
			}
			if (toOuterPathLine.ContainsKey (owner)) {
				toOuterPathLine [owner].SetColor (outerColor);
			}	
		}

		void ChangePathPosition(Transform owner, bool isSelected = false){
			if (toInnerPathLine.ContainsKey (owner)) {
				toInnerPathLine [owner].SetPosition (isSelected);
			}
			if (toOuterPathLine.ContainsKey (owner)) {
				toOuterPathLine [owner].SetPosition (isSelected);
			}		
		}

		public void ChangeAllPathColor(bool isSelected){
			if (isSelected) {
                ChangeAllPathColor(unitColors.selectedInnerPathColor, unitColors.selectedOuterPathColor, true);
			} else {
                ChangeAllPathColor(unitColors.standardInnerPathColor, unitColors.standardOuterPathColor, false);
			}
		}

		/// <summary>
		/// Uses the default isSelected of false, so every tracked line is also reset to its
		/// unraised position.
		/// </summary>
		public void ChangeAllPathColor(Color color){
			ChangeAllPathColor (color, color);
		}

		public void ChangeAllPathColor(Color innerColor, Color outerColor, bool isSelected = false){
			foreach (var pathLine in toInnerPathLine.Values) {
				pathLine.SetPosition(isSelected);
				pathLine.SetColor (innerColor);
			}
			foreach (var pathLine in toOuterPathLine.Values) {
				pathLine.SetPosition(isSelected);
                    pathLine.SetColor (outerColor);
			}

		}

		public void FocusOnIncident(){
			isFocusedOnIncident = true;
		}

		public void CleanOldLine()
        {
            var children = new List<GameObject>();
            // Children are gathered before any Destroy call, so the loop works on a fixed list of
            // objects.
            for (int ii = 0; ii < transform.childCount; ++ii)
            {
				children.Add(transform.GetChild(ii).gameObject);
            }

            foreach (var child in children)
            {
				GameObject.Destroy(child);
            }
        }
	}
}
