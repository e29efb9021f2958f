/*
 * Shows an Android toast from C# by posting its creation to the UI thread through
 * Activity.current.
 */
using UnityEngine;

using android.app;

namespace android.widget {
	public class Toast {
		/// <summary>
		/// These have the same values as Android's Toast.LENGTH_SHORT and LENGTH_LONG.
		/// </summary>
		public const int LENGTH_SHORT = 0;
		public const int LENGTH_LONG = 1;
		
		// CLASS
		private const string CLASS_NAME = "android.widget.Toast";
		
		private static AndroidJavaClass clazz;
		public Toast() {}
		public static AndroidJavaClass getClass() {
			// The Java class handle is created on first use and reused afterwards.
			if (Toast.clazz == null) Toast.clazz = new AndroidJavaClass(CLASS_NAME); 
			
			return Toast.clazz;
		}
		public static void showText(string text, int duration=Toast.LENGTH_SHORT) {
			
			android.app.Activity.current.runOnUiThread(
			delegate () {

                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    // The activity is read again here, inside the runnable, rather than taken from
                    // Activity.current.
                    AndroidJavaObject context = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject obj = getClass().CallStatic<AndroidJavaObject>("makeText", context, text, duration);
                    obj.Call("show");
                }

			}
			);
		}
	}
}
