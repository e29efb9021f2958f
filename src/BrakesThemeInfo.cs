/*
 * Extends the theme definition with per-theme visuals, effects, sounds, file overrides and skybox
 * settings, plus FX prefabs keyed by FX type; GetUnlockedThemes gathers unlocked theme ids from
 * vehicle data and game data.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class FXOverride {
    public FXManager.FXType type;
    public GameObject effect;
}

public class BrakesThemeInfo : ThemeInfo
{
    [Header("Brakes/Rider Settings")]
    [Tooltip("Is this theme unlocked by default?")]
    public bool unlocked = true;

    public string themeUIname = string.Empty;
    public Color themeIconBGColor = Color.blue;

    public Sprite themeIcon;

    public float slowTimeIntensityScale = 1.0f;

    public FXOverride[] fxOverrides;

    public Material wheelTrail;

    public GameObject wheelGroundFX;
    public GameObject wheelWaterFX;

    public string ambienceSound;

    public string overrideLogoImage = string.Empty;

    public string overrideCoinFilename = string.Empty;

    public string overrideMusicFilename = string.Empty;
    public string overrideOutroFilename = string.Empty;

    [Header("Skybox Settings")]
    public string envScene = "Skybox";
    public GameObject diorama;
    public GameObject plinth;
    public GameObject costumePlinthOverride;
    [Tooltip("This will override the sky gradient in the environment scene.")]
    public Material envSky;
    public GameObject[] envTrees;
    public Texture2D[] envSplats;
    public Color envFogColor = new Color(0.250980392f, 0.43529412f, 0.333333333f);
    public float envFogStart = -37.72f;
    public float envFogEnd = 403.33f;

    /// <summary>
    /// Shared by every caller; GetUnlockedThemes clears and refills this one list rather than
    /// making a new one.
    /// </summary>
    private static List<int> unlockedThemeIDs = new List<int>();

    /// <summary>
    /// Returns the same list instance each time, so a result kept from an earlier call changes on
    /// the next; ids are appended without deduplication.
    /// </summary>
    public static List<int> GetUnlockedThemes()
    {
        unlockedThemeIDs.Clear();

        VehicleInfoSet.AppendUnlockedThemes(ref unlockedThemeIDs);
        GameData.AppendUnlockedThemes(ref unlockedThemeIDs);
        
        return unlockedThemeIDs;
    }
}
