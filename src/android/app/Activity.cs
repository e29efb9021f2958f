/*
 * Wraps the Unity player's current Android activity for calls from C#, inheriting the context
 * helpers from Context.
 */
using UnityEngine;


namespace android.app
{
	public class Activity : android.content.Context  
    {
		 
	  private static Activity _current;
        public Activity (AndroidJavaObject obj) : base (obj) {
        
        }
        
        public static Activity current {
            get { 
                // The activity is read once from UnityPlayer.currentActivity and cached for the
                // rest of the session.
                if (_current == null) {
                    using (AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
                        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
                        _current = new Activity (jo);
                    }
                }
                return _current;
            }
        }
        
		public void runOnUiThread(System.Action runnable)
		{
			// The Action is wrapped in an AndroidJavaRunnable so Android can run it on its main
			// thread.
			jo.Call("runOnUiThread", new AndroidJavaRunnable(runnable));
		}
        
        public AndroidJavaObject getIntent () {
            return jo.Call<AndroidJavaObject> ("getIntent");
        }
        
        public void exitToHome()
        {
            // A MAIN intent with the HOME category opens the device's home screen; the activity
            // itself is not finished.
            using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN"))
            {
                intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
                startActivity(intent);
            }
        }
	}
}
