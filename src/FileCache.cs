using System.IO;

public class FileCache
{
  string name;
  string version;
  
  string cachePath;
  
  bool cleaned = false;

  public FileCache(string name, string version) {
    this.name = name;
    this.version = version;
    
    cachePath = GetParentCacheDir() + "/" + this.name;
    
    Clean();
  }
  
  public static string GetParentCacheDir()
  {
    #if UNITY_EDITOR
    if(Global.instance.appSettings.name == "ci") { // Development settings
      return System.Environment.CurrentDirectory + "/Temp/UnityCache";
    } else {
      return System.Environment.CurrentDirectory;
    }
    #elif UNITY_ANDROID
    return android.app.Activity.current.getCacheDir();
    #else
    return System.Environment.CurrentDirectory;
    #endif
  }
  
  public string GetPath()
  {
    return cachePath + "/" + version;
  }
  
  public void Clean()
  {
    if(cleaned) return;
    
    cleaned = true;
    if(!Directory.Exists(cachePath)) return;

    if(version == null) {
      try {
        Directory.Delete(cachePath, true);
      } catch {}
      
      return;
    }
    
    try {
      
      string[] dirs = Directory.GetDirectories(cachePath);
      foreach(string d in dirs) {
        if(!DraranorString.EndsWith(d, "/" + version) && !DraranorString.EndsWith(d, "\\" + version)) {
          try {
            Directory.Delete(d, true);
          } catch {}
        }
      }

      string[] files = Directory.GetFiles(cachePath);
      foreach(string f in files) {
        try {
          File.Delete(f);
        } catch {}
      }
    } catch {}
  }
  
  public FileStream OpenWrite(string fileName, FileMode mode = FileMode.Create)
  {
    try {
      string path = GetPath();
      Directory.CreateDirectory(path);
      
      string realFileName = path + "/" + fileName;
      return new FileStream(realFileName, mode, FileAccess.Write, FileShare.None);
    } catch(System.Exception) {
    }
    
    return null;
  }
  
  public void Store(string fileName, Persist.SaveDataHandler handler)
  {
    try {
      string path = GetPath();
      Directory.CreateDirectory(path);
      
      Persist.SaveDataToPath(path +"/"+fileName, handler, false);
    } catch(System.Exception) {
    }
    
    
  }
  
  public bool Load(string fileName, Persist.LoadDataHandler handler)
  {
    return Persist.LoadDataFromPath(GetPath() +"/"+fileName, handler, false);
  }
}
