// Stand-ins for the Java classes of the Android platform and the Unity player that the game's code
// reaches through AndroidJavaObject: UnityPlayer (currentActivity, UnitySendMessage), the game's
// activity (files dir, package name, package manager, binding the Play Store services, the purchase
// screen's result), Parcel, Binder, Bundle, ArrayList, Integer, Intent, File, Environment and
// Build$VERSION. Calls back into the game arrive on a later frame, as on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AndroidStubs
{
	[JavaClass("com.unity3d.player.UnityPlayer")]
	public class UnityPlayer
	{
		public static Activity currentActivity = new Activity();

		public static void UnitySendMessage(string gameObject, string method, string arg)
		{
			Engine.Post(() =>
			{
				var go = GameObject.Find(gameObject);
				if (go) go.SendMessage(method, arg);
			});
		}
	}

	/// <summary>The game's activity.</summary>
	public class Activity
	{
		public static string packageName = "com.example.spunge";
		public List<object> boundConnections = new List<object>();

		public JFile getFilesDir() { return new JFile(Application.persistentDataPath); }
		public string getPackageName() { return packageName; }
		public PackageManager getPackageManager() { return new PackageManager(); }

		public bool bindService(Intent intent, object connection, int flags)
		{
			var service = PlayStore.Service(intent);
			if (service == null) return false;
			boundConnections.Add(connection);
			Engine.Post(() =>
			{
				if (boundConnections.Contains(connection))
					Java.Call(connection, "onServiceConnected", new JComponentName(intent.package), service);
			});
			return true;
		}

		/// <summary>
		/// A connection that is not bound is ignored here; Android throws IllegalArgumentException
		/// for it.
		/// </summary>
		public void unbindService(object connection) { boundConnections.Remove(connection); }

		/// <summary>Opens the store's purchase screen; its result comes back through the activity's
		/// onActivityResult, which the game's activity forwards to Global as JSON.</summary>
		public void startIntentSenderForResult(IntentSender sender, int requestCode, Intent fillIn, int flagsMask, int flagsValues, int extraFlags)
		{
			Engine.Post(() =>
			{
				var result = sender.Complete();
				var json = "{\"requestCode\":" + requestCode + ",\"resultCode\":" + result.resultCode + ",\"responseCode\":" + result.responseCode
					+ ",\"purchaseData\":" + Quote(result.purchaseData) + ",\"dataSignature\":" + Quote(result.signature) + "}";
				UnityPlayer.UnitySendMessage("Global", "OnActivityResult", json);
			});
		}

		static string Quote(string s) { return s == null ? "null" : System.Text.Json.JsonSerializer.Serialize(s); }
	}

	public class PackageManager
	{
		public JArrayList queryIntentServices(Intent intent, int flags)
		{
			var list = new JArrayList();
			if (PlayStore.Service(intent) != null) list.add(new JComponentName(intent.package));
			return list;
		}
	}

	public class JComponentName
	{
		public string package;
		public JComponentName(string package) { this.package = package; }
	}

	[JavaClass("android.content.Intent")]
	public class Intent
	{
		public string action, package;
		public Intent() { }
		public Intent(string action) { this.action = action; }
		public Intent setPackage(string p) { package = p; return this; }
	}

	public class PendingIntent
	{
		internal IntentSender sender;
		public IntentSender getIntentSender() { return sender; }
	}

	public class IntentSender
	{
		internal Func<PurchaseResult> complete;
		public PurchaseResult Complete() { return complete(); }
	}

	public class PurchaseResult
	{
		public int resultCode, responseCode;
		public string purchaseData, signature;
	}

	[JavaClass("java.io.File")]
	public class JFile
	{
		string path;
		public JFile(string path) { this.path = path; }
		public string getAbsolutePath() { return path; }
	}

	[JavaClass("android.os.Environment")]
	public class JEnvironment
	{
		/// <summary>
		/// Always mounted here; on a device the state can also be removed, unmounted or shared.
		/// </summary>
		public static string getExternalStorageState() { return "mounted"; }
		public static JFile getExternalStorageDirectory() { return new JFile(Application.persistentDataPath); }
	}

	[JavaClass("android.os.Build$VERSION")]
	public class BuildVersion
	{
		/// <summary>
		/// Fixed here; on a device it is that device's API level.
		/// </summary>
		public static int SDK_INT = 23;
	}

	[JavaClass("java.lang.Integer")]
	public class JInteger
	{
		int v;
		public JInteger(int v) { this.v = v; }
		public int intValue() { return v; }
	}

	[JavaClass("java.util.ArrayList")]
	public class JArrayList
	{
		public List<object> items = new List<object>();
		public JArrayList() { }
		public JArrayList(int capacity) { }
		public bool add(object o) { items.Add(o); return true; }
		public int size() { return items.Count; }
		public object get(int i) { return items[i]; }
		public bool isEmpty() { return items.Count == 0; }
	}

	[JavaClass("android.os.Bundle")]
	public class JBundle
	{
		public static BundleCreator CREATOR = new BundleCreator();
		Dictionary<string, object> values = new Dictionary<string, object>();

		public bool containsKey(string key) { return values.ContainsKey(key); }
		public object get(string key) { object v; values.TryGetValue(key, out v); return v; }
		public object getParcelable(string key) { return get(key); }
		public int getInt(string key) { var v = get(key) as JInteger; return v == null ? 0 : v.intValue(); }
		public string getString(string key) { return get(key) as string; }
		public JArrayList getStringArrayList(string key) { return get(key) as JArrayList; }
		public void putInt(string key, int v) { values[key] = new JInteger(v); }
		public void putString(string key, string v) { values[key] = v; }
		public void putStringArrayList(string key, JArrayList v) { values[key] = v; }
		public void putParcelable(string key, object v) { values[key] = v; }
		public void writeToParcel(JParcel p, int flags) { p.write(this); }
	}

	public class BundleCreator
	{
		public JBundle createFromParcel(JParcel p) { return (JBundle)p.read(); }
	}

	/// <summary>Values written and read back in order; the interface token is checked.</summary>
	[JavaClass("android.os.Parcel")]
	public class JParcel
	{
		List<object> values = new List<object>();
		int pos;

		public static JParcel obtain() { return new JParcel(); }
		/// <summary>
		/// Does nothing here; on Android a recycled parcel goes back to a pool and must not be used
		/// again.
		/// </summary>
		public void recycle() { }
		internal void write(object v) { values.Add(v); }
		internal object read() { return pos < values.Count ? values[pos++] : null; }

		public void writeInterfaceToken(string name) { write(name); }
		public void enforceInterface(string name)
		{
			var token = read() as string;
			if (token != name) throw new Exception("java.lang.SecurityException: Binder invocation to an incorrect interface");
		}
		public void writeNoException() { write(0); }
		public void readException()
		{
			var code = read();
			if (!(code is int) || (int)code != 0) throw new Exception("android.os.RemoteException");
		}
		public void writeInt(int v) { write(v); }
		public int readInt() { var v = read(); return v is int ? (int)v : 0; }
		public void writeLong(long v) { write(v); }
		public long readLong() { var v = read(); return v is long ? (long)v : 0; }
		public void writeString(string v) { write(v); }
		public string readString() { return read() as string; }
		public void writeStrongBinder(object b) { write(b); }
		public object readStrongBinder() { return read(); }
	}

	[JavaClass("android.os.Binder")]
	public class JBinder
	{
		public int hashCode() { return GetHashCode(); }
		public bool transact(int code, JParcel data, JParcel reply, int flags) { return false; }
	}
}
