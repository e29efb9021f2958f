/*
 * Provides a static front end for sign-in through Unity's Social API, backed by Google Play Games,
 * which is configured and activated when the component awakes. Create attaches one instance to
 * Global's object. SignIn resets the pending and completion flags and starts authentication. The
 * callback marks completion, raises SignedInEvent and refreshes achievements on success. SignOut
 * raises the event with false.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

	public class GameCenter_GPGSManager : MonoBehaviour {

	public static GameCenter_GPGSManager instance;

	public static event Action<bool> SignedInEvent;

	public static bool UserSignInComplete{
		get;
		private set;
	}

	public  static bool SignInPending{
		get;
		private set;
	}

	public static bool UserSignedIn{
		get{
			return     Social.localUser.authenticated;
		}
	}

	private static bool _signInDialogAllowed = false;
	public static bool SignInDialogAllowed {
		get { return _signInDialogAllowed; }
		// Setting this to true starts a pending sign-in at once; setting it to false only stores
		// the value.
		set {
			_signInDialogAllowed = value;
			if (value == false) {
				return;
			}
			if (SignInPending) {
				SignIn();
			}
		}
	}

	public static void Create()
	{
		if (instance != null) {
			return;
		}
		instance = Global.instance.gameObject.AddComponent<GameCenter_GPGSManager>();
	}

  void Awake() {
    PlayGamesClientConfiguration.Builder builder = new PlayGamesClientConfiguration.Builder();
    if (DraranorCloudSave.active) {
	    // Saved games are enabled only if cloud save is active when Awake runs.
	    builder.EnableSavedGames();
    }
    // The configuration must be initialized before Activate makes Play Games the active social
    // platform.
    PlayGamesPlatform.InitializeInstance(builder.Build());
    PlayGamesPlatform.Activate();
  }

	private static void OnUserAuthenticated(bool signedIn)
	{
		GameCenter_GPGSManager.UserSignInComplete = true;
		if (GameCenter_GPGSManager.SignedInEvent != null) {
			GameCenter_GPGSManager.SignedInEvent(signedIn);
		}
	    if(signedIn)
	        Achievements.Refresh();
	}


	public static void SignIn()
	{
		GameCenter_GPGSManager.SignInPending = false;
		GameCenter_GPGSManager.UserSignInComplete = false;
		Social.localUser.Authenticate(OnUserAuthenticated);
	}

	public static void SignOut()
	{
		GameCenter_GPGSManager.SignInPending = false;
		PlayGamesPlatform.Instance.SignOut();
		if (GameCenter_GPGSManager.SignedInEvent != null) {
			GameCenter_GPGSManager.SignedInEvent(false);
		}
	}
}
