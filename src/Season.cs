using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One dated event, such as Christmas. While the date is inside [start, end) the season is active
/// and its setup has run (e.g. its notification is up); once the date leaves that span it is torn
/// down. Its start action changes the player's game (theme, unlocks) and its end action undoes
/// that; each runs once per span: which span was started is kept in PlayerPrefs, so a restart
/// inside the span does not start it again, and a span that ended while the game was closed is
/// ended on the next launch.
/// </summary>
public class Season
{
    const string PREFS_PREFIX = "season.";

    public readonly string id;
    public readonly DateTime start;
    public readonly DateTime end;
    public readonly bool usingGifts;

    readonly Action<Action> onStart;
    readonly Action<Action> onEnd;
    readonly Action setup;
    readonly Action teardown;

    bool running = false;
    bool changing = false;

    public Season(string id, DateTime start, DateTime end, bool usingGifts, Action<Action> onStart, Action<Action> onEnd, Action setup, Action teardown)
    {
        this.id = id;
        this.start = start;
        this.end = end;
        this.usingGifts = usingGifts;
        this.onStart = onStart;
        this.onEnd = onEnd;
        this.setup = setup;
        this.teardown = teardown;
    }

    public bool active
    {
        get { return running; }
    }

    string prefsKey
    {
        get { return PREFS_PREFIX + id; }
    }

    /// <summary>
    /// The end date names the span: unlike the start, it does not move with an early start.
    /// </summary>
    string spanToken
    {
        get { return end.Ticks.ToString(CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// Brings the season in line with the date. A start or end action may finish later (it waits
    /// for the save to load); until then no second one begins.
    /// </summary>
    public void Update(DateTime now)
    {
        bool inSpan = start <= now && now < end;
        string started = PlayerPrefs.GetString(prefsKey, string.Empty);

        if (inSpan)
        {
            if (!running)
            {
                running = true;
                if (setup != null)
                {
                    setup();
                }
            }
            if (started != spanToken && !changing && onStart != null)
            {
                changing = true;
                onStart(() => Record(spanToken));
            }
            return;
        }

        if (running)
        {
            running = false;
            if (teardown != null)
            {
                teardown();
            }
        }
        if (started.Length > 0 && !changing && onEnd != null)
        {
            changing = true;
            onEnd(() => Record(string.Empty));
        }
    }

    void Record(string startedSpan)
    {
        PlayerPrefs.SetString(prefsKey, startedSpan);
        PlayerPrefs.Save();
        changing = false;
    }
}
