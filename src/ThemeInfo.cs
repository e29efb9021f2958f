/*
 * Holds one theme's state flags, fog and lighting values, and statically tracks the current theme
 * chosen from ThemeInfoSet. Reading current picks a theme on first use. The preferred index comes
 * from themeOverride when that is zero or more, and otherwise from the saved ThemeIndex setting,
 * which defaults to 0. If the preferred index lies within the set it is used; otherwise a random
 * theme is chosen.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "NewTheme")]
public class ThemeInfo : ScriptableObject
{
  static ThemeInfo _current;

  public static ThemeInfo current
  {
    get { EnsureInit(); return _current; }
  }

  public static int currentIndex { get; private set; }

  public static void EnsureInit()
  {
    if (_current != null)
    {
      return;
    }

    var index = GetThemePreference();
    if (index >= 0 && index < ThemeInfoSet.instance.data.Length)
    {
      SetTheme(index);
    }
    else
    {
      SetRandomTheme();
    }
  }

  public static int GetThemePreference()
  {
    return themeOverride < 0
      ? PlayerPrefs.GetInt("ThemeIndex", 0)
      : themeOverride;
  }

  public static void SetThemePreference(int index)
  {
    PlayerPrefs.SetInt("ThemeIndex", index);
  }

  public static void SetTheme(int index)
  {
    currentIndex = index;
    _current = ThemeInfoSet.instance.data[index];
  }

  public static void SetRandomTheme()
  {
    // Without GetRandomThemeRange the integer range is 0 to 1 exclusive, so the drawn index is 0;
    // OverrideThemeIndex may then replace the drawn index.
    var index = UnityEngine.Random.Range(0, GetRandomThemeRange != null ? GetRandomThemeRange() : 1);

    if (OverrideThemeIndex != null)
    {
      index = OverrideThemeIndex(index);
    }
    SetTheme(index);
  }

  /// <summary>
  /// A negative value means no override, so the saved setting is used.
  /// </summary>
  public static int themeOverride = -1;

  public static Func<int> GetRandomThemeRange;
  public static Func<int, int> OverrideThemeIndex;

  [Tooltip("A space separated list of state flag names.")]
  public string[] stateFlags = new string[0];

  public bool GetState(string stateName)
  {
    // Each listed flag is checked with an exact, case-sensitive match.
    foreach (var state in stateFlags)
    {
      if (state.Equals(stateName))
      {
        return true;
      }
    }
    return false;
  }

  public Color fogColor = new Color(71f/255, 111f/255, 64f/255);
  public float fogStart = 75;
  public float fogEnd = 350;

  public void ApplyFogSettings()
  {
    RenderSettings.fogColor = fogColor;
    RenderSettings.fogStartDistance = fogStart;
    RenderSettings.fogEndDistance = fogEnd;
  }

  public bool overrideLighting;
  public Color ambientSkyColor;
  public Color ambientEquatorColor;
  public Color ambientGroundColor;
  public Vector3 lightRotation = new Vector3(-26.72953f, -63.81067f, 56.5094f);
  public Color lightColor = Color.white;
  public float lightIntensity = 1.03f;

  public void ApplyAmbientLightSettings()
  {
    RenderSettings.ambientSkyColor = ambientSkyColor;
    RenderSettings.ambientEquatorColor = ambientEquatorColor;
    RenderSettings.ambientGroundColor = ambientGroundColor;
  }
}
