// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform, with Instantiate (a deep clone of the hierarchy and its serialized
// fields), Destroy, DontDestroyOnLoad, Find and SendMessage. The life cycle itself runs in Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objName;
		public virtual string name { get { return objName; } set { objName = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null); }

		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float delay) { if (obj) Engine.ScheduleDestroy(obj, delay); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			// A child is not refused here: its root is marked to survive instead. Unity keeps only
			// root GameObjects and logs a warning for others.
			if (go) go.transform.root.gameObject.keepOnLoad = true;
		}
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelfFlag = true;
		[NonSerialized] internal bool keepOnLoad;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			var t = new Transform();
			t.go = this;
			components.Add(t);
			Engine.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get { for (var t = transform; t != null; t = t.parentT) if (!t.go.activeSelfFlag) return false; return !destroyed; }
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfFlag) return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			bool now = activeInHierarchy;
			if (was != now) Engine.HierarchyActiveChanged(this, now);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) && !(transform is RectTransform))
			{
				Transform old = transform;
				var rt = new RectTransform { go = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale, parentT = old.parentT, children = old.children };
				if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
				foreach (var ch in old.children) ch.parentT = rt;
				components[0] = rt;
				return rt;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type t) { foreach (var c in components) if (!c.destroyed && t.IsInstanceOfType(c)) return c; return null; }
		public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
		public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }

		public void SendMessage(string method) { SendMessage(method, null); }
		public void SendMessage(string method, object value)
		{
			// A message with no receiving method is dropped silently; Unity's default SendMessage
			// options require a receiver and log an error.
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour) Engine.Invoke(c, method, value);
		}

		/// <summary>Active objects only, by name or by a "a/b" path.</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.Split('/');
				foreach (var go in Engine.Roots()) if (go.name == parts[0] && go.activeInHierarchy)
				{
					var t = go.transform.Find(string.Join("/", parts.Skip(1)));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type t) { return go.GetComponent(t); }
		public T GetComponentInChildren<T>() { return transform.FindInChildren<T>(); }
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parentT) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
			return default(T);
		}
		public void SendMessage(string method) { go.SendMessage(method); }
	}

	public class Behaviour : Component
	{
		[NonSerialized] bool enabledFlag = true;
		public bool enabled
		{
			get { return enabledFlag; }
			set { if (value != enabledFlag) { enabledFlag = value; Engine.EnabledChanged(this, value); } }
		}
		public bool isActiveAndEnabled { get { return enabledFlag && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, enabledCalled;
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}

	public sealed class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal float waitUntil;
		internal int frame;
		internal Coroutine nested;
		internal bool done;
	}

	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentT; }
			set { SetParent(value); }
		}

		public void SetParent(Transform p)
		{
			if (p == parentT) return;
			Vector3 pos = position; Quaternion rot = rotation;
			bool was = go.activeInHierarchy;
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
			// Only world position and rotation are restored and localScale is left as is, while
			// Unity's SetParent, which keeps the world position by default, also keeps the world
			// scale.
			position = pos; rotation = rot;
			bool now = go.activeInHierarchy;
			if (was != now) Engine.HierarchyActiveChanged(go, now);
		}

		public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public Transform GetChild(int i) { return children[i]; }

		public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, d = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x != 0 ? d.x / s.x : 0, s.y != 0 ? d.y / s.y : 0, s.z != 0 ? d.z / s.z : 0);
		}

		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.go.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		internal T FindInChildren<T>()
		{
			foreach (var c in go.components) if (!c.destroyed && c is T) return (T)(object)c;
			foreach (var ch in children)
			{
				if (!ch.go.activeInHierarchy) continue;
				var r = ch.FindInChildren<T>();
				if (r != null) return r;
			}
			return default(T);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		/// <summary>
		/// A new RectTransform here is 1280 by 720, whereas Unity's default sizeDelta is 100 by
		/// 100.
		/// </summary>
		public Vector2 sizeDelta = new Vector2(1280, 720);
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
	/// <summary>
	/// The type argument is dropped, so AddComponent here never adds it; Unity adds the required
	/// component along with the one requested.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
}
