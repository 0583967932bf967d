/*
 * Wraps Android Java classes for C# through Unity's AndroidJavaClass, AndroidJavaObject and
 * AndroidJavaProxy. Environment and Build cache a Java class or the SDK level in static fields.
 * IBinder, Parcel and Bundle each hold a Java object in jo and forward calls to it by Java method
 * name. Binder and ServiceConnection are proxies that implement Java interfaces, so Java can call
 * back into their methods by name. ServiceConnection's onConnected hands out an IBinder, whose
 * transact takes Parcels built with Parcel.obtain and its write methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using UnityEngine;

// Classes to wrap Java objects

namespace android.os
{
	public static class Environment
	{
		/// <summary>
		/// Created on first use and kept for the rest of the process.
		/// </summary>
		private static AndroidJavaClass clazz;
		
		public static AndroidJavaClass getClass()
		{
			if(clazz == null)
			{
				clazz = new AndroidJavaClass("android.os.Environment");
			}
			return clazz;
		}
		
		// Utility functions for accessing Environment object.
		
		public static string getExternalStorageState()
		{
			return getClass().CallStatic<string>("getExternalStorageState");
		}

		public static AndroidJavaObject getExternalStorageDirectory()
		{
			return getClass().CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
		}
	}
	
	
	public static class Build
	{
		/// <summary>
		/// -1 means SDK_INT has not been read yet; after the first read, the cached value is
		/// returned.
		/// </summary>
		private static int sdkVersion = -1;
		
		public static int GetSdkVersion()
		{
			if(sdkVersion < 0)
			{
                using (var versionClass = new AndroidJavaClass("android.os.Build$VERSION"))
                {
                    sdkVersion = versionClass.GetStatic<int>("SDK_INT");
                }
			}
			return sdkVersion;
		}
	}
	
	public class IBinder
	{
		public const int FIRST_CALL_TRANSACTION = 0x00000001;
		public const int LAST_CALL_TRANSACTION  = 0x00FFFFFF;
		/// <summary>
		/// Packs four character codes into one int, one per byte, from the high byte down.
		/// </summary>
		public const int INTERFACE_TRANSACTION  = ('_'<<24)|('N'<<16)|('T'<<8)|'F';
		public const int FLAG_ONEWAY            = 0x00000001;
		public AndroidJavaObject jo;

		public IBinder(AndroidJavaObject obj)
		{
			jo = obj;
		}
		
		public bool transact(int code, Parcel data, Parcel reply, int flags)
		{
			// A null reply is passed to Java as null.
			return jo.Call<bool>("transact", code, data.jo, reply != null ? reply.jo : null, flags);
		}
	}
	
	public class Binder : AndroidJavaProxy
	{
		
		public AndroidJavaObject token;
		
		public Binder() : base("android.os.IBinder")
		{
			
			// This real Java Binder answers hashCode and handles transaction codes the proxy does
			// not handle itself.
			token = new AndroidJavaObject("android.os.Binder");
		}
		 
		private int hashCode()
		{
			return token.Call<int>("hashCode");
		}
		
		private bool transact(int code, AndroidJavaObject _data, AndroidJavaObject _reply, int flags)
		{
			// Codes in the call range 1 to 0x00FFFFFF go to onTransact with the raw objects
			// wrapped as Parcels. Other codes, such as INTERFACE_TRANSACTION, go straight to the
			// token.
			if(code >= IBinder.FIRST_CALL_TRANSACTION && code <= IBinder.LAST_CALL_TRANSACTION)
			{
				return this.onTransact(code, new Parcel(_data), new Parcel(_reply), flags);
			}
			return token.Call<bool>("transact", code, _data, _reply, flags);
		}
		
		/// <summary>
		/// By default forwards to the token; subclasses override this to handle their own calls.
		/// </summary>
		protected virtual bool onTransact(int code, Parcel data, Parcel reply, int flags)
		{
			return token.Call<bool>("transact", code, data.jo, reply.jo, flags);
		}
		
		
	}
	
	public class Parcel
	{
		public static AndroidJavaClass clazz;
		public AndroidJavaObject jo;

		public Parcel(AndroidJavaObject obj)
		{
			jo = obj;
		}

		public static Parcel obtain()
		{
			if(clazz == null)
			{
				clazz = new AndroidJavaClass("android.os.Parcel");
			}
			// Parcel.obtain takes a Parcel from Android's pool, which recycle gives back.
			return new Parcel(clazz.CallStatic<AndroidJavaObject>("obtain"));
		}

		public void recycle()
		{
			jo.Call("recycle");
		}

		public void writeInterfaceToken(string interfaceName)
		{
			jo.Call("writeInterfaceToken", interfaceName);
		}

		public void writeInt(int val)
		{
			jo.Call("writeInt", val);
		}
		
		public void writeLong(long val)
		{
			jo.Call("writeLong", val);
		}
		
		public void writeString(string val)
		{
			jo.Call("writeString", val);
		}

		public void writeStrongBinder(AndroidJavaObject val)
		{
			jo.Call("writeStrongBinder", val);
		}
		
		public void writeStrongBinder(Binder val)
		{
			// Passes the proxy itself, which Unity hands to Java as an IBinder implementation.
			jo.Call("writeStrongBinder", val);
		}

		/// <summary>
		/// The Java side throws if the reply carries an exception, and Unity raises that in C#.
		/// </summary>
		public void readException()
		{
			jo.Call("readException");
		}
		
		public int readInt()
		{
			return jo.Call<int>("readInt");
		}
		
		public string readString()
		{
			return jo.Call<string>("readString");
		}
		
		public void enforceInterface(string interfaceName)
		{
			jo.Call("enforceInterface", interfaceName);
		}
	}
	
	public class Bundle
	{
		public AndroidJavaObject jo;
		
		public Bundle()
		{
			jo = new AndroidJavaObject("android.os.Bundle");
		}
		
		public Bundle(AndroidJavaObject obj)
		{
			this.jo = obj;
		}
		
		public bool containsKey(string key)
		{
			return jo.Call<bool>("containsKey", key);
		}
		
		public void putStringArrayList(string key, string[] value)
		{
			// The list is sized to the array, and the elements are added in array order.
			AndroidJavaObject stringArrayList = new AndroidJavaObject("java.util.ArrayList", value.Length);
			foreach(string v in value)
			{
				stringArrayList.Call<bool>("add", v);
			}
			jo.Call("putStringArrayList", key, stringArrayList);
		}
		
		public AndroidJavaObject get(string key)
		{
			return jo.Call<AndroidJavaObject>("get", key);
		}
		
		public AndroidJavaObject getParcelable(string key)
		{
			return jo.Call<AndroidJavaObject>("getParcelable", key);
		}
		
		public int getInt(string key)
		{
			return jo.Call<int>("getInt", key);
		}
		
		public string getString(string key)
		{
			return jo.Call<string>("getString", key);
		}
		
		public string[] getStringArrayList(string key)
		{
			AndroidJavaObject stringArrayList = jo.Call<AndroidJavaObject>("getStringArrayList", key);
			int size = stringArrayList.Call<int>("size");
			string[] arr = new string[size];
			// Copies the Java list element by element; a size of 3 fills arr[0] to arr[2].
			for(var i = 0; i < size; ++i)
			{
				arr[i] = stringArrayList.Call<string>("get", i);
			}
			return arr;
		}
		
		public void writeToParcel(Parcel parcel, int flags)
		{
			jo.Call("writeToParcel", parcel.jo, flags);
		}
		
		public static Bundle createFromParcel(Parcel source)
		{
			AndroidJavaClass bundleCreatorClass = new AndroidJavaClass("android.os.Bundle");
			// The Java Bundle class's static CREATOR builds the new Bundle from the parcel's
			// contents.
			AndroidJavaObject bundleCreator = bundleCreatorClass.GetStatic<AndroidJavaObject>("CREATOR");
			return new Bundle(bundleCreator.Call<AndroidJavaObject>("createFromParcel", source.jo));
		}
		
		public int getResponseCode()
		{
			AndroidJavaObject ob;
			try
			{
				ob = get("RESPONSE_CODE");
			}
			catch
			{
				Debug.Log("Exception getting bundle response code, assuming OK");
				return 0;
			}
			
			// We are getting back empty response with Samsung Galaxy tab...
			if(ob == null || ob.GetRawObject() == System.IntPtr.Zero)
			{
				Debug.Log("Bundle with null response code, assuming OK (known issue)");
				return 0;
			}
			// The RESPONSE_CODE value is an Integer object, unboxed here with intValue. A lookup
			// that throws or finds nothing gives 0.
			return ob.Call<int>("intValue");
		}
	}
}


namespace android.content
{
	public class ServiceConnection : AndroidJavaProxy
	{
		
		public event Action<android.os.IBinder> onConnected;
		public event Action onDisconnected;
		
		const int BIND_AUTO_CREATE = 0x0001;
		
		/// <summary>
		/// Records whether bindService succeeded, so Unbind calls unbindService only for a live
		/// binding.
		/// </summary>
		bool bound = false;

		public ServiceConnection() : base("android.content.ServiceConnection")
		{
		}
		
		private void onServiceDisconnected(AndroidJavaObject name)
		{
			if(onDisconnected != null)
				onDisconnected();
		}
		
		private void onServiceConnected(AndroidJavaObject name, AndroidJavaObject binder)
		{
			if(onConnected != null)
				onConnected(new android.os.IBinder(binder));
		}
		
		private string toString()
		{
			return base.ToString();
		}
		
		/// <summary>
		/// Set by hashCode so that equals can tell whether a Java call reached this proxy.
		/// </summary>
		static bool thatWasMe;
		
		private int hashCode()
		{
			thatWasMe = true;
            return base.GetHashCode();
		}
		
		private bool equals(AndroidJavaObject o)
		{
			// Calling hashCode on o reaches this proxy's hashCode only when o is this proxy. That
			// call sets thatWasMe, so equals returns true only for itself.
			thatWasMe = false;
			o.Call<int> ("hashCode");
			return thatWasMe;
		}
		
		public bool Bind(AndroidJavaObject activity, string intentName, string intentPackageName)
		{
			// Bind to intent-action + package (== Android Store)
			AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", intentName);
			intent.Call<AndroidJavaObject>("setPackage", intentPackageName);
			
			AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
			// With flags 0, an empty result means no service handles the intent, so the method
			// returns false without binding.
			AndroidJavaObject resolveInfoArray = packageManager.Call<AndroidJavaObject>("queryIntentServices", new object[2] {intent, 0});
			
			if(resolveInfoArray.Call<bool>("isEmpty") == true)
			{
				intent.Dispose();
				return false;
			}
			
			// The proxy itself is passed as the connection, so Java reports connect and disconnect
			// to the private callbacks above.
			bound = activity.Call<bool>("bindService", new object[3] { intent, this, BIND_AUTO_CREATE });
			intent.Dispose();
			
			return this.bound;
		}
		
		/// <summary>
		/// Binds with the caller's intent and flags and skips the service query.
		/// </summary>
		public bool Bind(AndroidJavaObject activity, AndroidJavaObject serviceIntent, int flags)
		{
			this.bound = activity.Call<bool>("bindService", new object[3] { serviceIntent, this, flags });
			
			return this.bound;
		}
		
		public void Unbind(AndroidJavaObject activity)
		{
			if(this.bound == false)
				return;
			activity.Call("unbindService", this);
			// Reset after unbinding, so a repeated Unbind does nothing.
			this.bound = false;
		}
		
	}
}
