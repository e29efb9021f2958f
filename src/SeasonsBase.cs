using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's seasons. Init loads the season assets and builds each one's Season; Update (called
/// at boot and before each new level) starts and ends them by the date.
/// </summary>
public class SeasonsBase
{
    const string SEASONS_RESOURCE_FOLDER = "/Seasons";

    static List<Season> seasons;
    static Func<bool> save;

    /// <summary>
    /// With seasonObjects null, the assets under &lt;ResourceRoot&gt;/Seasons are loaded. save is
    /// what SaveGame calls. Only the first call counts.
    /// </summary>
    public static void Init(SeasonsObjectBase[] seasonObjects, Func<bool> save)
    {
        if (seasons != null)
        {
            return;
        }
        SeasonsBase.save = save;

        if (seasonObjects == null)
        {
            seasonObjects = Resources.LoadAll<SeasonsObjectBase>(Global.ResourceRoot + SEASONS_RESOURCE_FOLDER);
        }

        seasons = new List<Season>(seasonObjects.Length);
        foreach (SeasonsObjectBase seasonObject in seasonObjects)
        {
            seasonObject.BuildSeason();
            if (seasonObject.season != null)
            {
                seasons.Add(seasonObject.season);
            }
        }

        Update();
    }

    public static void Update()
    {
        if (seasons == null)
        {
            return;
        }
        DateTime now = DateTime.Now;
        foreach (Season season in seasons)
        {
            season.Update(now);
        }
    }

    /// <summary>
    /// An unknown id gives a season that is never active.
    /// </summary>
    public static Season Get(string id)
    {
        if (seasons != null)
        {
            foreach (Season season in seasons)
            {
                if (season.id == id)
                {
                    return season;
                }
            }
        }
        return new Season(id, DateTime.MinValue, DateTime.MinValue, false, null, null, null, null);
    }

    /// <summary>
    /// True while an active season hands out daily presents.
    /// </summary>
    public static bool usingPresents
    {
        get { return GetPresentsSeason() != null; }
    }

    /// <summary>
    /// Names the present season now running (its end date), 0 when none is; the save compares it
    /// to tell when the present streak moved to a new season.
    /// </summary>
    public static long getPresentsSeasonIdentifier
    {
        get
        {
            Season season = GetPresentsSeason();
            return season == null ? 0 : season.end.Ticks;
        }
    }

    public static void SaveGame()
    {
        if (save != null)
        {
            save();
        }
    }

    static Season GetPresentsSeason()
    {
        if (seasons != null)
        {
            foreach (Season season in seasons)
            {
                if (season.active && season.usingGifts)
                {
                    return season;
                }
            }
        }
        return null;
    }
}
