using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The screen's orientation as the game lays out for it: landscape when wider than tall, else
/// portrait. While anything listens, the size is checked each frame and a change is announced.
/// </summary>
public static class DeviceOrientation
{
    static Action<ScreenOrientation> listeners;
    static Coroutine watcher;

    public static event Action<ScreenOrientation> onOrientationChanged
    {
        add
        {
            listeners += value;
            StartWatching();
        }
        remove
        {
            listeners -= value;
        }
    }

    public static ScreenOrientation GetCurrentOrientation()
    {
        return Screen.width > Screen.height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
    }

    static void StartWatching()
    {
        if (watcher == null && Global.instance != null)
        {
            watcher = Global.instance.StartCoroutine(Watch());
        }
    }

    static IEnumerator Watch()
    {
        ScreenOrientation last = GetCurrentOrientation();
        while (listeners != null)
        {
            yield return null;
            ScreenOrientation current = GetCurrentOrientation();
            if (current != last)
            {
                last = current;
                if (listeners != null)
                {
                    listeners(current);
                }
            }
        }
        watcher = null;
    }
}
