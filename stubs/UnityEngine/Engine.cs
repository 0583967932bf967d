// Stand-in for the Unity engine's player loop: the object registry, the life cycle (Awake, OnEnable,
// Start, FixedUpdate, Update, coroutines, LateUpdate, OnDisable, OnDestroy, called by reflection),
// scene building and loading, Instantiate's clone, timers for delayed calls and animation events,
// and a queue for calls posted from the Java side. Not part of the real engine's API: the start
// (example/) and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static List<GameObject> objects = new List<GameObject>();
		static bool building;
		static List<MonoBehaviour> pending = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Timer> timers = new List<Timer>();
		static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, KeyValuePair<int, Action>> scenes = new Dictionary<string, KeyValuePair<int, Action>>();
		static string levelToLoad;
		static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		class Timer { public float at; public int frame; public bool unscaled; public Action action; }

		/// <summary>Clears everything: a new process, for the start and for each test.</summary>
		public static void Reset()
		{
			foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
			objects.Clear(); pending.Clear(); errors.Clear(); coroutines.Clear(); timers.Clear(); destroyQueue.Clear();
			scenes.Clear(); levelToLoad = null; building = false;
			Time.Reset(); Input.Reset(); PlayerPrefs.DeleteAll(); Camera.main = null;
			Application.loadedLevel = -1; Application.loadedLevelName = null; Application.paused = false;
			UnityEngine.Advertisements.Advertisement.Reset();
		}

		internal static void Register(GameObject go) { objects.Add(go); }
		public static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed); }
		internal static IEnumerable<GameObject> Roots() { return AllObjects().Where(o => o.transform.parentT == null); }

		// ---- life cycle ----

		internal static MethodInfo Method(Type type, string name, int args)
		{
			string key = type.FullName + ":" + name + ":" + args;
			MethodInfo m;
			if (methodCache.TryGetValue(key, out m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args && !mi.ContainsGenericParameters);
			methodCache[key] = m;
			return m;
		}

		/// <summary>Calls a method by name with its argument, or without one when it takes none.</summary>
		internal static bool Invoke(object target, string name, object arg)
		{
			var m = Method(target.GetType(), name, 1);
			object[] args = new object[] { arg };
			if (m == null || (arg != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(arg) && !m.GetParameters()[0].ParameterType.IsPrimitive))
			{
				m = Method(target.GetType(), name, 0);
				args = new object[0];
			}
			else if (arg == null && m.GetParameters()[0].ParameterType.IsValueType)
			{
				args[0] = Activator.CreateInstance(m.GetParameters()[0].ParameterType);
			}
			if (m == null) return false;
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			return true;
		}

		/// <summary>Exceptions thrown by the game's callbacks, logged and passed over as the engine does.</summary>
		public static List<Exception> errors = new List<Exception>();

		static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				errors.Add(e);
				Debug.LogException(e);
			}
		}

		static void Call(MonoBehaviour mb, string name)
		{
			var m = Method(mb.GetType(), name, 0);
			if (m != null) Guard(() => m.Invoke(mb, null));
		}

		static void Activate(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.go.activeInHierarchy) return;
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (mb.enabled && !mb.enabledCalled && !mb.destroyed && mb.go.activeInHierarchy) { mb.enabledCalled = true; Call(mb, "OnEnable"); }
		}

		static void Deactivate(MonoBehaviour mb)
		{
			// This also runs when only the behaviour is disabled, so its coroutines stop. Unity
			// stops coroutines only when the GameObject is deactivated or the behaviour is
			// destroyed, not when enabled turns false.
			StopCoroutines(mb);
			if (mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
		}

		static List<GameObject> Subtree(GameObject go)
		{
			var list = new List<GameObject> { go };
			for (int i = 0; i < list.Count; i++) foreach (var ch in list[i].transform.children) list.Add(ch.go);
			return list;
		}

		static IEnumerable<MonoBehaviour> Behaviours(IEnumerable<GameObject> gos) { return gos.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList(); }

		internal static void ComponentAdded(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null) return;
			if (building) pending.Add(mb);
			else Activate(mb);
		}

		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			if (building) return;
			var gos = Subtree(go).Where(g => g == go || g.activeSelfFlag).Where(g => g.activeInHierarchy == active);
			foreach (var mb in Behaviours(gos)) { if (active) Activate(mb); else Deactivate(mb); }
		}

		internal static void EnabledChanged(Behaviour b, bool value)
		{
			var mb = b as MonoBehaviour;
			if (building || mb == null || !mb.go.activeInHierarchy) return;
			if (value) Activate(mb); else Deactivate(mb);
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float delay) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		static void DestroyNow(Object obj)
		{
			if (!obj) return;
			var go = obj as GameObject;
			if (go != null)
			{
				var tree = Subtree(go);
				foreach (var mb in Behaviours(tree)) Deactivate(mb);
				foreach (var mb in Behaviours(tree)) if (mb.awoken) Call(mb, "OnDestroy");
				foreach (var g in tree) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
				if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
				objects.RemoveAll(o => o.destroyed);
				return;
			}
			var comp = (Component)obj;
			var b = comp as MonoBehaviour;
			if (b != null) { Deactivate(b); if (b.awoken) Call(b, "OnDestroy"); }
			comp.destroyed = true;
			comp.go.components.Remove(comp);
		}

		// ---- coroutines and timers ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { routine = routine, owner = owner };
			// An inactive owner gets a Coroutine that never runs, and nothing is logged; Unity
			// logs an error that the coroutine couldn't be started because the game object is
			// inactive.
			if (!owner.go.activeInHierarchy) return co;
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (var co in coroutines) if (co.owner == (object)owner) co.done = true;
		}

		static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch { co.done = true; throw; }
			if (!more) { co.done = true; return; }
			var cur = co.routine.Current;
			co.waitUntil = float.NegativeInfinity;
			co.frame = Time.frameCount + 1;
			co.nested = null;
			if (cur is WaitForSeconds) co.waitUntil = Time.time + ((WaitForSeconds)cur).seconds;
			else if (cur is Coroutine) co.nested = (Coroutine)cur;
			else if (cur is IEnumerator) co.nested = StartCoroutine(co.owner, (IEnumerator)cur);
		}

		static void RunCoroutines()
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!co.owner || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				if (co.frame > Time.frameCount || Time.time < co.waitUntil) continue;
				if (co.nested != null && !co.nested.done) continue;
				Guard(() => Step(co));
			}
			coroutines.RemoveAll(c => c.done);
		}

		/// <summary>Runs an action after a delay in scaled (or unscaled) time, at the earliest next frame.</summary>
		public static void After(float delay, bool unscaled, Action action)
		{
			timers.Add(new Timer { at = (unscaled ? Time.unscaledTime : Time.time) + delay, frame = Time.frameCount, unscaled = unscaled, action = action });
		}

		/// <summary>Queues a call for the next frame, as Java-side callbacks reach the main thread.</summary>
		public static void Post(Action action) { After(0, true, action); }

		static void RunTimers()
		{
			foreach (var t in timers.ToArray())
			{
				if ((t.unscaled ? Time.unscaledTime : Time.time) < t.at || t.frame == Time.frameCount) continue;
				timers.Remove(t);
				Guard(t.action);
			}
		}

		// ---- frames ----

		static void Tick(string method, bool needStart = true)
		{
			var list = Behaviours(AllObjects().Where(g => g.activeInHierarchy));
			foreach (var mb in list)
			{
				if (mb.destroyed || !mb.enabled || !mb.go.activeInHierarchy) continue;
				if (!mb.awoken) Activate(mb);
				if (!mb.started) { mb.started = true; Call(mb, "Start"); if (mb.destroyed || !mb.enabled || !mb.go.activeInHierarchy) continue; }
				if (method != null) Call(mb, method);
			}
		}

		/// <summary>One frame of 1/60 s of unscaled time.</summary>
		public static void Step()
		{
			// Every frame here lasts 1/60 s, and FixedUpdate and the 2D physics step run exactly
			// once per frame with that delta; Unity runs FixedUpdate zero or more times per frame
			// at Time.fixedDeltaTime.
			Time.Advance(1f / 60f);
			Tick(null);
			Tick("FixedUpdate");
			Physics2D.Step(Time.deltaTime);
			Tick("Update");
			RunTimers();
			RunCoroutines();
			Tick("LateUpdate");
			foreach (var d in destroyQueue.ToArray())
				if (Time.time >= d.Value) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			if (levelToLoad != null) { var l = levelToLoad; levelToLoad = null; LoadScene(l); }
			Input.EndFrame();
		}

		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

		// ---- scenes ----

		/// <summary>Registers a scene's builder under its name and build index, as the build settings do.</summary>
		public static void RegisterScene(string name, int index, Action build) { scenes[name] = new KeyValuePair<int, Action>(index, build); }

		internal static void RequestLoad(string name) { levelToLoad = name; }

		/// <summary>Destroys all but the DontDestroyOnLoad objects, builds the scene, wakes it, then
		/// tells the survivors with OnLevelWasLoaded(index).</summary>
		public static void LoadScene(string name)
		{
			var scene = scenes[name];
			var survivors = Roots().Where(g => g.keepOnLoad).ToList();
			foreach (var root in Roots().Where(g => !g.keepOnLoad).ToList()) DestroyNow(root);
			building = true;
			try { scene.Value(); }
			finally { building = false; }
			Application.loadedLevel = scene.Key;
			Application.loadedLevelName = name;
			var wake = pending.ToList();
			pending.Clear();
			foreach (var mb in wake) Activate(mb);
			foreach (var mb in Behaviours(survivors.SelectMany(Subtree)))
				if (mb.awoken && !mb.destroyed) Invoke(mb, "OnLevelWasLoaded", scene.Key);
		}

		/// <summary>Sends a message to every active behaviour (OnApplicationPause, OnApplicationQuit).</summary>
		public static void Broadcast(string method, object arg)
		{
			foreach (var mb in Behaviours(AllObjects().Where(g => g.activeInHierarchy)))
				if (mb.awoken && !mb.destroyed && mb.enabled) Invoke(mb, method, arg);
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject copy = CloneTree(src, null, map, pairs);
			copy.name = src.name + "(Clone)";
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			if (pos.HasValue) copy.transform.position = pos.Value;
			if (rot.HasValue) copy.transform.rotation = rot.Value;
			foreach (var p in pairs)
			{
				var mb = p.Value as MonoBehaviour;
				if (mb == null) continue;
				if (building) pending.Add(mb); else Activate(mb);
			}
			return original is GameObject ? (Object)copy : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.activeSelfFlag = src.activeSelfFlag;
			map[src] = go;
			for (int i = 0; i < src.components.Count; i++)
			{
				var sc = src.components[i];
				Component dc;
				if (i == 0)
				{
					if (sc is RectTransform) go.AddComponent(typeof(RectTransform));
					dc = go.transform;
					var st = (Transform)sc;
					dc.transform.localPosition = st.localPosition; dc.transform.localRotation = st.localRotation; dc.transform.localScale = st.localScale;
				}
				else
				{
					dc = (Component)Activator.CreateInstance(sc.GetType(), true);
					dc.go = go;
					go.components.Add(dc);
				}
				map[sc] = dc;
				pairs.Add(new KeyValuePair<Component, Component>(sc, dc));
			}
			if (parent != null) { go.transform.parentT = parent; parent.children.Add(go.transform); }
			foreach (var ch in src.transform.children) CloneTree(ch.go, go.transform, map, pairs);
			return go;
		}

		static bool Serialized(FieldInfo f, bool all)
		{
			if (f.IsNotSerialized || f.IsLiteral || f.IsInitOnly && !all) return false;
			return all || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			if (src is Behaviour) ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
			if (src is Transform && !(src is RectTransform)) return;
			bool all = !(src is MonoBehaviour) && src is Component;
			for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f, all)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v.GetType().IsValueType && !v.GetType().IsGenericType) return v;
			if (v is Object) { object m; return map.TryGetValue(v, out m) ? m : v; }
			if (v is Array)
			{
				var a = (Array)v;
				var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
				return n;
			}
			if (v is IList && v.GetType().IsGenericType)
			{
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in (IList)v) n.Add(CopyValue(e, map));
				return n;
			}
			if (v.GetType().IsSerializable && !(v is Delegate))
			{
				object m;
				if (map.TryGetValue(v, out m)) return m;
				var n = Activator.CreateInstance(v.GetType(), true);
				map[v] = n;
				for (var t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Serialized(f, false)) f.SetValue(n, CopyValue(f.GetValue(v), map));
				return n;
			}
			return v;
		}
	}
}
