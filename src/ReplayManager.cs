using System;
using UnityEngine;

/// <summary>
/// Screen-video recording of a run, for the "record replay" option. This build has no native
/// recorder, so a recording starts at once and holds no video; the state the game asks about is
/// kept all the same, and ShowUI with nothing recorded closes straight away.
/// </summary>
public static class ReplayManager
{
    static bool starting;
    static bool recording;
    static bool hasRecording;

    /// <summary>
    /// True while a recording is being started; the system permission prompt pauses the app then,
    /// and that pause must not pause the game.
    /// </summary>
    public static bool IsStarting()
    {
        return starting;
    }

    public static void StartRecording(bool withMicrophone)
    {
        if (recording)
            return;
        starting = true;
        hasRecording = false;
        recording = true;
        // No recorder to wait for: started as soon as asked.
        starting = false;
    }

    public static void StopRecording()
    {
        if (!recording)
            return;
        recording = false;
        hasRecording = true;
    }

    /// <summary>
    /// Drops the recording, finished or not.
    /// </summary>
    public static void Discard()
    {
        recording = false;
        starting = false;
        hasRecording = false;
    }

    /// <summary>
    /// Shows the recorded video's preview and share panel under parent; onClose runs when it is
    /// closed, at once when there is nothing to show.
    /// </summary>
    public static void ShowUI(RectTransform parent, Action onClose)
    {
        if (recording)
            StopRecording();
        if (onClose != null)
            onClose();
    }
}
