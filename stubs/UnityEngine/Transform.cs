// Stand-in for UnityEngine's Transform: hierarchy, siblings and world/local position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	/// <summary>
	/// This lacks Unity's eulerAngles, LookAt, InverseTransformDirection, TransformVector and
	/// matrix properties.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }

		public Vector3 position
		{
			get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
			set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentValue == null ? localRot : parentValue.rotation * localRot;
			set => localRot = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
		}

		/// <summary>
		/// This multiplies the scales down the chain and ignores rotation, while Unity derives
		/// lossyScale from the world matrix, so the two differ when a rotated parent has
		/// non-uniform scale.
		/// </summary>
		public Vector3 lossyScale => parentValue == null ? localScl : Vector3.Scale(parentValue.lossyScale, localScl);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 position)
		{
			var p = localPosition + localRot * Vector3.Scale(localScl, position);
			return parentValue == null ? p : parentValue.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			var p = parentValue == null ? position : parentValue.InverseTransformPoint(position);
			p = Quaternion.Inverse(localRot) * (p - localPosition);
			return new Vector3(Div(p.x, localScl.x), Div(p.y, localScl.y), Div(p.z, localScl.z));
		}

		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

		public void Translate(Vector3 translation) => position += TransformDirection(translation);
		public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Rotate(Vector3 eulers) => localRot = localRot * Quaternion.Euler(eulers);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			if (relativeTo == Space.Self) Rotate(eulers);
			else rotation = Quaternion.Euler(eulers) * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
		public void Rotate(Vector3 axis, float angle) => localRot = localRot * Quaternion.AngleAxis(angle, axis);

		public Transform parent { get => parentValue; set => SetParent(value, true); }
		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentValue) return;
			for (var p = parent; p != null; p = p.parentValue)
				if (p == this) { Debug.LogError("Cannot make a Transform a child of itself or of its children"); return; }
			var pos = position;
			var rot = rotation;
			var scl = lossyScale;
			Host.Reparent(this, parent);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				localScl = parentValue == null ? scl : new Vector3(Div(scl.x, parentValue.lossyScale.x), Div(scl.y, parentValue.lossyScale.y), Div(scl.z, parentValue.lossyScale.z));
			}
		}

		public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				var next = (Transform)null;
				foreach (var c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		List<Transform> Siblings => parentValue != null ? parentValue.children : Host.RootList(gameObject);
		public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? 0;
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void SetSiblingIndex(int index)
		{
			var list = Siblings;
			if (list == null) return;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
			if (parentValue != null) Host.ChildrenChanged(parentValue);
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}

		internal void CopyLocal(Transform from) { localPos = from.localPos; localRot = from.localRot; localScl = from.localScl; }
	}
}
