/*
 * Wraps Android binder IPC types for use from C#: IBinder and Parcel wrap Java objects, while
 * Binder is a proxy that lets C# code receive transactions. Outgoing calls go through
 * IBinder.transact with Parcels built by obtain and the write methods, and replies are read back
 * with the read methods. Bundle converts between C# values and a Java Bundle, and Build caches the
 * device SDK level.
 */
using UnityEngine;
using System.Collections;

namespace android.os {
	
	public class IBinder {
		
		/// <summary>
		/// These have the same values as Android's IBinder constants of the same names; codes from
		/// FIRST to LAST are the range left for user calls.
		/// </summary>
		public const int 
		FIRST_CALL_TRANSACTION = 1,
		LAST_CALL_TRANSACTION = 16777215,
		INTERFACE_TRANSACTION = 1598968902,
		FLAG_ONEWAY = 1;
		
		public AndroidJavaObject jo;
		public IBinder(AndroidJavaObject obj) {
			jo = obj;
		}
		
		public bool transact(int code, Parcel data, Parcel reply, int flags) {
			// Parcels are passed as their Java objects, so the reply parcel is filled in place for
			// the caller to read.
			return jo.Call<bool>("transact", code, data.jo, reply.jo, flags);
		}
	}
	
	public class Binder : AndroidJavaProxy {
		
		public AndroidJavaObject token;
		/// <summary>
		/// The proxy presents itself to Java as an IBinder, while token is a real Java Binder that
		/// handles system-level transactions.
		/// </summary>
		public Binder() : base("android.os.IBinder") {
			token = new AndroidJavaObject("android.os.Binder");
		}
		
		
		private bool transact(int code, AndroidJavaObject _data, AndroidJavaObject _reply, int flags) {
			// conflicting with IInterface
			if (code < IBinder.FIRST_CALL_TRANSACTION || code > IBinder.LAST_CALL_TRANSACTION)
				return token.Call<bool>("transact", code, _data, _reply, flags);
			
			// Codes in the user range are wrapped and passed to onTransact. For example, code 5
			// goes there, while INTERFACE_TRANSACTION, being above LAST, goes straight to token.
			return onTransact(code, new Parcel(_data), new Parcel(_reply), flags);
		}
		
		/// <summary>
		/// Subclasses override this to serve their own calls; the base version hands user codes to
		/// token as well.
		/// </summary>
		protected virtual bool onTransact(int code, Parcel data, Parcel reply, int flags) {
			return token.Call<bool>("transact", code, data.jo, reply.jo, flags);
		}
	}
	
	public class Parcel {
        public static AndroidJavaClass clazz;
        public AndroidJavaObject jo;

        public Parcel (AndroidJavaObject obj) {
            jo = obj;
        }
 
        /// <summary>
        /// Parcels come from Android's pool, and after recycle the wrapper must not be used again.
        /// </summary>
        public static Parcel obtain () {
            if (clazz == null) clazz = new AndroidJavaClass ("android.os.Parcel");
            return new Parcel (clazz.CallStatic<AndroidJavaObject> ("obtain"));
        }
 
        public void recycle () {
            jo.Call ("recycle");
        }
 
        public void writeInterfaceToken (string interfaceName) {
            jo.Call ("writeInterfaceToken", interfaceName);
        }
 
        public void writeInt (int val) {
            jo.Call ("writeInt", val);
        }
 
        public void writeLong (long val) {
            jo.Call ("writeLong", val);
        }
 
        public void writeString (string val) {
            jo.Call ("writeString", val);
        }
 
        public void writeStrongBinder (AndroidJavaObject val) {
            jo.Call ("writeStrongBinder", val);
        }
 
        public void writeStrongBinder (Binder val) {
            jo.Call ("writeStrongBinder", val);
        }
 
        public void readException () {
            // Throws if the reply carries an exception written by the remote side, so it should be
            // called before reading results.
            jo.Call ("readException");
        }
 
        public int readInt () {
            return jo.Call<int> ("readInt");
        }
 
        public string readString () {
            return jo.Call<string> ("readString");
        }
 
        public void enforceInterface (string interfaceName) {
            jo.Call ("enforceInterface", interfaceName);
        }
	
    }

    public class Bundle {
        public AndroidJavaObject jo;
 
        public Bundle () {
            jo = new AndroidJavaObject ("android.os.Bundle");
        }
 
        public Bundle (AndroidJavaObject obj) {
            jo = obj;
        }
 
        public bool containsKey (string key) {
            return jo.Call<bool> ("containsKey", key);
        }
 
        public void putStringArrayList (string key, string[] value) {
            // The list is created with room for every element and is filled in order before being
            // stored.
            AndroidJavaObject arrayList = new AndroidJavaObject ("java.util.ArrayList", value.Length);
            foreach (string str in value) {
                arrayList.Call<bool> ("add", str);
            }
            jo.Call ("putStringArrayList", key, arrayList);
        }
 
        public AndroidJavaObject get (string key) {
            return jo.Call<AndroidJavaObject> ("get", key);
        }
 
        public AndroidJavaObject getParcelable (string key) {
            return jo.Call<AndroidJavaObject> ("getParcelable", key);
        }
 
        public int getInt (string key) {
            return jo.Call<int> ("getInt", key);
        }
 
        public float getFloat (string key) {
            return jo.Call<float> ("getFloat", key);
        }
 
        public string getString (string key) {
            return jo.Call<string> ("getString", key);
        }
 
        public string[] getStringArrayList (string key) {
            // Copies the Java list element by element into a new C# array of the same size.
            AndroidJavaObject arrayList = jo.Call<AndroidJavaObject> ("getStringArrayList", key);
            int size = arrayList.Call<int> ("size");
            string[] value = new string[size];
            for (int i = 0; i < size; i++) {
                value[i] = arrayList.Call<string> ("get", i);
            }
            return value;
        }
 
        public void writeToParcel (Parcel parcel, int flags) {
            jo.Call ("writeToParcel", parcel.jo, flags);
        }
 
        public static Bundle createFromParcel (Parcel source) {
            AndroidJavaClass clazz = new AndroidJavaClass ("android.os.Bundle");
            // The Bundle is rebuilt through Android's Bundle.CREATOR, starting from the parcel's
            // current read position.
            AndroidJavaObject creator = clazz.GetStatic<AndroidJavaObject> ("CREATOR");
            return new Bundle (creator.Call<AndroidJavaObject> ("createFromParcel", source.jo));
        }
 
        public int getResponseCode () {
            AndroidJavaObject val;
            // Returns 0 when get throws, when the key is missing, or when its value is a null Java
            // reference; otherwise it returns the value's int, so a stored Integer 3 gives 3.
            try {
                val = get ("RESPONSE_CODE");
            } catch {
                return 0;
            }
            if (val == null || val.GetRawObject () == System.IntPtr.Zero)
                return 0;
            return val.Call<int> ("intValue");
        }
	}

    public static class Build {
 
        public static int GetSdkVersion () {
            // -1 marks the value as not yet read. The first call reads Build.VERSION.SDK_INT,
            // addressed as a nested class with $, and later calls reuse the cached value.
            if (sdkVersion < 0) {
                using (AndroidJavaClass versionClass = new AndroidJavaClass ("android.os.Build$VERSION")) {
                    sdkVersion = versionClass.GetStatic<int> ("SDK_INT");
                }
            }
            return sdkVersion;
        }
        private static int sdkVersion = -1;
    }
}
