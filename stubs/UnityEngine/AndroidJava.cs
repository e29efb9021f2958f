// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, AndroidJavaRunnable): no Java is ever called.
using System;
using System.IO;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    /// <summary>There is no Java VM: calls do nothing and return default(T) (null for an object),
    /// except the player's activity and the app's files and cache folders, which are the device's
    /// folders here (persistentDataPath and temporaryCachePath).</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        readonly object[] args;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            this.args = args;
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            object result = null;
            if (className == "android.app.Activity" && methodName == "getFilesDir")
                result = new AndroidJavaObject("java.io.File", Application.persistentDataPath);
            else if (className == "android.app.Activity" && methodName == "getCacheDir")
                result = new AndroidJavaObject("java.io.File", Application.temporaryCachePath);
            else if (className == "java.io.File" && methodName == "getAbsolutePath")
                result = Path.GetFullPath((string)this.args[0]);
            return result is T ? (T)result : default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            object result = className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" ? new AndroidJavaObject("android.app.Activity") : null;
            return result is T ? (T)result : default(T);
        }

        /// <summary>No Java object stands behind it: the reference is always null.</summary>
        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    /// <summary>A C# object standing for a Java interface; with no Java side, nothing calls it.</summary>
    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }
    }
}
