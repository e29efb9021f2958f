// Stand-in for UnityEngine.AssetBundle and AssetBundleCreateRequest (Unity engine): bundle files cannot be read here, so loads give null as for a bad file.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest() { done = true; }
    }

    public sealed class AssetBundle : Object
    {
        AssetBundle() { }

        // Unity logs the failure and returns null when the file is missing or is no bundle it can open.
        public static AssetBundle LoadFromFile(string path)
        {
            string why = !File.Exists(path) ? "the file does not exist" : "bundle archives are not supported by the engine stand-in";
            Console.Error.WriteLine("Unable to open archive file: " + path + " (" + why + ")");
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { LoadFromFile(path); return new AssetBundleCreateRequest(); }

        public T LoadAsset<T>(string name) where T : Object { return null; }
        public T[] LoadAllAssets<T>() where T : Object { return new T[0]; }
    }
}
