/*
 * Switches a small widget between a sign-in button and a user button according to the Play Games
 * sign-in state. OnEnable reads the manager's current state. OnSignedIn, subscribed from Awake
 * until OnDestroy, updates the widget whenever the manager reports a result. Pressing sign-in
 * disables that button until a result arrives, and the static EnableInteraction lets other code
 * toggle both buttons.
 */
using UnityEngine;
using UnityEngine.UI;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.OurUtils;

public class PlayGamesWidget : MonoBehaviour
{
    /// <summary>
    /// Set by the widget that most recently ran Awake.
    /// </summary>
    static PlayGamesWidget instance;

    Transform signInButtonXform;
    Button signInButton;
    Transform userButtonXform;
    Button userButton;

    /// <summary>
    /// Does nothing until some widget has run Awake.
    /// </summary>
    public static void EnableInteraction(bool enable)
    {
        // might be null
        if (instance == null)
            return;

        instance.userButton.interactable = enable;
        instance.signInButton.interactable = enable;
    }

    void Awake()
    {
        // Subscribed in Awake rather than OnEnable, so results also update the buttons while the
        // widget is inactive.
        GameCenter_GPGSManager.SignedInEvent += OnSignedIn;

        signInButtonXform = transform.Find("SignInButton");
        signInButton = signInButtonXform.GetComponent<Button>();
        signInButton.onClick.AddListener(OnSignInButtonClicked);

        userButtonXform = transform.Find("UserButton");
        userButton = userButtonXform.GetComponent<Button>();
        userButton.onClick.AddListener(OnUserButtonClicked);

        instance = this;
    }

    void OnEnable()
    {
        // Both flags must be true; a finished sign-in that did not succeed still shows the sign-in
        // button.
        if (GameCenter_GPGSManager.UserSignInComplete && GameCenter_GPGSManager.UserSignedIn)
        {
            FetchUserDetails();
            userButtonXform.gameObject.SetActive(true);
            signInButtonXform.gameObject.SetActive(false);
        }
        else
        {
            userButtonXform.gameObject.SetActive(false);
            signInButtonXform.gameObject.SetActive(true);
        }
    }

    void OnDestroy()
    {
        GameCenter_GPGSManager.SignedInEvent -= OnSignedIn;
    }

    void FetchUserDetails()
    {
        if(GooglePlayGames.PlayGamesPlatform.Instance == null)
        {
            return;
        }
    }

    void OnSignedIn(bool signedIn)
    {
        // Both buttons are re-enabled on any result, which undoes the lock set when sign-in was
        // pressed.
        signInButton.interactable = true;
        userButton.interactable = true;

        if (!signedIn)
        {
            userButtonXform.gameObject.SetActive(false);
            signInButtonXform.gameObject.SetActive(true);
        }
        else
        {
            FetchUserDetails();

            userButtonXform.gameObject.SetActive(true);
            signInButtonXform.gameObject.SetActive(false);
        }
    }

    void OnSignInButtonClicked()
    {
        signInButton.interactable = false;
        GameCenter_GPGSManager.SignIn();
    }

    void OnUserButtonClicked()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        HUDManager.instance.GoToScreen(HUDManager.Screen.PlayGames);
    }
}
