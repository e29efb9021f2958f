/*
 * Wraps a Java PackageManager so feature checks can be made from C#; Context.getPackageManager
 * creates and caches instances.
 */
namespace android.content.pm {
	public class PackageManager {

        private UnityEngine.AndroidJavaObject jo;
 
 
        internal PackageManager (UnityEngine.AndroidJavaObject obj) {
            jo = obj;
        }
 
        public bool hasSystemFeature (string name) {
            return jo.Call<bool> ("hasSystemFeature", name);
        }
 
    }
}
