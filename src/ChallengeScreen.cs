using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Takes a friend's challenge link (a shared replay): while up it fetches the replay, queues it to
/// be raced as a ghost, and restarts straight into that run. It also builds the message that
/// shares a replay link.
/// </summary>
public class ChallengeScreen : MonoBehaviour
{
    static ChallengeScreen instance;
    static string pendingReplayId;

    [NonSerialized] public bool active;

    void Awake()
    {
        instance = this;
        if (pendingReplayId == null)
            gameObject.SetActive(false);
        else
            Open(pendingReplayId);
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Handles links of the form protocol://challenge/REPLAY_ID.
    /// </summary>
    public static void RegisterDeeplinkHandlers()
    {
        DeepLinks.RegisterDeeplinkHandler("challenge", (string path, Dictionary<string, object> args) =>
        {
            if (string.IsNullOrEmpty(path))
                return;
            pendingReplayId = path;
            if (instance != null)
                instance.Open(path);
        });
    }

    /// <summary>
    /// Shares a replay's link through the system share sheet; body may hold {0} for the link.
    /// </summary>
    public static void GenerateAndShareLink(string url, string subject, string body, Transform origin)
    {
        string text = body.Contains("{0}") ? string.Format(body, url) : body + " " + url;
        Global.Share(origin, subject, text);
    }

    void Open(string replayId)
    {
        active = true;
        gameObject.SetActive(true);
        CloudConfig.GetReplayFetchUri(replayId, (string url) =>
        {
            if (string.IsNullOrEmpty(url))
            {
                Close();
                return;
            }
            DraranorHttp.Request("GET", url).onResponse = OnDownloaded;
        });
    }

    void OnDownloaded(DraranorHttp http)
    {
        BrakesReplay replay = http.errorMessage == null && http.bytes != null ? BrakesReplay.LoadDataFromMemory(http.bytes, true) : null;
        Close();
        if (replay == null)
            return;

        BrakesReplayManager.ChallengeThisReplayNext(replay);
        StartScreen.quickStart = true;
        GameManager.instance.Restart(false, true, true);
    }

    void Close()
    {
        pendingReplayId = null;
        active = false;
        gameObject.SetActive(false);
    }
}
