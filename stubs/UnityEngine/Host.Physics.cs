// Stand-in host, physics part (not Unity API): at the end of each frame, trigger and collision messages from collider bounds overlap, and mouse messages from the cameras' rays through the mouse position.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Host
	{
		static readonly bool physicsHooked = HookPhysics();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
		static GameObject mouseOver;

		static bool HookPhysics()
		{
			FrameEnded += PhysicsFrame;
			return true;
		}

		static void PhysicsFrame()
		{
			Collider.all.RemoveWhere(c => c.destroyed);
			Camera.all.RemoveWhere(c => c.destroyed);
			var colliders = Collider.all.Where(c => c.Active).ToList();
			var cameras = Camera.all.Where(c => c.isActiveAndEnabled && c.targetTexture == null).ToList();
			Guard(() => Contacts(colliders));
			Guard(() => MouseMessages(colliders, cameras));
		}

		// Pairs with a Rigidbody on at least one side: triggers enter and exit, solid contacts stay.
		static void Contacts(List<Collider> colliders)
		{
			var now = new HashSet<(Collider, Collider)>();
			var bounds = colliders.Select(c => c.bounds).ToArray();
			var bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
			for (int i = 0; i < colliders.Count; i++)
			{
				if (bodies[i] == null)
					continue;
				for (int j = 0; j < colliders.Count; j++)
				{
					if (i == j || bodies[j] != null && (j < i || bodies[j] == bodies[i]) || !bounds[i].Intersects(bounds[j]))
						continue;
					Collider a = colliders[i], b = colliders[j];
					if (a.isTrigger || b.isTrigger)
						now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
					else if (!bodies[i].isKinematic || bodies[j] != null && !bodies[j].isKinematic)
					{
						Send(a, "OnCollisionStay", new Collision { collider = b });
						Send(b, "OnCollisionStay", new Collision { collider = a });
					}
				}
			}
			foreach (var (a, b) in now)
				if (!triggerPairs.Contains((a, b)))
				{
					Send(a, "OnTriggerEnter", b);
					Send(b, "OnTriggerEnter", a);
				}
			// A pair that ends because a side was disabled or destroyed gets no exit.
			foreach (var (a, b) in triggerPairs)
				if (!now.Contains((a, b)) && a.Active && b.Active)
				{
					Send(a, "OnTriggerExit", b);
					Send(b, "OnTriggerExit", a);
				}
			triggerPairs = now;
		}

		// The object under the mouse is the nearest hit of the frontmost camera whose ray hits something.
		static void MouseMessages(List<Collider> colliders, List<Camera> cameras)
		{
			GameObject over = null;
			foreach (Camera camera in cameras.OrderByDescending(c => c.depth))
			{
				Ray ray = camera.ScreenPointToRay(Input.mousePosition);
				var hits = Physics.Cast(colliders, ray.origin, ray.direction, camera.farClipPlane, camera.cullingMask & Physics.DefaultRaycastLayers);
				if (hits.Count > 0)
				{
					over = hits[0].collider.gameObject;
					break;
				}
			}
			if (over != mouseOver)
			{
				if (mouseOver != null)
					Send(mouseOver, "OnMouseExit", null);
				mouseOver = over;
				if (over != null)
					Send(over, "OnMouseEnter", null);
			}
			if (over != null && Input.GetMouseButtonDown(0))
				Send(over, "OnMouseDown", null);
		}

		// To the collider's object and, if another, its Rigidbody's object; disabled scripts get them too, as in Unity.
		static void Send(Collider to, string name, object arg)
		{
			Send(to.gameObject, name, arg);
			Rigidbody body = to.attachedRigidbody;
			if (body != null && body.gameObject != to.gameObject)
				Send(body.gameObject, name, arg);
		}

		static void Send(GameObject to, string name, object arg)
		{
			foreach (MonoBehaviour mb in to.GetComponents<MonoBehaviour>())
			{
				MethodInfo m = Message(mb.GetType(), name);
				if (m == null)
					continue;
				try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
		}

		static MethodInfo Message(Type type, string name)
		{
			if (messages.TryGetValue((type, name), out var m))
				return m;
			for (var t = type; m == null && t != null && !coreTypes.Contains(t); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			return messages[(type, name)] = m;
		}
	}
}
