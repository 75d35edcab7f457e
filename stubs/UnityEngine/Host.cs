// Stand-in for the engine's player loop (not Unity API): start-up, scenes and prefabs, the frame loop, the magic-method calls and the coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class Host
	{
		public static float FrameStep { get; set; } = 1f / 30f;
		internal static event Action FrameStarted;
		internal static event Action FrameEnded;

		internal static readonly List<(string name, Action build)> sceneBuilds = new List<(string, Action)>();
		internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
		internal static SceneData activeScene;
		static SceneData ddolScene, buildingScene;
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly List<Action> pending = new List<Action>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Coroutine> endOfFrame = new List<Coroutine>();
		static readonly List<(Object obj, double time)> destroyQueue = new List<(Object, double)>();
		static readonly Dictionary<(Type, string), MethodInfo> magic = new Dictionary<(Type, string), MethodInfo>();
		static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };
		static int deferDepth;
		static double time, unscaledTime, sinceLevelLoad;

		static Host() { Init(); }

		static void Init()
		{
			activeScene = new SceneData("", -1) { loaded = true };
			loadedScenes.Add(activeScene);
			ddolScene = new SceneData("DontDestroyOnLoad", -1) { loaded = true };
		}

		// ---- start-up and registrations

		public static void Start(Assembly gameAssembly)
		{
			Type[] types;
			try { types = gameAssembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
			var methods = types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null).ToList();
			foreach (var x in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) Invoke(x.m, null);
			if (sceneBuilds.Count > 0) LoadNow(0, LoadSceneMode.Single);
			// Every load type other than BeforeSceneLoad runs here, after the first scene is
			// built; in Unity, SubsystemRegistration, AfterAssembliesLoaded and BeforeSplashScreen
			// methods run before the BeforeSceneLoad ones.
			foreach (var x in methods.Where(x => x.a.loadType != RuntimeInitializeLoadType.BeforeSceneLoad)) Invoke(x.m, null);
		}

		public static void RegisterScene(string name, Action build)
		{
			int i = sceneBuilds.FindIndex(s => s.name == name);
			if (i >= 0) sceneBuilds[i] = (name, build); else sceneBuilds.Add((name, build));
		}

		// The prefab leaves its scene: it is an asset, gets no more calls, and Instantiate copies it. Build it
		// inside a scene build or inactive, so that its scripts' Awake does not run on the template.
		public static void RegisterPrefab(string name, GameObject prefab)
		{
			bool was = prefab.activeInHierarchy;
			var t = prefab.transform;
			if (t.parentValue != null) Reparent(t, null);
			prefab.sceneData?.roots.Remove(t);
			prefab.sceneData = null;
			if (was) Deactivate(prefab);
			prefabs[name] = prefab;
		}

		// A call that the scene or prefab file sets on an event (a button's On Click list): the object's method runs
		// on each Invoke, before the runtime listeners, and copies of the object keep it.
		public static void AddPersistentListener(Events.UnityEventBase unityEvent, Object target, string methodName)
		{
			unityEvent.AddPersistentCall(target, methodName);
		}

		public static GameObject FindPrefab(string name) => prefabs.TryGetValue(name, out var p) && p != null ? p : null;

		public static void Reset()
		{
			var roots = LoadedRoots().Concat(prefabs.Values).ToArray();
			// As the engine closes its scenes: every object is disabled before any is destroyed.
			foreach (var go in roots) if (!go.destroyed && go.activeInHierarchy) Deactivate(go);
			foreach (var go in roots) DestroyTree(go, false);
			foreach (var list in new IList[] { behaviours, coroutines, endOfFrame, destroyQueue, pending, loadedScenes, sceneBuilds }) list.Clear();
			prefabs.Clear();
			buildingScene = null;
			deferDepth = 0;
			time = unscaledTime = sinceLevelLoad = 0;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Time.captureFramerate = 0;
			SetTime(0f);
			SceneManager.ClearEvents();
			Init();
		}

		// ---- the frame loop

		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Frame();
			}
			return condition();
		}

		public static void Frame()
		{
			// Every frame advances by the same step, so deltaTime is constant; Unity measures the
			// real time since the previous frame unless captureFramerate is set.
			float step = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : FrameStep;
			Time.frameCount++;
			time += step * Time.timeScale;
			sinceLevelLoad += step * Time.timeScale;
			unscaledTime += step;
			SetTime(step);
			var ops = pending.ToArray();
			pending.Clear();
			foreach (var op in ops) Guard(op);
			Guard(FrameStarted);
			foreach (var mb in behaviours.ToArray())
				if (!mb.started && mb.onEnabled && mb.isActiveAndEnabled)
				{
					mb.started = true;
					if (Call(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
				}
			// This loop has no fixed-step pass, so FixedUpdate is never called; Unity runs
			// FixedUpdate zero or more times in each frame, before Update.
			ForEnabled("Update");
			foreach (var co in coroutines.ToArray())
				if (!co.done && !(co.wait is WaitForEndOfFrame) && Ready(co)) Step(co);
			ForEnabled("LateUpdate");
			var ends = endOfFrame.ToArray();
			endOfFrame.Clear();
			foreach (var co in ends) Step(co);
			for (int i = 0; i < destroyQueue.Count; i++)
				if (destroyQueue[i].time <= time) { var obj = destroyQueue[i].obj; destroyQueue.RemoveAt(i--); DestroyNow(obj); }
			Guard(FrameEnded);
		}

		static void SetTime(float step)
		{
			Time.deltaTime = step * Time.timeScale;
			Time.unscaledDeltaTime = step;
			Time.time = (float)time;
			// realtimeSinceStartup follows the unscaled frame clock, so it stands still between
			// Frame calls and ignores real elapsed time; in Unity it reads the wall clock.
			Time.unscaledTime = Time.realtimeSinceStartup = (float)unscaledTime;
			Time.timeSinceLevelLoad = (float)sinceLevelLoad;
		}

		static void ForEnabled(string method)
		{
			foreach (var mb in behaviours.ToArray())
				if (mb.started && mb.onEnabled && !mb.destroyed && mb.enabled && Magic(mb.GetType(), method) != null) Call(mb, method);
		}

		static void Guard(Action action)
		{
			try { action?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
		}

		static object Invoke(MethodInfo m, object target)
		{
			try { return m.Invoke(target, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			return null;
		}

		static MethodInfo Magic(Type type, string name)
		{
			if (magic.TryGetValue((type, name), out var m)) return m;
			for (var t = type; m == null && t != null && !coreTypes.Contains(t); t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return magic[(type, name)] = m;
		}

		internal static object Call(Object target, string name)
		{
			var m = Magic(target.GetType(), name);
			return m == null ? null : Invoke(m, target);
		}

		// ---- objects and the lifecycle

		internal static void Created(GameObject go)
		{
			go.sceneData = buildingScene ?? activeScene ?? ddolScene;
			go.sceneData.roots.Add(go.transform);
		}

		internal static List<Transform> RootList(GameObject go) => go.sceneData?.roots;

		internal static GameObject[] LoadedRoots() => loadedScenes.SelectMany(s => s.roots).Concat(ddolScene.roots).Select(t => t.gameObject).ToArray();

		internal static IEnumerable<Object> FindActive(Type type)
		{
			foreach (var root in LoadedRoots())
				foreach (var t in root.GetComponentsInChildren<Transform>())
				{
					if (type.IsInstanceOfType(t.gameObject)) yield return t.gameObject;
					foreach (var c in t.gameObject.components.ToArray())
						if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
				}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				foreach (var so in ScriptableObject.Live.Select(kv => kv.Key).Where(so => !so.destroyed && type.IsInstanceOfType(so)).ToArray()) yield return so;
		}

		// Every live object, also inactive ones, prefabs and ScriptableObjects (for Resources.FindObjectsOfTypeAll).
		internal static IEnumerable<Object> AllObjects()
		{
			foreach (var root in LoadedRoots().Concat(prefabs.Values.Where(p => p != null)).ToArray())
				foreach (var t in root.GetComponentsInChildren<Transform>(true))
				{
					yield return t.gameObject;
					foreach (var c in t.gameObject.components.ToArray()) if (!c.destroyed && !(c is Transform)) yield return c;
					yield return t;
				}
			foreach (var so in ScriptableObject.Live.Select(kv => kv.Key).Where(so => !so.destroyed).ToArray()) yield return so;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (go.destroyed || type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent failed: " + type + " on " + go.name);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
			{
				Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
				return null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			go.components.Add(c);
			if (c is MonoBehaviour mb)
			{
				behaviours.Add(mb);
				if (deferDepth == 0 && go.activeInHierarchy) Wake(mb);
			}
			return c;
		}

		static Transform ReplaceTransform(GameObject go, Type type)
		{
			var old = go.transform;
			if (type.IsInstanceOfType(old)) return old;
			var t = (Transform)Activator.CreateInstance(type, true);
			t.go = go;
			t.CopyLocal(old);
			t.parentValue = old.parentValue;
			var list = old.parentValue != null ? old.parentValue.children : go.sceneData?.roots;
			if (list != null) list[list.IndexOf(old)] = t;
			foreach (var child in old.children) { child.parentValue = t; t.children.Add(child); }
			go.components[0] = t;
			old.destroyed = true;
			return t;
		}

		// Behaviours inside their Awake: an activation that Awake starts (an Instantiate) leaves their OnEnable to after it.
		static readonly HashSet<MonoBehaviour> awakening = new HashSet<MonoBehaviour>();

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken) { mb.awoken = true; awakening.Add(mb); Call(mb, "Awake"); awakening.Remove(mb); }
			if (!mb.onEnabled && mb.enabled && !mb.destroyed && mb.go.activeInHierarchy && !awakening.Contains(mb)) { mb.onEnabled = true; Call(mb, "OnEnable"); }
		}

		static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb); else if (c is Playables.PlayableDirector d) d.Activated();
			foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour mb)
				{
					StopCoroutines(mb, null, null);
					if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
				}
			foreach (var child in go.transform.children.ToArray()) if (child.gameObject.activeSelfValue) Deactivate(child.gameObject);
		}

		static void EndDefer()
		{
			if (--deferDepth == 0) foreach (var root in LoadedRoots()) Activate(root);
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.activeSelfValue == value) return;
			bool was = go.activeInHierarchy;
			go.activeSelfValue = value;
			if (was && !go.activeInHierarchy) Deactivate(go);
			else if (!was && go.activeInHierarchy && deferDepth == 0) Activate(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || !mb.awoken || mb.destroyed || !mb.go.activeInHierarchy) return;
			if (mb.enabled && !mb.onEnabled) { mb.onEnabled = true; Call(mb, "OnEnable"); }
			else if (!mb.enabled && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
		}

		internal static void Reparent(Transform t, Transform parent)
		{
			var go = t.gameObject;
			bool was = go.activeInHierarchy;
			var old = t.parentValue;
			var scene = t.root.gameObject.sceneData;
			if (old != null) old.children.Remove(t); else scene?.roots.Remove(t);
			t.parentValue = parent;
			// Only OnTransformChildrenChanged on the old and new parents is called; Unity also
			// calls OnTransformParentChanged on the moved transform and its children.
			if (parent != null) { parent.children.Add(t); go.sceneData = null; }
			else { go.sceneData = scene; scene?.roots.Add(t); }
			if (old != null) ChildrenChanged(old);
			if (parent != null) ChildrenChanged(parent);
			if (was && !go.activeInHierarchy) Deactivate(go);
			else if (!was && go.activeInHierarchy && deferDepth == 0) Activate(go);
		}

		internal static void ChildrenChanged(Transform parent)
		{
			foreach (var c in parent.gameObject.components.ToArray())
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed && parent.gameObject.activeInHierarchy) Call(mb, "OnTransformChildrenChanged");
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			// An object anywhere in a hierarchy moves its whole root to the DontDestroyOnLoad
			// scene; Unity does this only for root objects and components on them, and logs a
			// warning for any other object.
			var root = go.transform.root;
			var sd = root.gameObject.sceneData;
			if (sd == null || sd == ddolScene) return;
			sd.roots.Remove(root);
			root.gameObject.sceneData = ddolScene;
			ddolScene.roots.Add(root);
		}

		internal static void Destroy(Object obj, float delay)
		{
			if ((object)obj != null && !obj.destroyed) destroyQueue.Add((obj, time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			switch (obj)
			{
				case GameObject go: DestroyTree(go, true); break;
				case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
				case Component c:
					if (c is MonoBehaviour mb)
					{
						StopCoroutines(mb, null, null);
						if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
						if (mb.awoken) Call(mb, "OnDestroy");
						behaviours.Remove(mb);
					}
					c.go.components.Remove(c);
					c.destroyed = true;
					break;
				default:
					if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
					obj.destroyed = true;
					break;
			}
		}

		static void DestroyTree(GameObject go, bool detach)
		{
			if (go.destroyed) return;
			if (go.activeInHierarchy) Deactivate(go);
			DestroyRec(go);
			var t = go.transform;
			if (!detach) return;
			if (t.parentValue != null) { t.parentValue.children.Remove(t); ChildrenChanged(t.parentValue); }
			else go.sceneData?.roots.Remove(t);
		}

		static void DestroyRec(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour mb)
				{
					StopCoroutines(mb, null, null);
					if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
					behaviours.Remove(mb);
				}
			foreach (var child in go.transform.children.ToArray()) DestroyRec(child.gameObject);
			foreach (var c in go.components) c.destroyed = true;
			go.destroyed = true;
		}

		// ---- Instantiate: a copy of the tree; references into the tree point at the copies, others are shared

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool keepOpen = false)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = original is Material material ? new Material(material) : (Object)CreateLike(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject) { Call(copy, "Awake"); Call(copy, "OnEnable"); }
				return copy;
			}
			deferDepth++;
			var go = CloneTree(srcGo, map);
			go.name = srcGo.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			var t = go.transform;
			if (parent != null) Reparent(t, parent);
			if (parent == null || worldPositionStays) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
			if (!keepOpen) EndClone(t);
			return (Object)map[original];
		}

		internal static void EndClone(Transform t) => EndDefer();

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
			go.activeSelfValue = src.activeSelfValue;
			map[src] = go;
			if (src.transform.GetType() != typeof(Transform)) ReplaceTransform(go, src.transform.GetType());
			go.transform.CopyLocal(src.transform);
			map[src.transform] = go.transform;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)CreateLike(c.GetType());
				copy.go = go;
				go.components.Add(copy);
				map[c] = copy;
				if (c is Behaviour b && !b.enabled) ((Behaviour)copy).enabled = false;
				if (copy is MonoBehaviour mb) behaviours.Add(mb);
			}
			foreach (var child in src.transform.children.ToArray())
				Reparent(CloneTree(child.gameObject, map).transform, go.transform);
			return go;
		}

		static object CreateLike(Type type) =>
			type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);

		// Copies what Unity serializes: public and [SerializeField] fields of the game's types, all fields of the stand-ins.
		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (var type = src.GetType(); type != null && !coreTypes.Contains(type); type = type.BaseType)
			{
				bool stub = type.Assembly == typeof(Host).Assembly;
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || !stub && (f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
					if (TryCopy(f.GetValue(src), map, stub, out var value)) f.SetValue(dst, value);
				}
			}
		}

		static bool TryCopy(object v, Dictionary<object, object> map, bool stub, out object result)
		{
			result = v;
			// A null reference stays null in the copy; Unity's serializer fills a null field of a
			// [Serializable] class type with a new instance.
			if (v == null) return true;
			if (v is Object o) { if (map.TryGetValue(o, out var mapped)) result = mapped; return true; }
			var type = v.GetType();
			if (type.IsValueType || v is string) return true;
			// Two fields that point to one plain object still share a single copy here; Unity's
			// default serialization gives each field its own copy.
			if (map.TryGetValue(v, out var seen)) { result = seen; return true; }
			if (v is Delegate d)
			{
				if (!stub) return false;
				Delegate copy = null;
				foreach (var part in d.GetInvocationList())
					copy = Delegate.Combine(copy, part.Target != null && map.TryGetValue(part.Target, out var target) ? Delegate.CreateDelegate(part.GetType(), target, part.Method) : part);
				result = copy;
				return true;
			}
			if (v is Array a)
			{
				var copy = Array.CreateInstance(type.GetElementType(), a.Length);
				map[v] = result = copy;
				for (int i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), map, stub, out var e)) copy.SetValue(e, i);
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(type);
				map[v] = result = copy;
				foreach (var e in (IList)v) copy.Add(TryCopy(e, map, stub, out var ce) ? ce : null);
				return true;
			}
			if (type.Assembly == typeof(object).Assembly || !(type.Assembly == typeof(Host).Assembly || type.IsDefined(typeof(SerializableAttribute), false))) return false;
			var obj = CreateLike(type);
			map[v] = result = obj;
			CopyFields(v, obj, map);
			return true;
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (mb.destroyed || !mb.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = mb, routine = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour mb, IEnumerator routine, Coroutine handle)
		{
			foreach (var co in coroutines.ToArray())
				if (handle != null ? co == handle : co.owner == mb && (routine == null || co.routine == routine)) Finish(co);
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
			endOfFrame.Remove(co);
		}

		static bool Ready(Coroutine co)
		{
			switch (co.wait)
			{
				case WaitForSeconds _: return time >= co.resumeTime && Time.frameCount >= co.resumeFrame;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount >= co.resumeFrame;
			}
		}

		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(co); return; }
				if (co.done) return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Finish(co); return; }
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.wait = y;
				co.resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds w) co.resumeTime = time + w.seconds;
				else if (y is WaitForEndOfFrame) endOfFrame.Add(co);
				return;
			}
		}

		// ---- scenes

		internal static int SceneIndex(string name)
		{
			name = Path.GetFileNameWithoutExtension(name ?? "");
			return sceneBuilds.FindIndex(s => s.name == name);
		}

		internal static AsyncOperation QueueLoad(int index, string name, LoadSceneMode mode)
		{
			if (index < 0 || index >= sceneBuilds.Count)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			var op = new AsyncOperation();
			Action load = null;
			load = () =>
			{
				if (!op.allowSceneActivation) { op.progressValue = 0.9f; pending.Add(load); return; }
				LoadNow(index, mode);
				op.Finish();
			};
			pending.Add(load);
			return op;
		}

		internal static AsyncOperation QueueUnload(SceneData sd)
		{
			if (sd == null || !sd.loaded || loadedScenes.Count < 2)
			{
				Debug.LogError("Unloading the scene failed: it is not loaded, or it is the last loaded scene.");
				return null;
			}
			var op = new AsyncOperation();
			pending.Add(() => { UnloadNow(sd); op.Finish(); });
			return op;
		}

		static void LoadNow(int index, LoadSceneMode mode)
		{
			var sd = new SceneData(sceneBuilds[index].name, index) { loaded = true };
			var previous = activeScene;
			var old = loadedScenes.ToArray();
			loadedScenes.Add(sd);
			if (mode == LoadSceneMode.Single)
			{
				activeScene = sd;
				foreach (var s in old) UnloadNow(s);
				sinceLevelLoad = 0;
				Time.timeSinceLevelLoad = 0f;
			}
			var outer = buildingScene;
			buildingScene = sd;
			deferDepth++;
			try { sceneBuilds[index].build?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { buildingScene = outer; EndDefer(); }
			if (activeScene != previous) Guard(() => SceneManager.RaiseActiveChanged(new Scene(previous), new Scene(activeScene)));
			Guard(() => SceneManager.RaiseLoaded(new Scene(sd), mode));
		}

		static void UnloadNow(SceneData sd)
		{
			if (!sd.loaded) return;
			foreach (var root in sd.roots.ToArray()) if (root.gameObject.activeInHierarchy) Deactivate(root.gameObject);
			foreach (var root in sd.roots.ToArray()) DestroyTree(root.gameObject, false);
			sd.roots.Clear();
			sd.loaded = false;
			loadedScenes.Remove(sd);
			if (activeScene == sd) SetActiveScene(loadedScenes.FirstOrDefault());
			Guard(() => SceneManager.RaiseUnloaded(new Scene(sd)));
		}

		internal static void SetActiveScene(SceneData sd)
		{
			var previous = activeScene;
			activeScene = sd;
			if (previous != sd && sd != null) Guard(() => SceneManager.RaiseActiveChanged(new Scene(previous), new Scene(sd)));
		}
	}
}
