// Stand-in for the Unity engine's Android bridge: AndroidJavaObject and AndroidJavaClass make or reach
// the Java-side stand-in registered (with [JavaClass]) for a Java class name, and call its members by
// their Java names; objects go in unwrapped and come back wrapped. When Java-side code calls an
// AndroidJavaProxy, the proxy's method of that name is invoked by reflection, private ones included.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Marks a stand-in class as the Java class of that name.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class JavaClassAttribute : Attribute
	{
		public string name;
		public JavaClassAttribute(string name) { this.name = name; }
	}

	public class AndroidJavaObject : IDisposable
	{
		internal object obj;
		internal Type clazz;

		public AndroidJavaObject(string className, params object[] args)
		{
			clazz = Java.Find(className);
			obj = Java.New(clazz, args);
		}

		internal AndroidJavaObject(Type t, object o) { obj = o; clazz = t; }

		public void Call(string method, params object[] args) { Java.Call(obj, method, args); }
		public T Call<T>(string method, params object[] args) { return Java.Wrap<T>(Java.Call(obj, method, args)); }
		public void CallStatic(string method, params object[] args) { Java.CallStatic(clazz, method, args); }
		public T CallStatic<T>(string method, params object[] args) { return Java.Wrap<T>(Java.CallStatic(clazz, method, args)); }
		public T GetStatic<T>(string field)
		{
			var m = clazz.GetMember(field, BindingFlags.Static | BindingFlags.Public).FirstOrDefault();
			// Here a plain Exception carries this message, where Unity throws an
			// AndroidJavaException.
			if (m == null) throw new Exception("AndroidJavaException: java.lang.NoSuchFieldError: " + field);
			return Java.Wrap<T>(m is FieldInfo ? ((FieldInfo)m).GetValue(null) : ((PropertyInfo)m).GetValue(null));
		}
		/// <summary>
		/// Returns one plus the object's identity hash as a pointer, or IntPtr.Zero when there is
		/// no object; in Unity this is a reference to the Java-side object.
		/// </summary>
		public IntPtr GetRawObject() { return obj == null ? IntPtr.Zero : new IntPtr(1 + RuntimeHelpers.GetHashCode(obj)); }
		/// <summary>
		/// Does nothing here, while in Unity it releases the Java-side reference.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(Java.Find(className), null) { }
	}

	public class AndroidJavaProxy
	{
		public readonly string javaInterface;
		public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

		/// <summary>Java calls the proxy: the method of that name, the most derived first.</summary>
		public virtual object Invoke(string methodName, object[] args)
		{
			for (var t = GetType(); t != null; t = t.BaseType)
			{
				var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == methodName && mi.GetParameters().Length == args.Length);
				if (m == null) continue;
				var ps = m.GetParameters();
				var a = args.Select((v, i) => ps[i].ParameterType == typeof(AndroidJavaObject) && !(v is AndroidJavaObject) ? (v == null ? null : new AndroidJavaObject(v.GetType(), v)) : v).ToArray();
				try { return Java.Unwrap(m.Invoke(this, a)); }
				catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
			throw new Exception("AndroidJavaException: proxy has no method " + methodName);
		}
	}

	/// <summary>The Java side's registry and calls, for the stand-ins in stubs/Android.</summary>
	public static class Java
	{
		static Dictionary<string, Type> classes;

		public static Type Find(string name)
		{
			if (classes == null)
				classes = typeof(Java).Assembly.GetTypes().Where(t => t.GetCustomAttribute<JavaClassAttribute>() != null)
					.ToDictionary(t => t.GetCustomAttribute<JavaClassAttribute>().name);
			Type t;
			if (!classes.TryGetValue(name, out t)) throw new Exception("AndroidJavaException: java.lang.ClassNotFoundException: " + name);
			return t;
		}

		internal static object Unwrap(object v) { return v is AndroidJavaObject ? ((AndroidJavaObject)v).obj : v; }

		internal static T Wrap<T>(object v)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return v == null ? default(T) : (T)(object)new AndroidJavaObject(v.GetType(), v);
			if (v == null) return default(T);
			if (typeof(T).IsPrimitive) return (T)System.Convert.ChangeType(v, typeof(T));
			return (T)v;
		}

		internal static object New(Type t, object[] args)
		{
			args = args.Select(Unwrap).ToArray();
			var c = t.GetConstructors().FirstOrDefault(k => Fits(k.GetParameters(), args));
			if (c == null) throw new Exception("AndroidJavaException: no constructor for " + t.Name);
			return c.Invoke(Convert(c.GetParameters(), args));
		}

		/// <summary>Calls a Java object's method by name; a proxy is called through Invoke.</summary>
		public static object Call(object target, string method, params object[] args)
		{
			if (target == null) throw new NullReferenceException("java.lang.NullPointerException: " + method);
			args = (args ?? new object[] { null }).Select(Unwrap).ToArray();
			if (target is AndroidJavaProxy) return ((AndroidJavaProxy)target).Invoke(method, args);
			return Run(target.GetType(), target, BindingFlags.Instance, method, args);
		}

		internal static object CallStatic(Type t, string method, object[] args) { return Run(t, null, BindingFlags.Static, method, args.Select(Unwrap).ToArray()); }

		static object Run(Type t, object target, BindingFlags kind, string method, object[] args)
		{
			var m = t.GetMethods(kind | BindingFlags.Public).FirstOrDefault(mi => mi.Name == method && Fits(mi.GetParameters(), args));
			if (m == null) throw new Exception("AndroidJavaException: java.lang.NoSuchMethodError: " + t.Name + "." + method);
			try { return m.Invoke(target, Convert(m.GetParameters(), args)); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
		}

		static bool Fits(ParameterInfo[] ps, object[] args)
		{
			if (ps.Length != args.Length) return false;
			for (int i = 0; i < ps.Length; i++)
			{
				var pt = ps[i].ParameterType;
				if (args[i] == null) { if (pt.IsValueType) return false; continue; }
				if (pt.IsInstanceOfType(args[i])) continue;
				// Any non-bool primitive argument fits any non-bool primitive parameter, and
				// Convert changes its type, so an int 5 reaches a long parameter as 5L; Unity
				// instead builds the Java signature from the argument's own type.
				if (pt.IsPrimitive && args[i].GetType().IsPrimitive && pt != typeof(bool) && args[i].GetType() != typeof(bool)) continue;
				return false;
			}
			return true;
		}

		static object[] Convert(ParameterInfo[] ps, object[] args)
		{
			return args.Select((a, i) => a != null && ps[i].ParameterType.IsPrimitive && a.GetType() != ps[i].ParameterType ? System.Convert.ChangeType(a, ps[i].ParameterType) : a).ToArray();
		}
	}
}
