/*
 * Drives the Google Play Games menu. Awake wires the Achievements, Leaderboards, SignOut and Back
 * buttons under Body and registers this object as the static instance. The achievements and
 * leaderboard UIs are opened through PlayGamesPlatform, and a NotAuthorized status from either
 * signs the user out. While enabled, the screen listens to the sign-in event and returns to the
 * Start screen when sign-in is reported as false. The Back button, gamepad BACK and Sign Out also
 * lead there.
 */
using UnityEngine;
using UnityEngine.UI;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.OurUtils;

public class PlayGamesScreen : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still refers to this object, so
    /// destroying an older screen does not wipe a newer instance.
    /// </summary>
    public static PlayGamesScreen instance;

    void Awake()
    {
        Transform xform = transform.Find("Body");

        xform.Find("Achievements").GetComponent<Button>().onClick.AddListener(OnAchievementsClicked);
        xform.Find("Leaderboards").GetComponent<Button>().onClick.AddListener(OnLeaderboardsClicked);
        xform.Find("SignOut").GetComponent<Button>().onClick.AddListener(OnSignOutClicked);
        xform.Find("Back").GetComponent<Button>().onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Start);
        });

        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void OnEnable()
    {
        // Subscribed only while enabled, so sign-in changes that happen while the screen is hidden
        // are not handled here.
        GameCenter_GPGSManager.SignedInEvent += OnSignedIn;
    }

    void OnDisable()
    {
        GameCenter_GPGSManager.SignedInEvent -= OnSignedIn;
    }

    void Update()
    {
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
        {
            Debug.Log("dev--PlayGamesScreen--Escape--BACK==" + Gamepad.Button.BACK);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Start);
        }
    }

    void OnSignedIn(bool signedIn)
    {
        if (!signedIn)
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.Start);
        }
    }

    void OnAchievementsClicked()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        // The callback runs with the UI's result status; only NotAuthorized triggers an action.
        PlayGamesPlatform.Instance.ShowAchievementsUI(
            (UIStatus status) =>
            {
                if (status == UIStatus.NotAuthorized)
                {
                    GameCenter_GPGSManager.SignOut();
                }
            });
    }

    void OnLeaderboardsClicked()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        // Passes null as the leaderboard id, so no particular leaderboard is requested.
        PlayGamesPlatform.Instance.ShowLeaderboardUI(null,
            (UIStatus status) =>
            {
                if (status == UIStatus.NotAuthorized)
                {
                    GameCenter_GPGSManager.SignOut();
                }
            });
    }

    void OnSavedGamesClicked()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }

    void OnSignOutClicked()
    {
        // Sign-out is requested before the click sound plays and the screen changes.
        GameCenter_GPGSManager.SignOut();
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        HUDManager.instance.GoToScreen(HUDManager.Screen.Start);
    }
}
