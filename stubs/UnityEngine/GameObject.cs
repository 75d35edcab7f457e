// Stand-in for UnityEngine's GameObject: components, active state and hierarchy (through its Transform).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal SceneData sceneData;
		internal bool activeSelfValue = true;

		public GameObject() : this(null) { }

		public GameObject(string name)
		{
			this.name = name ?? "New Game Object";
			var t = new Transform();
			t.go = this;
			components.Add(t);
			Host.Created(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var type in components) AddComponent(type);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is stored as the layer here; Unity accepts only layers 0 to 31 and logs an error
		/// for any other value.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool CompareTag(string tag) => this.tag == tag;
		public bool activeSelf => activeSelfValue;
		public bool activeInHierarchy => activeSelfValue && (transform.parent is Transform p ? p.gameObject.activeInHierarchy : sceneData != null && !destroyed);

		public void SetActive(bool value) => Host.SetActive(this, value);

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType) => Host.AddComponent(this, componentType);

		IEnumerable<T> Own<T>() => components.Where(c => !c.destroyed).OfType<T>();
		IEnumerable<T> Below<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (var c in Own<T>()) yield return c;
			foreach (Transform child in transform.children.ToArray())
				foreach (var c in child.gameObject.Below<T>(includeInactive)) yield return c;
		}
		IEnumerable<T> Above<T>()
		{
			for (var t = transform; t != null; t = t.parent)
				foreach (var c in t.gameObject.Own<T>()) yield return c;
		}

		public T GetComponent<T>() => Own<T>().FirstOrDefault();
		public Component GetComponent(Type type) => Own<Component>().FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => Own<T>().ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Own<T>()); }
		public T GetComponentInChildren<T>() => Below<T>(false).FirstOrDefault();
		public T GetComponentInChildren<T>(bool includeInactive) => Below<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => Below<T>(false).ToArray();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Below<T>(includeInactive).ToArray();
		/// <summary>
		/// Parents are searched whether they are active or not; Unity's GetComponentInParent
		/// without includeInactive looks only at active game objects.
		/// </summary>
		public T GetComponentInParent<T>() => Above<T>().FirstOrDefault();

		public static GameObject Find(string name)
		{
			var path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			foreach (var root in Host.LoadedRoots())
			{
				if (!root.activeInHierarchy) continue;
				if (slash < 0)
				{
					foreach (var t in root.GetComponentsInChildren<Transform>()) if (t.name == name) return t.gameObject;
				}
				else if (root.name == path.Substring(0, slash) && root.transform.Find(path.Substring(slash + 1)) is Transform t && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			// Every shape but the sphere gets a BoxCollider here; Unity gives the capsule and
			// cylinder a CapsuleCollider and the plane and quad a MeshCollider.
			foreach (var name in new[] { "MeshFilter", "MeshRenderer", type == PrimitiveType.Sphere ? "SphereCollider" : "BoxCollider" })
				if (typeof(GameObject).Assembly.GetType("UnityEngine." + name) is Type t) go.AddComponent(t);
			// A quad is flat: its collider has no depth.
			if (type == PrimitiveType.Quad) go.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f);
			return go;
		}
	}
}
