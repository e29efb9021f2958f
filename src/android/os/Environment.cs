/*
 * Gives static access to Java's android.os.Environment, creating the Java class handle on first
 * use and reusing it afterwards. getExternalStorageDirectory returns the raw Java File object,
 * which the caller then owns.
 */
using UnityEngine;
using android.os;

namespace android.os
{	
	public static class Environment  {
	
		private static AndroidJavaClass clazz;
		public static AndroidJavaClass getClass() {
			
			if (Environment.clazz == null) clazz = new AndroidJavaClass("android.os.Environment"); 
			return clazz;
		}
		
		public static string getExternalStorageState() {
			return Environment.getClass().CallStatic<string>("getExternalStorageState");
		}
		
		public static AndroidJavaObject getExternalStorageDirectory() {
			return Environment.getClass().CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
		}
	}
}
