/*
 * Loads the theme list from Resources under Global.ResourceRoot on first access and caches it;
 * destroying the cached asset clears the cache so the next access loads it again.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ThemeSet")]
public class ThemeInfoSet : ScriptableObject
{
  static ThemeInfoSet _instance;
  public static ThemeInfoSet instance
  {
    get
    {
      if (_instance == null)
      {
        _instance = Resources.Load<ThemeInfoSet>(Global.ResourceRoot+ "/ThemeSet");
      }
      return _instance;
    }
  }

  void OnDestroy()
  {
    if (_instance == this)
    {
      _instance = null;
    }
  }

  [Tooltip("The order of this array is usually important, and defines the corresponding object index. (eg. May be used by the saved game.)")]
  public ThemeInfo[] data;
}
