/*
 * Shows one HUD screen at a time. Awake finds a child object for each name in screenNames, and
 * GoToScreen hides the current screen, shows the requested one and remembers the previous one as
 * lastScreen. While the component is enabled, vehicle and GameManager events switch to the
 * Crashed, Pause/Game and Screenshot screens. After a crash, ShowDelayedGameOverScreen waits three
 * seconds and then calls GoToEndScreen, which picks a gift, special prize, present or game-over
 * screen. The static goToScreen selects the screen that Start opens, and it is set back to Start
 * after every switch.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HUDManager : MonoBehaviour
{
	public static HUDManager instance;

	public static Screen goToScreen = Screen.Start;

	const float endScreenDelay = 3.0f;

	/// <summary>
	/// From VehicleTrial onward, each value is an index into screenNames and screens, so the order
	/// here must match that array; for example, Crashed is 7, which selects "CrashScreen". None
	/// (-1) means no screen is shown.
	/// </summary>
	public enum Screen
	{
		None = -1,
		VehicleTrial,
		PresentCollect,
		GiftCollect,
		Start,
		Home,
		Game,
		Pause,
		Crashed,
		GameOver,
		Prize,
		Settings,
		Credits,
		Draranor,
		Screenshot,
		PlayGames,
		ReviveStart,
		Missions,
		IAPShop,
		ShopPanel,
		PowerupSelectScreen,
	}
	
	/// <summary>
	/// Kept in the same order as the Screen enum, so a new screen needs entries at the same
	/// position in both.
	/// </summary>
	static string[] screenNames = new string[] {
		"VehicleTrialScreen",
		"PresentCollectScreen",
		"GiftCollectScreen",
		"StartScreen",
		"HomeScreen",
		"GameScreen",
		"PauseScreen",
		"CrashScreen",
		"GameOverScreen",
		"PrizeScreen",
		"SettingsScreen",
		"CreditsScreen",
		"DraranorScreen",
		"ScreenshotScreen",
		"PlayGamesScreen",
		"ReviveStartScreen",
		"MissionsScreen",
		"IAPShopScreen",
		"ShopPanel",
		"PowerupSelectScreen"
	};

	/// <summary>
	/// Filled in Awake with one slot per name; a slot stays null when no child with that name
	/// exists.
	/// </summary>
	GameObject[] screens;

	Screen currentScreen = Screen.None;
	Screen lastScreen = Screen.None;
	
	public Screen GetCurrentScreen() {
		return currentScreen;
	}
	
	public Screen GetLastScreen() {
		return lastScreen;
	}
	
	public void SetLastScreen( Screen lastScreen ) {
		this.lastScreen = lastScreen;
	}

	void Awake()
	{
		instance = this;

		screens = new GameObject[screenNames.Length];
		for (int i = 0; i < screenNames.Length; ++i)
		{
			// The names contain no slash, so Find only looks at direct children of this object.
			Transform screen = transform.Find(screenNames[i]);
			if (screen)
			{
				screens[i] = screen.gameObject;
			}
		}
	}

	void Start()
	{
		GoToScreen(goToScreen);	
	}

	void OnEnable()
	{
		Vehicle.onVehicleCrashed += ShowCrashedScreen;
		Vehicle.onVehicleCliffed += ShowCrashedScreen;
		GameManager.onPaused += Paused;
		GameManager.onUnPaused += Paused;
		GameManager.onScreenShotToggled += Screenshot;
	}

	void OnDisable()
	{
		Vehicle.onVehicleCrashed -= ShowCrashedScreen;
		Vehicle.onVehicleCliffed -= ShowCrashedScreen;
		GameManager.onPaused -= Paused;
		GameManager.onUnPaused -= Paused;
		GameManager.onScreenShotToggled -= Screenshot;
	}
	
	void ShowCrashedScreen()
	{
		// Acts only while the Game screen is up and screenshot mode is off, so a crash and a cliff
		// event together, or a crash while paused, switch screens at most once.
		if (!GameManager.instance.screenshotMode && currentScreen == Screen.Game)
		{
			GoToScreen(Screen.Crashed);
		}
	}

	public void ShowDelayedGameOverScreen()
	{
		StartCoroutine(DelayEndScreen());
	}

	/// <summary>
	/// After the delay it leaves screenshot mode through ScreenshotMode, then moves on only if
	/// Crashed is still the current screen; if the screen changed during the three seconds, nothing
	/// happens.
	/// </summary>
	IEnumerator DelayEndScreen()
	{
		yield return new WaitForSeconds(endScreenDelay);

		if (GameManager.instance.screenshotMode)
		{
			GameManager.instance.ScreenshotMode();
		}

		if (HUDManager.instance.GetCurrentScreen() == Screen.Crashed)
		{
			GoToEndScreen();
		}
	}

	/// <summary>
	/// Set while a fade toward an end screen is pending and cleared in the fade callback, so
	/// repeated calls during the fade return early.
	/// </summary>
	bool fadingToEndScreen;

	public void GoToEndScreen()
	{
		if (fadingToEndScreen)
		{
			return;
		}

		CommonScreen.instance.CloseEffectUI();

		if (MissionsSystem.Allowed() && !BrakesReplayManager.PlayingReplay())
		{
			MissionsSystem.EndRound();
		}

		// The checks run in priority order (season present, collected special prize, expired
		// present timer, plain game over), and only the first match is used.
		if (SeasonsBase.usingPresents && GameData.EligibleForPresentForSeason())
		{
			fadingToEndScreen = true;
			// The screen switch happens inside the fade-out callback, so it takes place while the
			// view is faded.
			Fader.instance.FadeOut(0.2f, false, () =>
			{
				fadingToEndScreen = false;
				GiftScreen.SetMode(GiftScreen.Mode.GSM_DAILY_GIFT);
				instance.GoToScreen(Screen.GiftCollect);
			});
		}
		else if (SpecialPrize.GetCollectedPrize())
		{
			fadingToEndScreen = true;
			Fader.instance.FadeOut(0.2f, false, () =>
			{
				fadingToEndScreen = false;
				GiftScreen.SetMode(GiftScreen.Mode.GSM_SPECIAL_PRIZE);
				instance.GoToScreen(Screen.GiftCollect);
			});
		}
		else if (GameData.TimeToNextPresent() <= TimeSpan.Zero)
		{
			fadingToEndScreen = true;
			Fader.instance.FadeOut(0.2f, false, () =>
			{
				fadingToEndScreen = false;
				instance.GoToScreen(Screen.PresentCollect);
			});
		}
		else
		{
			GoToScreen(Screen.GameOver);
		}
	}

	void Paused()
	{
		GoToScreen(GameManager.instance.paused ? Screen.Pause : Screen.Game);
	}
	
	void Screenshot()
	{
		// When the vehicle has crashed or a replay is playing, leaving screenshot mode returns to
		// Crashed instead of Game.
		if (!GameManager.instance.playerVehicle.crashed && !BrakesReplayManager.PlayingReplay())
		{
			GoToScreen(GameManager.instance.screenshotMode ? Screen.Screenshot : Screen.Game);
		}
		else
		{
			GoToScreen(GameManager.instance.screenshotMode ? Screen.Screenshot : Screen.Crashed);
		}
	}

	public void GoToScreen(Screen screenId)
	{
		// Asking for the current screen again returns right away, so lastScreen keeps its value
		// and no ad or analytics call repeats.
		if (screenId == currentScreen) { return; }

		// Comparing the enum with 0 skips None, which has no screen object to hide.
		if (currentScreen >= 0)
		{
			screens[(int)currentScreen].SetActive(false);
		}

		lastScreen = currentScreen;
		currentScreen = screenId;

		if (screenId >= 0)
		{   Debug.Log("dev--HUDManager--GoToScreen--Showid是"+screenId+"---显示的场景---"+screens[(int)screenId].name);
			// Passes 10 for Settings, 3 for Crashed and 2 for every other screen, except on the
			// first screen shown after isFirstInGame was set, where the call is skipped and the
			// flag is then cleared.
			if (!MyAdvertisementManager.isFirstInGame) {

				if (screenId.ToString ().Equals ("Settings")) {
					MyAdvertisementManager.OnShowInnerAds (10);
				} else if (screenId.ToString ().Equals ("Crashed")) {
					MyAdvertisementManager.OnShowInnerAds (3);
				} else {
					MyAdvertisementManager.OnShowInnerAds (2);
				}
			}
			if (MyAdvertisementManager.isFirstInGame) {
				MyAdvertisementManager.isFirstInGame = false;
			}
			screens[(int)screenId].SetActive(true);
			// Analytics receives the enum name, such as "GameOver".
			Analytics.OpenScreen(screenId.ToString());
		}

		goToScreen = Screen.Start;
	}
}
