/*
 * Wraps an Android context and implements ServiceConnection as an AndroidJavaProxy, so C# can bind
 * to an Android service and receive its binder. Bind records whether binding succeeded, and Unbind
 * checks that flag so it only unbinds an active connection. Context calls go straight to the
 * wrapped Java object.
 */
using UnityEngine;
using android.os;
using System;
namespace android.content {
	public class Context {
		public AndroidJavaObject jo;
		public Context(AndroidJavaObject obj)
		{
			jo = obj;
		}

        private android.content.pm.PackageManager packageManager;
 
        public string getPackageName () {
            return jo.Call<string> ("getPackageName");
        }
 
        /// <summary>
        /// The Java PackageManager is fetched once, and its wrapper is cached.
        /// </summary>
        public pm.PackageManager getPackageManager () {
            if (packageManager == null) {
                packageManager = new pm.PackageManager (jo.Call<AndroidJavaObject> ("getPackageManager"));
            }
            return packageManager;
        }
 
        public string getFilesDir () {
            // The Java File is disposed after its absolute path is read.
            using (AndroidJavaObject filesObj = jo.Call<AndroidJavaObject> ("getFilesDir")) {
                return filesObj.Call<string> ("getAbsolutePath");
            }
        }
 
        public string getCacheDir () {
            using (AndroidJavaObject filesObj = jo.Call<AndroidJavaObject> ("getCacheDir")) {
                return filesObj.Call<string> ("getAbsolutePath");
            }
        }
 
        public string getExternalCacheDir () {
            using (AndroidJavaObject filesObj = jo.Call<AndroidJavaObject> ("getExternalCacheDir")) {
                return filesObj.Call<string> ("getAbsolutePath");
            }
        }
 
        public void startActivity (AndroidJavaObject intent) {
            jo.Call ("startActivity", intent);
        }
	}
	
	/// <summary>
	/// Java calls onServiceConnected and onServiceDisconnected on the proxy by name, so those
	/// private methods must keep the interface's names and parameters.
	/// </summary>
	public class ServiceConnection : AndroidJavaProxy {
		
		private bool bound;
		
		public event Action onDisconnected;
		public event Action<IBinder> onConnected; 
		public ServiceConnection() : base("android.content.ServiceConnection") {}
		
		/// <summary>
		/// Same value as Android's Context.BIND_AUTO_CREATE, which creates the service if it is not
		/// already running.
		/// </summary>
		const int
			BIND_AUTO_CREATE                 = 1;
		
		private void onServiceDisconnected(AndroidJavaObject name) {
			if (this.onDisconnected != null) this.onDisconnected();
		}
		
		private void onServiceConnected(AndroidJavaObject name, AndroidJavaObject binder) {
			if (onConnected != null) this.onConnected(new IBinder(binder));
		}
		
		public bool Bind(AndroidJavaObject activity, string intentName, string intentPackageName) {
			
			AndroidJavaObject serviceIntent = new AndroidJavaObject("android.content.Intent", intentName);
			serviceIntent.Call<AndroidJavaObject>("setPackage", intentPackageName);		
			
			AndroidJavaObject PackageManager = activity.Call<AndroidJavaObject>("getPackageManager");
			// If no installed service answers the intent, binding is skipped and false is
			// returned.
			AndroidJavaObject resInfoList = PackageManager.Call<AndroidJavaObject>("queryIntentServices", serviceIntent, 0);
			
			if (resInfoList.Call<bool>("isEmpty")) {
				serviceIntent.Dispose();
				return false;
			}
			
			bound = activity.Call<bool>("bindService", serviceIntent, this, BIND_AUTO_CREATE);
			serviceIntent.Dispose();
			
			return bound;
		}
		
		/// <summary>
		/// The caller supplies the intent and the flags, and keeps ownership of the intent.
		/// </summary>
		public bool Bind(AndroidJavaObject activity, AndroidJavaObject serviceIntent, int flags) {
			bound = activity.Call<bool>("bindService", serviceIntent, this, flags);
			
			return bound;
		}
		
		public void Unbind(AndroidJavaObject activity) {
			// Android throws when unbinding a connection it does not hold, so unbinding is skipped
			// unless a bind succeeded.
			if (!bound) return;
			activity.Call("unbindService", this);
			bound = false;
		}
		
	}
	

}
