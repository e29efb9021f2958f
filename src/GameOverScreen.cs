/*
 * Drives the end-of-run screen. On enable it subscribes to mission, store, coin and pack events,
 * then runs the UpdateState coroutine, which reads the run's distances, records stats, may offer a
 * revive, drains queued mission and rank-up popups, and finally calls SetupMain to show scores,
 * leaderboard state and banners. Buttons grow and shrink through TweenScale components added in
 * Awake, and gamepad navigation is relinked about once a second. Banner actions start rewarded
 * ads, purchases or screen changes, and their callbacks re-enable input through the shared
 * CanvasGroup. Replay sharing runs a chain of HTTP callbacks that a coroutine waits on through one
 * done flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Stores;

public class GameOverScreen : MonoBehaviour
{
	/// <summary>
	/// Raised from OnEnable each time the screen becomes active, before the state coroutine starts.
	/// </summary>
	public static event Action onDisplayed;

	/// <summary>
	/// Stage of the UpdateState coroutine. It starts at None and advances through Revive, Missions
	/// and Main, and it is set back to None when a revive restarts the game.
	/// </summary>
	private GameOverScreen.State state;

	private Text presentNextRewardText;
	private Text distanceLabel;
	private Text bestDistanceLabel;
	private GameObject bestDistanceReward;

	private bool earnedDistanceReward;
    private float totalDistanceLastRound;
    private float travelledDistanceLastRound;
	private float thrownDistanceLastRound;

    /// <summary>
    /// Mission-complete and rank-up popups that arrive while one is already showing. Because it is
    /// a stack, waiting popups come out newest first.
    /// </summary>
    private Stack<MissionSystemUpdateStub> missionUpdateQueue = new Stack<MissionSystemUpdateStub>();

    private Button[] bottomRowOfButtons;
	private Button[] topRowOfButtons;
	/// <summary>
	/// TweenScale components added in Awake for every button of both rows. They are sorted left to
	/// right so their durations stagger the grow and shrink animations.
	/// </summary>
	private List<TweenScale> buttonScalers = new List<TweenScale>();

	public AnimationCurve buttonScaleInCurve;
	public AnimationCurve buttonScaleOutCurve;

	/// <summary>
	/// Set once this run's score has gone to the leaderboard, so a later sign-in event does not
	/// report it again.
	/// </summary>
	private bool scoreReported;
	/// <summary>
	/// False until SetupMain first runs. Later passes of SetupMain only refresh and regrow, and
	/// ShouldOfferRevive and UpdateState read this flag to tell a repeat display from the first
	/// one.
	/// </summary>
	private bool hasBeenEnabled;
	/// <summary>
	/// Keeps CalculateBestScore from paying the new-best reward more than once per instance.
	/// </summary>
	private bool bestDistanceAwarded;
	/// <summary>
	/// Revive cooldown counter shared by all instances. Revive and a declined popup set it to 0,
	/// which blocks the next offer, and each pass through the revive stage that does not revive
	/// adds one. It starts at 1 so the first game over is not blocked.
	/// </summary>
	private static int timesSinceLastRevive = 1;

	private GameObject gpgLeaderboardImage;
	private GameObject gpgSignInImage;

	private GameObject fader;
	const string LEADERBOARD_ID = "failyleaderboard";

	private DynamicDialog dynamicDialog;
	private DynamicDialog popupRewardDialog;
	private PopupDialog retryGhostDialog;
	private TimedDynamicDialog reviveDialog;
	/// <summary>
	/// Static request to show the revive rewarded ad on the next pass through the revive stage
	/// instead of the coin popup. ShowReviveAd clears it only when an ad is actually shown.
	/// </summary>
	private static bool reviveAdQueued = false;
    /// <summary>
    /// Coin cost of a revive. The same value is paid as the new-best-distance reward and passed as
    /// the last argument when the coin ad is shown.
    /// </summary>
    const int COINS_FOR_REVIVE = 20;
	const float REVIVE_CHANCE = 0.5f;
	const float REVIVE_TIMEOUT = 10;
	/// <summary>
	/// Static switch that skips the distance checks in ShouldOfferRevive. Revive and the first
	/// SetupMain reset it to false.
	/// </summary>
	public static bool forceReviveOffer = false;

	/// <summary>
	/// Forced to false in Awake. That hides the replay and ghost buttons and makes the replay and
	/// ghost banners ineligible.
	/// </summary>
	private bool allowReplaysAndChallenges = false;

	private DynamicDialog missionSystemDialog;

	private bool gameLoopLocked;
	private bool finishedOnScreen;
	/// <summary>
	/// Snapshot of the replay mode taken at the start of UpdateState, before NotifyOnGameEnd. It is
	/// used later for analytics, revive checks, banner eligibility and the ghost retry.
	/// </summary>
	private bool wasRecordingReplay;
	private bool wasWatchingReplay;
	private bool wasChallengingReplay;
	private bool gotMilestone;

	// banners //
	private BannerSystem banners;
	private BannerSystem.Banner prizeBanner;
	private BannerSystem.Banner removeAdsbanner;
	private BannerSystem.Banner earnCoinsBanner;
	private BannerSystem.Banner mapBanner;
	private BannerSystem.Banner lmgBanner;
	private BannerSystem.Banner shieldBanner;
	private BannerSystem.Banner missileBanner;
	// share members //
	private Transform shareMenuRoot;
	private PopupDialog shareMenuPopup;
	private GameObject shareBtnObj;
	private string replayShareURL;
	private string replayShareSubject;
	private string replayShareBody;
	/// <summary>
	/// True once the confirm step of an upload has stored a share link, which lets
	/// ShareReplayViaLink reuse it instead of uploading again.
	/// </summary>
	private bool alreadyHasShareURL { get { return !string.IsNullOrEmpty(replayShareURL); } }
	private bool viewedMap = false;

	private Button restartBtn = null;

	/// <summary>
	/// Looks up every child widget by path, wires the button listeners and builds the two button
	/// rows. If a child is renamed, Find returns null and the GetComponent call that follows
	/// throws.
	/// </summary>
	void Awake()
	{
		allowReplaysAndChallenges = false;
		distanceLabel = transform.Find("Distances/Last").GetComponent<Text>();
		bestDistanceLabel = transform.Find("Distances/Best").GetComponent<Text>();
		bestDistanceReward = transform.Find("Distances/BestDistanceReward").gameObject;
		GameObject distances = transform.Find("Distances").gameObject;
		Button compass = transform.Find("Compass").GetComponent<Button>();
		compass.gameObject.SetActive(MissionsSystem.Allowed());
		compass.onClick.AddListener(()=>{
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            HUDManager.instance.GoToScreen (HUDManager.Screen.Missions);
        });
		Transform bottomRowOfButtonsTransform = transform.Find("BottomRowButtons");

        Button replay = transform.Find("Replay").GetComponent<Button>();
		// With the flag false as set above, the replay and ghost buttons get no listener and are
		// hidden.
		if(allowReplaysAndChallenges)
		{
			replay.onClick.AddListener(ViewReplay);
		}
		replay.gameObject.SetActive(allowReplaysAndChallenges);
        Button home = bottomRowOfButtonsTransform.Find("Home").GetComponent<Button>();
		home.onClick.AddListener(()=> { Restart(false); });
		Button ghostChallenge = bottomRowOfButtonsTransform.Find("GhostChallenge").GetComponent<Button>();
		if(allowReplaysAndChallenges)
		{
			ghostChallenge.onClick.AddListener(RaceLastGhost);
		}
		ghostChallenge.gameObject.SetActive(allowReplaysAndChallenges);
		Button iap = bottomRowOfButtonsTransform.Find("IAP").GetComponent<Button>();
		iap.gameObject.SetActive(false);
        bottomRowOfButtonsTransform.Find("RestartPowerups").gameObject.SetActive(false);
        GameObject restart = bottomRowOfButtonsTransform.Find("Restart").gameObject;
        restartBtn = restart.GetComponent<Button>();
		restart.SetActive(true);
        restartBtn.onClick.AddListener(() => { Restart(true); });
		Transform shareMenu = transform.Find("ShareMenu/Dialog/Options/ShareReplay");
		// The share-replay option starts hidden at zero scale; SetupMain hides it again on the
		// first display.
		shareMenu.gameObject.SetActive(false);
		shareMenu.localScale = Vector3.zero;
		shareBtnObj = transform.Find("Share").gameObject;
		
			shareBtnObj.gameObject.SetActive(false);
			shareBtnObj.transform.localScale = Vector3.zero;

		// Prints the type of every component on the share button to the console.
		ForeachAllComponent(shareBtnObj.transform);
		fader = transform.Find("Fader").gameObject;
		fader.SetActive(false);

        fadeInAnimator = GetComponent<Animator>();
		Transform leaderboard = transform.Find("Leaderboard");
		gpgLeaderboardImage = leaderboard.Find("GPGLeaderboard").gameObject;
		gpgSignInImage = leaderboard.Find("GPGSignIn").gameObject;
		leaderboard.Find("Image").gameObject.SetActive(false);
        Button leaderboardButton = leaderboard.GetComponent<Button>();
        leaderboard.gameObject.SetActive(false);
        leaderboard.localScale = Vector3.zero;
        // Tapping while signed out only starts a sign-in, and only when UserSignInComplete is
        // true. The leaderboard opens on a later tap once the user is signed in.
        leaderboardButton.onClick.AddListener(()=> {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            if(!GameCenter_GPGSManager.UserSignedIn)
            {
                if(GameCenter_GPGSManager.UserSignInComplete) {
                    GameCenter_GPGSManager.SignIn();
                }

                return;
            }
            Leaderboards.Show(LEADERBOARD_ID);
        });


        presentNextRewardText = transform.Find("Present/Text").GetComponent<Text>();
        // These arrays are what RefreshButtonsForNavigation links for gamepad navigation and what
        // receive TweenScale components below.
        bottomRowOfButtons = new Button[] { home, shareBtnObj.GetComponent<Button>(), ghostChallenge, restartBtn };
		topRowOfButtons = new Button[] { iap, compass, leaderboardButton, replay };

        Gamepad.SetFirstButtonForNavigation (restartBtn);

		dynamicDialog = new DynamicDialog(transform.parent.Find("DynamicDialog"));
		popupRewardDialog = new DynamicDialog(transform.Find("PopupOfferDialog"));
		reviveDialog = new TimedDynamicDialog(transform.Find("ReviveDialog"));
		missionSystemDialog = new DynamicDialog(transform.Find("MissionCompletePopup"));

		retryGhostDialog = transform.Find("RetryGhostPopup").GetComponent<PopupDialog>();

		banners = GetComponentInChildren<BannerSystem>(true);
		// Navigation is relinked whenever the banner system invokes onRefresh, so new or removed
		// banners stay reachable.
		banners.onRefresh = RefreshButtonsForNavigation;

		transactionStatusObj = transform.Find("TransactionStatus").gameObject;
		transactionStatusText = transactionStatusObj.transform.Find("Text").GetComponent<Text>();
		allPacksScreen = transform.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();

		buttonScalers.Clear();
		for(int i = 0; i < bottomRowOfButtons.Length; i++)
		{
			TweenScale tweener = bottomRowOfButtons[i].gameObject.AddComponent<TweenScale>();
			buttonScalers.Add(tweener);
		}
		for(int i = 0; i < topRowOfButtons.Length; i++)
		{
			TweenScale tweener = topRowOfButtons[i].gameObject.AddComponent<TweenScale>();
			buttonScalers.Add(tweener);
		}
		// Sorting by world x puts the leftmost button first, so the staggered durations below make
		// the buttons animate from left to right.
		buttonScalers.Sort((TweenScale a, TweenScale b) => { return a.transform.position.x.CompareTo(b.transform.position.x); });
		for(int i = 0; i < buttonScalers.Count; i++)
		{
			TweenScale tweener = buttonScalers[i];
			// Duration grows by 0.175 s per position. The first button takes 0.3 s, the fourth
			// 0.825 s and the eighth 1.525 s.
			tweener.duration = 0.3f + i * 0.175f;
			tweener.playOnAwake = false;
		}
		// All buttons start at zero scale so SetupMain can grow them in.
		ShrinkAllButtons(true);
	}

	/// <summary>
	/// Grows all buttons.  Assumes that "buttonScalers" is properly setup.
	/// </summary>
	void GrowAllButtons(bool instantly = false)
	{
		for(int i = 0; i < buttonScalers.Count; i++)
		{
			TweenScale scale = buttonScalers[i];
			// from and to are set on every call because ShrinkAllButtons reuses the same tweens
			// with the values swapped.
			scale.curve = buttonScaleInCurve;
			scale.from = new Vector3(0f, 0f, 0f);
			scale.to = new Vector3(1f, 1f, 1f);
			if(instantly)
			{
				scale.Stop();
				scale.transform.localScale = scale.to;
			}
			else
			{
				scale.Play();
			}
		}
	}

	/// <summary>
	/// Mirror of GrowAllButtons: the same tweens run with the out curve, from full size to zero.
	/// OnDisable uses the instant form so the screen reopens with hidden buttons.
	/// </summary>
	void ShrinkAllButtons(bool instantly = false)
	{
		for(int i = 0; i < buttonScalers.Count; i++)
		{
			TweenScale scale = buttonScalers[i];
			scale.curve = buttonScaleOutCurve;
			scale.to = new Vector3(0f, 0f, 0f);
			scale.from = new Vector3(1f, 1f, 1f);
			if(instantly)
			{
				scale.Stop();
				scale.transform.localScale = scale.to;
			}
			else
			{
				scale.Play();
			}
		}
	}

	void OnEnable()
	{
		// Every handler added here is removed in OnDisable, so repeated enabling does not stack
		// subscriptions.
		CoinBlinger.onFinishedBling += EvaluatePrizeBanner;
		MissionsSystem.onMissionCompleteNotification += MissionCompleted;
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
		MissionsSystem.onRankUpNotification += OnRankUp;
		BrakesMissions.onAddMissionCoins += MissionCoinsAwarded;
		AllPacksScreen.handleOpenPack += GoToPack;
		if(onDisplayed != null)
			onDisplayed();
		bestDistanceReward.SetActive(false);
		// Marks the run as over for GameManager before the state coroutine starts.
		GameManager.gameOver = true;
		// The coroutine runs again on each enable, and its state field decides which stages it
		// repeats.
		StartCoroutine(UpdateState());
	}

	/// <summary>
	/// Shows the best distance only when a best already existed at the start of the run, and pays a
	/// one-time reward when this run beat it. Example: best at start 900, stored max now 1200, so
	/// the label shows 1200, the reward badge appears and 20 present coins are added.
	/// </summary>
	private void CalculateBestScore()
	{
        bestDistanceReward.SetActive(false);
        if (GameManager.instance.bestDistanceAtStart > 0)
        {
            bestDistanceLabel.text = Translation.Format("gameoverscreen.best", GameData.GetTravelledDistanceMax().ToString("F0"));
            if (GameData.GetTravelledDistanceMax() > GameManager.instance.bestDistanceAtStart && !bestDistanceAwarded)
            {
                bestDistanceReward.SetActive(!bestDistanceAwarded);
                GameData.AddPresentCoins(COINS_FOR_REVIVE);
                bestDistanceAwarded = true;

                Analytics.NewBest(GameData.GetTravelledDistanceMax());
            }
        }
        else
        {
            // With no earlier best there is nothing to compare, so the best label is hidden.
            bestDistanceLabel.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Calling this is something of a sledgehammer method to making sure there is always a currently selected object.  By default,
    /// the navigation method "FindSelectableOnX" doesn't wrap around, so if you reach an edge, then your selection gets nulled out and 
    /// you're essentially stuck.  
    /// This method links the attached buttons to all directions so they always easily wrap.
    /// 
    /// Calls to here are throttled to one execution per second via the timeTillNavigationRefresh member.
    /// </summary>
    void RefreshButtonsForNavigation()
	{
        Gamepad.LinkButtonsHorizontally(topRowOfButtons);
        Gamepad.LinkButtonsHorizontally(bottomRowOfButtons);

        banners.RefreshControllerNavigation(topRowOfButtons, bottomRowOfButtons);

		// Resets the throttle so Update waits another second before relinking.
		timeTillNavigationRefresh = 1f;
	}

	float timeTillNavigationRefresh = 0f;
	void Update()
	{
		// Counts down with scaled time. When it goes below zero the buttons are relinked, which
		// sets it back to one second.
		timeTillNavigationRefresh -= Time.deltaTime;
		if(timeTillNavigationRefresh < 0f)
		{
			RefreshButtonsForNavigation();
		}
		// The back button returns to the home screen, but it is ignored while any popup dialog is
		// active.
		if(!PopupDialog.anInstanceIsActive && Gamepad.GetButtonDown(Gamepad.Button.BACK))
        {
            Debug.Log("mira--GameOverScreen--Escape=="+Gamepad.Button.BACK);

            Restart (false);
		}
	}

	/// <summary>
	/// Undoes every subscription made in OnEnable and snaps the buttons to zero scale for the next
	/// display.
	/// </summary>
	void OnDisable()
	{
		CoinBlinger.onFinishedBling -= EvaluatePrizeBanner;
		MissionsSystem.onMissionCompleteNotification -= MissionCompleted;
        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;

		MissionsSystem.onRankUpNotification -= OnRankUp;
		BrakesMissions.onAddMissionCoins -= MissionCoinsAwarded;
		AllPacksScreen.handleOpenPack -= GoToPack;
		ShrinkAllButtons(true);
	}

	void OnDestroy()
    {
        // The sign-in subscription is made in SetupMain and kept across disable, so it is removed
        // only here.
        GameCenter_GPGSManager.SignedInEvent -= OnUserSignedIn;
    }

    /// <summary>
    /// Runs when the coin animation finishes and refreshes the prize banner. It flashes and shows
    /// the banner when a prize can be claimed, and otherwise shows the coins still needed. Example:
    /// 185 coins gives 200 − 185 = 15.
    /// </summary>
    private void EvaluatePrizeBanner()
	{
		// Nothing is updated before SetupBanners has created the banner or while the banner is not
		// active.
		if(prizeBanner == null || !prizeBanner.active)
			return;
		Debug.Log("mira--GameOverScreen--EvaluatePrizeBanner==" + prizeBanner.eligible);
		if(prizeBanner.eligible)
		{
			prizeBanner.Flash();
			prizeBanner.SetVisibleState(true);
		}
		else
		{
			string str = Translation.Format("gameoverscreen.tillnextprize",
			                                new string[]{(200 - GameData.GetTotalCoinCount()).ToString()});
            prizeBanner.SetFillState(progressText: str);
		}
		// Refreshes the shared coin counter after the coin animation.
		CommonScreen.instance.UpdateCoinDisplay();
	}


	/// <summary>
	/// Asks before leaving the game for a promoted title. Option 0 opens its store address, and the
	/// choice is reported to analytics either way.
	/// </summary>
	void CheckOutOtherGame(GamePromoData data)
	{
		dynamicDialog.Show("Promotion", data.name,
		                   (result) =>
		                   {
		                       Analytics.GameOverBanner(data.analyticsTag, result == 0);
		                       if(result == 0)
		                       {
                                   Application.OpenURL(data.url);
		                       }
		                   }, new string[] { Translation.Get("popup.okay"), Translation.Get("common.buyoutads.cancel") });
	}

	/// <summary>
	/// Records the pack for StartScreen and goes home. Used when the all-packs screen raises
	/// handleOpenPack.
	/// </summary>
	void GoToPack(string packID)
	{
		StartScreen.showThisPackOnOpen = packID;
		StartScreen.bShowPackOnOpen = true;
		Restart(false);
	}

	/// <summary>
	/// Mutes game audio while the recording UI is up, and unmutes in the callback passed to ShowUI.
	/// </summary>
	void ViewReplayKitRecording()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		GameManager.MuteGame();
		ReplayManager.ShowUI((RectTransform)shareMenuPopup.transform, () => GameManager.UnmuteGame());
	}

	/// <summary>
	/// Queues a ghost race for the next run, then quick-restarts. After recording or watching, the
	/// current replay becomes the ghost. After a challenge, the replay with the smaller distance is
	/// raced: current 800 against ghost 600 picks the ghost, and a tie picks the current replay.
	/// </summary>
	void RaceLastGhost()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		if(wasRecordingReplay || wasWatchingReplay)
		{
			BrakesReplayManager.ChallengeThisReplayNext(BrakesReplayManager.currentReplay);
		}
		else if(wasChallengingReplay)
		{
			BrakesReplay replayToChallenge = BrakesReplayManager.currentReplay.distance >
				BrakesReplayManager.ghostReplay.distance ?
				BrakesReplayManager.ghostReplay : BrakesReplayManager.currentReplay;
			BrakesReplayManager.ChallengeThisReplayNext(replayToChallenge);
		}

		Restart(true);
	}

	/// <summary>
	/// Shared exit path for home, quick restart, revive and replay. Interaction is turned off first
	/// so further taps cannot start a second restart; then the quick-start choice is stored in
	/// StartScreen and the first-run flag is set.
	/// </summary>
	void Restart(bool quickRestart)
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		EnableInteraction(false);
		StartScreen.quickStart = quickRestart;
		GameManager.instance.Restart(false, true, false);
		GameData.SetFlag(GameData.GameFlag.FirstRunComplete);
	}

	void ViewReplay()
	{
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        BrakesReplayManager.NotifyOnGameEnd();
        BrakesReplayManager.ViewThisReplayNext(BrakesReplayManager.currentReplay);
        Restart(true);
	}

	/// <summary>
	/// Resumes the run from the distance already covered, which is the travelled plus thrown
	/// distance of the last round. It stops replay recording before the restart and starts the
	/// cooldown by setting the counter to 0.
	/// </summary>
	void Revive()
	{
		GameManager.reviving = true;
		GameData.Revive(travelledDistanceLastRound + thrownDistanceLastRound);
		forceReviveOffer = false;
		timesSinceLastRevive = 0;
		// stop old replay
		BrakesReplayManager.NotifyOnGameEnd();
		BrakesReplayManager.DisableRecordingNextRun();
		ReplayManager.StopRecording();
		// restart game
		Restart(true);
        BrakesReplayManager.instance.revived = true;
	}

	Animator fadeInAnimator;
	/// <summary>
	/// Called when the fade-in ends: the animator is turned off and input is allowed from then on.
	/// </summary>
	void onFadeInOver()
	{
		fadeInAnimator.enabled = false;
		EnableInteraction(true);
	}

	/// <summary>
	/// Reports the run once the user signs in after the screen appeared, and swaps the leaderboard
	/// icon between the signed-in and sign-in states. The score is the distance in thousandths:
	/// 123.4567 becomes 123456.
	/// </summary>
	void OnUserSignedIn(bool signedIn)
	{
		if(signedIn && !scoreReported)
		{
			Leaderboards.ReportScore(LEADERBOARD_ID, (long)(GameData.travelledDistance * 1000), true);
			scoreReported = true;
		}
		gpgLeaderboardImage.SetActive(signedIn);
		gpgSignInImage.SetActive(!signedIn);
	}

	/// <summary>
	/// Runs on every enable. Each pass refreshes the labels, and the first pass (state None)
	/// snapshots the replay mode. The revive stage either shows the queued ad or may offer the coin
	/// popup, waits for it, and quits if a revive started. After that, stats are recorded, missions
	/// are drained when allowed, and SetupMain runs after a 0.05 s pause.
	/// </summary>
	IEnumerator UpdateState()
	{
		distanceLabel.text = GameData.travelledDistance.ToString("F0");
		bestDistanceLabel.text = Translation.Format("gameoverscreen.best", GameData.GetTravelledDistanceMax().ToString("F0"));

		if(state == State.None)
		{
			// These are read before NotifyOnGameEnd is called; while a replay is being watched,
			// that call is skipped.
			wasRecordingReplay = BrakesReplayManager.RecordingReplay();
			wasWatchingReplay = BrakesReplayManager.PlayingReplay();
			if(!wasWatchingReplay)
			{
				BrakesReplayManager.NotifyOnGameEnd();
			}
			wasChallengingReplay = BrakesReplayManager.ChallengingReplay();
		}
        if (state == State.Revive)
        {
            if (reviveAdQueued)
            {
                ShowReviveAd();
            }
            else
            {
                if (ShouldOfferRevive())
                {
                    ShowRevivePopup();
                    // Holds the coroutine frame by frame until the popup closes, either by a
                    // button or at its 10 s limit.
                    while (reviveDialog.active)
                        yield return null;
                }

                if (GameManager.reviving)
                {
                    // A revive restarts the game, so state goes back to None and the next game
                    // over starts from the first stage.
                    state = State.None;
                    yield break;
                }
            }

            // Each revive stage that does not end in a revive moves the cooldown on by one.
            ++timesSinceLastRevive;

            state = State.Missions;
        }

		totalDistanceLastRound = GameData.GetTravelledDistanceTotal();
		travelledDistanceLastRound = GameData.travelledDistance;
		thrownDistanceLastRound = GameData.thrownDistance;
        // While watching, the shown distance is at least the replay's recorded distance: a live
        // 450 with a replay of 600 shows 600.
        if (wasWatchingReplay)
        {
            travelledDistanceLastRound = Mathf.Max(travelledDistanceLastRound, BrakesReplayManager.currentReplay.distance);
            distanceLabel.text = travelledDistanceLastRound.ToString("F0");
        }

		// Ghost vehicles skip stats, achievements and saving; session stats are reset in both
		// cases.
		if(!GameManager.instance.playerVehicle.bGhost)
		{
			Analytics.CoinsCollectedInRun(GameData.coinsCollected);
			Analytics.AddCoinsForRun(GameData.coinsCollected, GameData.HasCoinDoubler());
			Analytics.AddDistanceForRun((int)(GameData.travelledDistance * (GameData.HasDistanceDoubler() ? 2 : 1)), GameData.HasDistanceDoubler());
			GameData.ApplySessionStats();
			GameData.ApplyAchievements();
			GameData.Save();
		}

		GameData.ResetSessionStats();

        // Mission popups are shown only when the run flags test true and this is a replay or a
        // repeat display. Otherwise the screen goes straight to Main.
        state = (GameData.GetFlag(GameData.GameFlag.FirstRunComplete | GameData.GameFlag.SecondRunComplete)
										&& (wasWatchingReplay || hasBeenEnabled)) ? State.Missions : State.Main;
		if(state == State.Missions)
		{
            if (MissionsSystem.Allowed ())
            {
                MissionsSystem.DoPendingMissionCompletes();
                MissionsSystem.DoPendingRankUps();
                // Waits while any mission popup is showing or queued. ProcessMissionResult pops
                // the queue one popup at a time.
                while (missionUpdateQueue.Count > 0 || missionSystemDialog.active)
                    yield return null;
            }

            state = State.Main;
		}

        if(state == State.Main )
		{
			yield return new WaitForSeconds(0.05f);
			SetupMain();
		}
	}

    /// <summary>
    /// Collects every reason not to offer a revive and returns true only when none applies. The
    /// reasons are: revives not enabled in cloud settings, a repeat display, fewer than 20 coins, a
    /// queued ad, replay mode, the active cooldown and, unless forced, a short run. Example: 800 m
    /// with a best of 1000 passes, since 800 ≥ 500 and 800 &gt; 750. 600 m fails, since 600 is
    /// neither above 750 nor above 2000.
    /// </summary>
    private bool ShouldOfferRevive()
    {
        bool cond = !CloudSettings.GetBoolean("revives", false);	// default false
        cond |= hasBeenEnabled;	// attempted SetupMain() twice because we were back from Ad
        cond |= GameData.GetTotalCoinCount() < COINS_FOR_REVIVE;
        cond |= reviveAdQueued;
		cond |= wasChallengingReplay || wasWatchingReplay;
		if(!forceReviveOffer)
		{
			cond |= GameData.GetTravelledDistanceTotal() < float.Epsilon; // never traveled that far
			cond |= GameData.travelledDistance < 500;
			// The run must be close to the best (above 75% of it) or simply long (above 2000).
			cond |= !(GameData.travelledDistance > GameData.GetTravelledDistanceMax() * 0.75f || GameData.travelledDistance > 2000);
		}
		cond |= timesSinceLastRevive == 0; // still on active cooldown
		return !cond;
    }

    /// <summary>
    /// Option 0 is Cancel: it logs the refusal and starts the cooldown. Any other result pays 20
    /// coins and revives. The dialog gets a 10 s limit.
    /// </summary>
    private void ShowRevivePopup()
    {
        reviveDialog.Show(Translation.Get("gameoverscreen.revive"), Translation.Format("gameoverscreen.revive.popup.coins", COINS_FOR_REVIVE), 
			null, false,
			(result) =>
        {
            if (result == 0)
            {
                Analytics.RevivePopup(false);
                timesSinceLastRevive = 0;
            }
            else
            {
                GameData.SpendCoinsOnRevive(COINS_FOR_REVIVE);
                Revive();
            }
        }, REVIVE_TIMEOUT, new string[2] { Translation.Get("popup.cancel"), Translation.Get("popup.sure") });
    }

    /// <summary>
    /// The first call does the one-time setup. Later calls come from a repeat pass of UpdateState
    /// and only refresh the prize banner, reset gamepad focus and grow the buttons.
    /// </summary>
    void SetupMain()
    {
		if(hasBeenEnabled)
        {
            EvaluatePrizeBanner();
            Gamepad.SetFirstButtonForNavigation (restartBtn);

            GrowAllButtons( false);

            return;
        }
        hasBeenEnabled = true;
		forceReviveOffer = false;
        CalculateBestScore();

        // Subscribed here rather than in OnEnable, so a sign-in that completes later can still
        // report this run. The handler is removed in OnDestroy.
        GameCenter_GPGSManager.SignedInEvent += OnUserSignedIn;
		if(GameCenter_GPGSManager.UserSignedIn)
		{
			Leaderboards.ReportScore(LEADERBOARD_ID, (long)(travelledDistanceLastRound * 1000), true);
			scoreReported = true;
		}
		gpgLeaderboardImage.SetActive(GameCenter_GPGSManager.UserSignedIn);
		gpgSignInImage.SetActive(!GameCenter_GPGSManager.UserSignedIn);
		if(wasWatchingReplay)
			Analytics.GameReplay();
		else
			Analytics.GameOver(travelledDistanceLastRound, wasChallengingReplay);

        TimeSpan timeToNextPresent = GameData.TimeToNextPresent();
        // Under one minute to the next present shows a fixed ready text. Otherwise hours and
        // minutes are shown, so 2 h 5 min formats with 2 and 5.
        presentNextRewardText.text = timeToNextPresent.TotalMinutes < 1 ? "READY!" :
			Translation.Format("gameoverscreen.tillnextpresent", timeToNextPresent.Hours, timeToNextPresent.Minutes);

		// Every share option is hidden, and the share button stays off on this screen.
		shareMenuRoot = transform.Find("ShareMenu/Dialog/Options");
		shareMenuRoot.Find("ReplayKit").gameObject.SetActive(false);
		GameObject leaderboardObj = shareMenuRoot.Find("ToLeaderboards").gameObject;
		leaderboardObj.SetActive(false);
		GameObject shareReplayObj = shareMenuRoot.Find("ShareReplay").gameObject;

		shareBtnObj.SetActive(false);
		shareBtnObj.transform.localScale = Vector3.zero;

        Debug.Log("mira--GameOverScreen--SetupMain--HideBtn");

		leaderboardObj.gameObject.SetActive(false);
		leaderboardObj.transform.localScale = Vector3.zero;
		shareReplayObj.gameObject.SetActive(false);
		shareReplayObj.transform.localScale = Vector3.zero;

		SetupBanners();


        // A lost ghost challenge, where the current distance is below the ghost's, offers an
        // immediate retry.
        if(wasChallengingReplay)
		{
			if(BrakesReplayManager.currentReplay.distance < BrakesReplayManager.ghostReplay.distance)
			{
				ShowRetryGhostPopup();
			}
		}
		
		GrowAllButtons(false);
    }

    /// <summary>
    /// Decides how the share button behaves from the options still active in the share menu. None
    /// hides the button, one makes the button call that option directly, and several open the menu
    /// popup. The option list is captured when this method runs, not when the button is tapped.
    /// </summary>
    void EvaluateShareMenu()
	{
		Button[] buttonsStillActive = shareMenuRoot.GetComponentsInChildren<Button>(false);
		if(buttonsStillActive.Length == 0)
		{
			// completely empty - hide share button
			shareBtnObj.SetActive(false);
			return;
		}

		// else. activate share button
		shareMenuPopup = transform.Find("ShareMenu").GetComponent<PopupDialog>();
		shareFeedbackPopup = transform.Find("ShareFeedback").GetComponent<PopupDialog>();
		shareFeedbackText = shareFeedbackPopup.GetComponentInChildren<Text>(true);
		Button shareBtn = shareBtnObj.GetComponent<Button>();
		shareBtn.onClick.AddListener(() => {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            if(buttonsStillActive.Length == 1)
			{
				// directly invoke onClick
				buttonsStillActive[0].onClick.Invoke();
			}
			else
			{
				shareMenuPopup.Show();
			}
		});
		shareBtnObj.SetActive(false);
	}

	/// <summary>
	/// Registers every banner with its action and eligibility test. FillComplete then reports each
	/// banner the system displayed to analytics.
	/// </summary>
	private void SetupBanners()
	{
		banners.Awake(); // force initialization

		earnCoinsBanner = banners.AddBanner(
			BannerSystem.BannerType.Earn, "EarnCoins",
			() =>
			{
				EnableInteraction(true);
				GameManager.MuteGame();
				// The reward callback adds coins and the closed callback unmutes; COINS_FOR_REVIVE
				// is the last argument.
				AdMediation.ShowRewardedVideo((rName, rAmount) => OnCoinAdResult(rName, rAmount),
				                              () => OnAdClosed(), "DefaultRewardedVideo", "Credits", COINS_FOR_REVIVE);
				Analytics.GameOverBanner("CoinReward", true);
			},
			isEligibe: (BannerSystem.Banner banner) =>
			{
				if(wasWatchingReplay)
					return false;
				if(AdMediation.IsRewardedVideoAvailable())
				{
					// The configured reward, 40 by default, is written onto the banner so it shows
					// the real amount. A reward of zero or less makes the banner ineligible.
					int amount = AdMediation.GetRewardAmount("DefaultRewardedVideo", 40);
                    if (amount > 0)
					{
						banner.root.Find("OnAppear/Coin/Text").GetComponent<Text>().text = amount.ToString();
						return true;
					}
					return false;
				}
				else
				{
					return false;
				}
			});

		// Shown from 161 coins. At 200 or more it offers a prize if any car or costume can be won.
		// Between 161 and 199 it shows the coins left (175 gives 25). At 160 or fewer it stays
		// hidden.
		prizeBanner = banners.AddBanner(BannerSystem.BannerType.Spend, "PrizeBanner", 
			() => 
			{
                HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                Analytics.GameOverBanner("PrizeClaim", true);
            },
			isEligibe: (BannerSystem.Banner banner) =>
			{
                int total = GameData.GetTotalCoinCount();
				if(total >= 200)
				{
					bool hasPrize = GameData.GetEligiblePrizeCars().Length > 0 || GameData.GetEligiblePrizeCostumes().Length > 0;
					if(hasPrize)
						banner.SetFillState(Translation.Get("gameoverscreen.winaprize"), null);
					return hasPrize;
				}
				else if(total > 200 - 40)
				{
					string str = Translation.Format("gameoverscreen.tillnextprize",
                        new string[] { "" + (200 - total) });
                    banner.SetFillState(progressText: str);
					return true;
				}
				else
				{
					return false;
				}
			});

		// The ghost and replay banners depend on allowReplaysAndChallenges, so they stay off while
		// it is false.
		banners.AddBanner(BannerSystem.BannerType.Promo, "RaceGhost",
		                  () => {
            Analytics.GameOverBanner("GhostBanner", true);
            RaceLastGhost();
		}, (BannerSystem.Banner banner) => { return allowReplaysAndChallenges;});
		
		banners.AddBanner(BannerSystem.BannerType.Promo, "WatchReplay",
		                  () => { Analytics.GameOverBanner("ReplayBanner", true); ViewReplay(); }, (BannerSystem.Banner banner) => { return allowReplaysAndChallenges;});
		
		banners.AddBanner(BannerSystem.BannerType.Promo, "MissionsBanner",
		                  () =>
		                  {
		                  	Analytics.GameOverBanner("MissionsBanner", true);
		                  	HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
		                  },
		                  (BannerSystem.Banner banner) => { return MissionsSystem.Allowed(); });

		// The three powerup banners share one pattern. Each is eligible while a rewarded video is
		// available with a positive reward, and on reward its ability gets the rewarded duration
		// through OnPowerupAdResult.
		lmgBanner = banners.AddBanner(BannerSystem.BannerType.Promo, "EarnLMG",
		                              () => {
		                              	EnableInteraction(true);
		                              	GameManager.MuteGame();
		                              	AdMediation.ShowRewardedVideo((rName, rAmount) => OnLMGAdResult(rName, rAmount),
		                              	                              () => OnAdClosed(), "Home_Screen", "Seconds", 20);
		                              	Analytics.GameOverBanner("Powerup_LMG", true);
		                              },
		                              isEligibe: (BannerSystem.Banner banner) =>
		                              {
		                              	if(AdMediation.IsRewardedVideoAvailable())
		                              	{
		                              		int amount = AdMediation.GetRewardAmount("Home_Screen", 20);
		                              		if(amount > 0)
		                              		{
		                              			return true;
		                              		}
		                              		return false;
		                              	}
		                              	else
		                              	{
		                              		return false;
		                              	}
		                              });
		missileBanner = banners.AddBanner(BannerSystem.BannerType.Promo, "EarnMissile",
		                                  () => {
		                                  	EnableInteraction(true);
		                                  	GameManager.MuteGame();
		                                  	AdMediation.ShowRewardedVideo((rName, rAmount) => OnMissileAdResult(rName, rAmount),
		                                  	                              () => OnAdClosed(), "Home_Screen", "Seconds", 20);
		                                  	Analytics.GameOverBanner("Powerup_Missile", true);
		                                  },
		                                  isEligibe: (BannerSystem.Banner banner) =>
		                                  {
		                                  	if(AdMediation.IsRewardedVideoAvailable())
		                                  	{
		                                  		int amount = AdMediation.GetRewardAmount("Home_Screen", 20);
		                                  		if(amount > 0)
		                                  		{
		                                  			return true;
		                                  		}
		                                  		return false;
		                                  	}
		                                  	else
		                                  	{
		                                  		return false;
		                                  	}
		                                  });
		shieldBanner = banners.AddBanner(BannerSystem.BannerType.Promo, "EarnShield",
		                                 () => {
		                                 	EnableInteraction(true);
		                                 	GameManager.MuteGame();
		                                 	AdMediation.ShowRewardedVideo((rName, rAmount) => OnShieldAdResult(rName, rAmount),
		                                 	                              () => OnAdClosed(), "Home_Screen", "Seconds", 20);
		                                 	Analytics.GameOverBanner("Powerup_Shield", true);
		                                 },
		                                 isEligibe: (BannerSystem.Banner banner) =>
		                                 {
		                                 	if(AdMediation.IsRewardedVideoAvailable())
		                                 	{
		                                 		int amount = AdMediation.GetRewardAmount("Home_Screen", 20);
		                                 		if(amount > 0)
		                                 		{
		                                 			return true;
		                                 		}
		                                 		return false;
		                                 	}
		                                 	else
		                                 	{
		                                 		return false;
		                                 	}
		                                 });

        banners.FillComplete((bannerID) => {
            Analytics.GameOverBannerDisplayed(bannerID); });
    }

	/// <summary>
	/// A positive reward sets the ability's ad duration on the player vehicle and clears the banner
	/// text. Zero means no reward, so the banner is hidden.
	/// </summary>
	void OnPowerupAdResult(Vehicle.Ability ability, int rewardAmount, BannerSystem.Banner banner)
	{
		EnableInteraction(true);
		if(rewardAmount > 0)
		{
			GameManager.DelayInterstitialAd();
			GameManager.instance.playerVehicle.abilityManager.SetAdDuration(ability, rewardAmount);
			banner.SetFillState(progressText: string.Empty);
		}
		else
		{
			banner.SetActive(false);
		}
	}

	void OnShieldAdResult(string rewardName, int rewardAmount)
	{
		OnPowerupAdResult(Vehicle.Ability.Shield, rewardAmount, shieldBanner);
	}

	void OnMissileAdResult(string rewardName, int rewardAmount)
	{
		OnPowerupAdResult(Vehicle.Ability.Missiles, rewardAmount, missileBanner);
	}

	void OnLMGAdResult(string rewardName, int rewardAmount)
	{
		OnPowerupAdResult(Vehicle.Ability.LMG, rewardAmount, lmgBanner);
	}

	/// <summary>
	/// Rank-ups and mission completions share one popup queue; the flag picks the title and the
	/// kind of dialog.
	/// </summary>
	void OnRankUp(MissionsSystem.CompletionStubContainer stub)
	{
		PushMissionUpdate(new MissionSystemUpdateStub(stub, false));
	}

	void MissionCompleted(MissionsSystem.CompletionStubContainer stub)
    {
	    PushMissionUpdate(new MissionSystemUpdateStub(stub, true));
	}

	/// <summary>
	/// Shows the update at once when no popup is open; otherwise it waits on the stack until
	/// ProcessMissionResult pops it.
	/// </summary>
	void PushMissionUpdate(MissionSystemUpdateStub update)
	{
		// defer until the current is dismissed
		if(missionSystemDialog.active == false)
			ShowMissionSystemUpdate(update);
		else
			missionUpdateQueue.Push(update);
	}

	void MissionCoinsAwarded(int quantity)
	{
		CoinBlinger.instance.SpawnBling(Vector2.zero, quantity);
	}

    /// <summary>
    /// Copy of a completion notice: its text, its reward callback and a flag for mission versus
    /// rank-up.
    /// </summary>
    struct MissionSystemUpdateStub
	{
		public string description;
		public Sprite icon;
		public bool isMission;
		public Action onReward;

		public MissionSystemUpdateStub(MissionsSystem.CompletionStubContainer stub, bool isMission)
		{
			this.description = stub.desc;
			this.isMission = isMission;
			this.onReward = stub.onComplete;
			this.icon = null; // for now, everything has the same icon
		}
	}

	void ShowMissionSystemUpdate(MissionSystemUpdateStub update)
	{
		string title = Translation.Get(update.isMission ? "Mission Complete!" : "Rank Up!");
		Action<int> onResult = (result) => ProcessMissionResult(update);
		missionSystemDialog.Show(title, update.description, update.icon, update.isMission, onResult, Translation.Get("popup.okay"));
	}

	/// <summary>
	/// Pays the reward when the popup is closed, then shows the next waiting popup on a later frame
	/// instead of from inside the dialog's own callback.
	/// </summary>
	void ProcessMissionResult(MissionSystemUpdateStub stub)
	{
		stub.onReward();
		if(missionUpdateQueue.Count > 0)
		{
			StartCoroutine(QueueNextMissionPopup());
		}
	}

	IEnumerator QueueNextMissionPopup()
	{
		yield return null; // wait a frame for things to update
		ShowMissionSystemUpdate(missionUpdateQueue.Pop());
	}

    /// <summary>
    /// Returns false and leaves the ad queued when no rewarded video is available. The result
    /// callback only re-enables input and, on a reward, delays the next interstitial.
    /// </summary>
    bool ShowReviveAd()
    {
        if (AdMediation.IsRewardedVideoAvailable())
        {
            EnableInteraction(true);
            GameManager.MuteGame();
            AdMediation.ShowRewardedVideo((rName, rAmount) => OnReviveAdShowResult(rName, rAmount), () => OnAdClosed(), 
											"ReviveAd", "ReviveAd", 1);
			Analytics.RevivePopup(true);
			reviveAdQueued = false;
            return true;
        }
        else
        {
            return false;
        }
    }

	bool isTransacting = false;
	bool timeout = false;
	/// <summary>
	/// Starts a remove-ads purchase: input is on, a 10 s real-time timeout runs and the banner
	/// shows loading. If the product list comes back with the product, the timeout is cancelled and
	/// the price is offered. The cancel option restores the banner and ends the transaction.
	/// </summary>
	void StartTransaction(string product)
	{
		isTransacting = true;
		EnableInteraction(true);
		StartCoroutine(TimeOut(removeAdsbanner));
		removeAdsbanner.SetFillState(progressText: Translation.Get("splash.loading"));
		StoreManager.GetStoreProducts(new[] { product }, (Dictionary<string, StoreProduct> products) =>
		{
			// The callback may arrive after the screen was destroyed or after the timeout gave up,
			// and both cases drop it.
			if(this == null || !isTransacting)
				return;
			if(products.ContainsKey(product))
			{
				timeout = false;
				dynamicDialog.Show(null, Translation.Get("common.buyoutads.offer"), (result) =>
				{
					Analytics.GameOverBanner("BuyOutAds", result == 0);
					if(result == 0)
					{
						StoreManager.RequestProductPayment(product);
					}
					else
					{
						removeAdsbanner.SetVisibleState(true);
						isTransacting = false;
						EnableInteraction(true);
					}
				}, products[product].price, Translation.Get("common.buyoutads.cancel"));
			}
		});
	}

	/// <summary>
	/// Sets timeout before waiting. A product reply clears it; otherwise, after 10 s unaffected by
	/// time scale, the transaction is abandoned and the banner shows failure.
	/// </summary>
	IEnumerator TimeOut(BannerSystem.Banner transactingBanner)
	{
		timeout = true;
		yield return new WaitForSecondsRealtime(10);
		if(timeout)
		{
			isTransacting = false;
			transactingBanner.SetFillState(progressText: Translation.Get("iap.transactionfailed"));
			EnableInteraction(true);
		}
	}

	/// <summary>
	/// Remove-ads updates also drive the banner text while banners are active, and any state other
	/// than Purchasing ends the transaction. Every product's state then appears in the status text,
	/// where Purchasing stays up and the others hide after 2 s.
	/// </summary>
	void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        if (productIdentifier == "rider.removeads")
        {
            if (banners.gameObject.activeSelf && removeAdsbanner != null)
            {
                switch (state)
                {
                    case StoreManager.SKPaymentTransactionState.Purchasing:
                        removeAdsbanner.SetFillState(Translation.Get("iap.purchasing"), null);
                        break;

                    case StoreManager.SKPaymentTransactionState.Deferred:
                        removeAdsbanner.SetFillState(Translation.Get("iap.transactiondeferred"), null);
                        break;

                    case StoreManager.SKPaymentTransactionState.Purchased:
                        removeAdsbanner.SetFillState(Translation.Get("iap.purchasesuccessful"), null);
                        break;

                    case StoreManager.SKPaymentTransactionState.Failed:
                        removeAdsbanner.SetFillState(Translation.Get("iap.transactionfailed"), null);
                        break;

                    case StoreManager.SKPaymentTransactionState.Canceled:
                        removeAdsbanner.SetFillState(Translation.Get("iap.transactionfailed"), null);
                        break;
                }
                if (state != StoreManager.SKPaymentTransactionState.Purchasing)
                {
                    isTransacting = false;
                    EnableInteraction(true);
                }
            }
            // The thank-you dialog appears on purchase even when the banner is not active.
            if (state == StoreManager.SKPaymentTransactionState.Purchased)
            {
                ShowThanksForRemovingAds();
            }
        }

        switch (state)
        {
            case StoreManager.SKPaymentTransactionState.Purchasing:
                ShowFeedbackText(Translation.Get("iap.purchasing"), false);
                break;

            case StoreManager.SKPaymentTransactionState.Deferred:
                ShowFeedbackText(Translation.Get("iap.transactiondeferred"));
                break;

            case StoreManager.SKPaymentTransactionState.Purchased:
                ShowFeedbackText(Translation.Get("iap.purchasesuccessful"));
                break;

            case StoreManager.SKPaymentTransactionState.Failed:
                ShowFeedbackText(Translation.Get("iap.transactionfailed"));
                break;

            case StoreManager.SKPaymentTransactionState.Canceled:
                ShowFeedbackText(Translation.Get("iap.transactionfailed"));
                break;
        }
    }

    /// <summary>
    /// Only a Credits reward with a positive amount pays out, capped at 200 per ad: 250 adds 200,
    /// and 40 adds 40. The coin animation starts at the banner's position converted into the coin
    /// canvas's local space.
    /// </summary>
    void OnCoinAdResult(string rewardName, int rewardAmount)
	{
		if(rewardName == "Credits" && rewardAmount > 0)
		{
            UnityEngine.Debug.Log("mira--GameOverScreen--金币奖励："+ rewardAmount);
			GameData.AddCoinsByAd(Mathf.Min(200, rewardAmount)); // 200 coins max per round
			GameData.Save();
			GameManager.DelayInterstitialAd();
			earnCoinsBanner.SetFillState(progressText: Translation.Format("gameoverscreen.adreward", rewardAmount));
			CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.transform.InverseTransformPoint(earnCoinsBanner.root.position),
			                                rewardAmount);
		}
		else
		{
			// No reward: the banner flashes if it is still eligible and is removed otherwise.
			if(earnCoinsBanner.eligible)
			{
				earnCoinsBanner.Flash();
			}
			else
			{
				earnCoinsBanner.SetActive(false);
			}
		}
		EnableInteraction(true);
	}

	void OnReviveAdShowResult(string rewardName, int rewardAmount)
	{
		EnableInteraction(true);
		if(rewardAmount > 0)
		{
            GameManager.DelayInterstitialAd();
		}
	}

	/// <summary>
	/// Paired with the MuteGame call made before every rewarded ad.
	/// </summary>
	void OnAdClosed()
	{
		GameManager.UnmuteGame();
	}

	void ShowThanksForRemovingAds()
	{
		dynamicDialog.Show(Translation.Get("common.buyoutads.thanks.title"),
		                   Translation.Get("common.buyoutads.thanks.desc"),
		                   (int result) =>
		{
        }, new string[] { "Ok" });
	}

	#region share links
	private PopupDialog shareFeedbackPopup;
	private Text shareFeedbackText;
	private Text transactionStatusText;
	private GameObject transactionStatusObj;
	private AllPacksScreen allPacksScreen;

	/// <summary>
	/// Shows a store status line. With autoDismiss it hides after 2 real seconds.
	/// </summary>
	void ShowFeedbackText(string msg, bool autoDismiss = true)
	{
		ToggleTransactionStatusText(true);
        transactionStatusText.text = msg;
		if(autoDismiss)
			StartCoroutine(TimedStatusDismiss());
	}

	IEnumerator TimedStatusDismiss()
	{
		yield return new WaitForSecondsRealtime(2);
        transactionStatusObj.SetActive(false);
	}

	void ToggleTransactionStatusText(bool active)
	{
		transactionStatusObj.SetActive(active);
	}

	void ShowSharingFeedback(string msg)
	{
		shareFeedbackText.text = msg;
		shareFeedbackPopup.Show();
	}

	void HideSharingFeedback()
	{
		shareFeedbackPopup.Dismiss();
	}

	void ShowSharingErrorMsg(string message, Action<int> result, params string[] options)
	{
		dynamicDialog.Show("Error", message, result, options);
	}

	/// <summary>
	/// Hands the stored link, subject and body to the challenge screen's share flow, anchored at
	/// the share button.
	/// </summary>
	void ShareStoredLink()
	{
		ChallengeScreen.GenerateAndShareLink(replayShareURL, replayShareSubject, replayShareBody, shareBtnObj.transform);
	}
	/// <summary>
	/// A downloaded replay is not shared again; it only brings the banners back. Otherwise, after a
	/// yes, a stored link is reused or a new upload starts.
	/// </summary>
	void ShareReplayViaLink()
	{
		if(BrakesReplayManager.currentReplay.WasDownloaded)
		{
            banners.SetActive(true);
		}
		else
		{
			dynamicDialog.Show(null, Translation.Get("gameoverscreen.challengeyourfriends"), (result) =>
           {
               // yes/no result
               if (result == 0)
               {
                   if (alreadyHasShareURL)
                   {
                       Analytics.SharedReplay(true);
                       ShareStoredLink();
                       banners.SetActive(true);
                   }
                   else
                   {
                       StartCoroutine(ShareReplay());
                   }
               }
           }, Translation.Get("startscreen.xPromotion.yes"), Translation.Get("startscreen.xPromotion.no"));
		}
	}

	/// <summary>
	/// Whatever the upload outcome, the feedback popup is hidden, input is allowed and the banners
	/// return once the chain ends.
	/// </summary>
	IEnumerator ShareReplay()
	{
		yield return StartCoroutine(ShareReplayCo());
		HideSharingFeedback();
		EnableInteraction(true);
		banners.SetActive(true);
	}

	/// <summary>
	/// Uploads the current replay in four steps, each a callback that starts the next request. It
	/// asks for a submit address with the replay's size and MD5, GETs that address for
	/// instructions, uploads the bytes to the returned address, then posts the upload reply to the
	/// confirm address to receive the share link. Every callback sets done and clears it again when
	/// it starts another request, so the loop at the end waits until a step ends the chain by
	/// success or error.
	/// </summary>
	IEnumerator ShareReplayCo()
	{
		byte[] replay = null;

		BrakesReplayManager.NotifyOnGameEnd();

		//store the replay bytes in memory
		bool done = true;
		Dictionary<string, object> process = null;
		Action<string> onSubmitUri = null;
		Action<DraranorHttp> onInit = null;
		Action<DraranorHttp> onUploaded = null;
		Action<DraranorHttp> onConfirmed = null;
		// Serialized once; the same bytes are hashed here and uploaded later.
		replay = BrakesReplayManager.currentReplay.SaveDataToMemory();
		byte[] checksum;
		using(MD5 md5 = MD5.Create())
		{
			checksum = md5.ComputeHash(replay);
		}
		
		onSubmitUri = (string shareUrl) =>
		{
			done = true;
			// An empty address means no server, and the chain ends with done set.
			if(string.IsNullOrEmpty(shareUrl))
			{
				ShowSharingErrorMsg( "No Server Found", null, Translation.Get("popup.okay"));
				return;
			}
			var request = DraranorHttp.Request("GET", shareUrl);
			request.onResponse = onInit;
			done = false;
		};

		onInit = (DraranorHttp http) =>
		{
			done = true;
			if(http.errorMessage != null || string.IsNullOrEmpty(http.text))
			{
				switch(http.webException)
				{
					case WebExceptionStatus.NameResolutionFailure:
						ShowSharingErrorMsg( "Could not resolve server address", null, Translation.Get("popup.okay"));
						break;
					case WebExceptionStatus.ConnectFailure:
						ShowSharingErrorMsg( "Connection failure",null, Translation.Get("popup.okay"));
						break;
					case WebExceptionStatus.RequestCanceled:
						ShowSharingErrorMsg( "Connection timed out", null, Translation.Get("popup.okay"));
						break;
					default:
						ShowSharingErrorMsg( "Can't connect to server.", null, Translation.Get("popup.okay"));
						break;
				}
				return;
			}

			// A body that is not a JSON object leaves process null, which falls through to the
			// bad-response error.
			process = Json.Deserialize(http.text) as Dictionary<string, object>;
			//check for upgrade message
			{
				object messageObj;
				if(process != null && process.TryGetValue("upgrade", out messageObj))
				{
					// An upgrade value of false is ignored. True or any non-bool value blocks the
					// upload, and a string value is translated and shown as the message.
					if(!(messageObj is bool) || (bool)messageObj)
					{
						string message = messageObj is string ? Translation.Str((string)messageObj) : "You need to be on the latest version to use this feature";
						ShowSharingErrorMsg( message, (result) =>
						{
							if(result == 0)
							{
								Global.GoToStore(null);
							}
						}, Translation.Get("onlinereplays.update"));
						return;
					}
				}
			}
			// check for error message
			{
				object messageObj;
				if(process != null && process.TryGetValue("error", out messageObj))
				{
					string message = messageObj is string ? Translation.Str((string)messageObj) : "Server refused upload.";
					ShowSharingErrorMsg( message, null, Translation.Get("popup.okay"));
					return;
				}
			}
			//if all went well, we should be able to parse the http results
			object uploadURL;
			if(process == null || !process.TryGetValue("upload", out uploadURL))
			{
				ShowSharingErrorMsg( "Bad init response.", null, Translation.Get("popup.okay"));
				return;
			}

			var request = DraranorHttp.Request(uploadURL, replay, "application/binary");
			request.onResponse = onUploaded;

			ShowSharingFeedback(Translation.Get("onlinereplays.uploadingreplay"));
			done = false;
		};

		onUploaded = (DraranorHttp http) =>
		{
			done = true;
			if(http.errorMessage != null)
			{
				//check for a failure endpoint
				object errorURL;
				// The failure is posted to the optional error address as plain text, and its
				// response is not awaited.
				if(process.TryGetValue("onError", out errorURL))
				{
					DraranorHttp.Request(errorURL, UTF8Encoding.UTF8.GetBytes(http.errorMessage), "text/plain");
				}

				ShowSharingErrorMsg( "Error - upload failed", null, Translation.Get("popup.okay"));
				return;
			}

			//post checksum to verify
			object confirmURL;
			if(!process.TryGetValue("onUploaded", out confirmURL))
			{
				ShowSharingErrorMsg( "Error", null, Translation.Get("popup.okay"));
				return;
			}

			// The upload reply is passed on unchanged, as text turned into UTF-8 bytes or as the
			// raw bytes, with the same content type.
			byte[] reply = http.text == null ? http.bytes : UTF8Encoding.UTF8.GetBytes(http.text);
			var request = DraranorHttp.Request(confirmURL, reply, http.response.ContentType);
			request.onResponse = onConfirmed;

			ShowSharingFeedback(Translation.Get("onlinereplays.verifying"));
			done = false;
		};

		onConfirmed = (DraranorHttp http) =>
		{
			done = true;
			if(http.errorMessage != null || string.IsNullOrEmpty(http.text))
			{
				ShowSharingErrorMsg( "Error", null, Translation.Get("popup.okay"));
				return;
			}

			var confirmResponse = Json.Deserialize(http.text) as Dictionary<string, object>;
			object messageObj;
			if(confirmResponse != null && confirmResponse.TryGetValue("error", out messageObj))
			{
				string message = messageObj is string ? Translation.Str((string)messageObj) : "Error validating upload.";
				ShowSharingErrorMsg( message, null, Translation.Get("popup.okay"));
				return;
			}

			//verify success
			object shareURL;
			if(confirmResponse == null || !confirmResponse.TryGetValue("url", out shareURL))
			{
				ShowSharingErrorMsg( "Error - Bad confirm response.",null, Translation.Get("popup.okay"));
				return;
			}

			//start (or restart) the share menu from here
			replayShareURL = shareURL as string;
			replayShareSubject = "Faily Brakes";
			replayShareBody = "Check out my score in Faily Brakes! {0}";

            //overwrite for the alt
            object temp;
			if(confirmResponse.TryGetValue("subject", out temp))
			{
				replayShareSubject = temp as string;
			}
			if(confirmResponse.TryGetValue("body", out temp))
			{
				replayShareBody = temp as string;
			}

			Analytics.SharedReplay(false);
			ShareStoredLink();
		};

		// Cleared before the first request so the wait loop below holds until a callback sets it.
		done = false;
		ShowSharingFeedback(Translation.Get("onlinereplays.contactingserver"));
		CloudConfig.GetReplaySubmitUri(replay.Length, checksum, onSubmitUri);
		while(!done)
			yield return null;
	} // ShareReplayCo //
	#endregion	// share links

	/// <summary>
	/// Hides the banners while the retry popup is up. Option 1 races the ghost again, and anything
	/// else restores the banners.
	/// </summary>
	void ShowRetryGhostPopup()
	{
		banners.SetActive(false);

		retryGhostDialog.Show(result =>
		{
			if(result == 1)
			{
				RaceLastGhost();
			}
			else
			{
				banners.SetActive(true);
			}
		});
	}

	private CanvasGroup cg;
	/// <summary>
	/// Toggles input for the whole screen through its CanvasGroup, fetched on first use. Enabling
	/// also relinks navigation so the gamepad has a selectable again.
	/// </summary>
	void EnableInteraction(bool enable)
	{
		if(cg == null)
		{
			cg = GetComponent<CanvasGroup>();
		}
        cg.interactable = enable;
        if (enable == true)
		{
			RefreshButtonsForNavigation();
		}
	}

	/// <summary>
	/// Prints the type of each component on the given transform to the console.
	/// </summary>
	public void ForeachAllComponent(Transform obj)
	{
		Component[] components = obj.GetComponents<Component>();
		for(int i = 0; i < components.Length; i++)
		{
			print(obj.name + "对象的组件是：" + components[i].GetType());
		}
	}

    /// <summary>
    /// Display text and target address for a promoted game. The first constructor builds the
    /// address from a fixed store prefix and the given id.
    /// </summary>
    private struct GamePromoData
    {
        public string name, url, analyticsTag;

        public GamePromoData(string name, string urlGP, string urlIOS, string analyticsTag)
        {
            this.name = Translation.Format("common.tryourothergame", name);
            this.url = "https://play.google.com/store/apps/details?id=com.spungegames." + urlGP;
            this.analyticsTag = analyticsTag;
        }
        public GamePromoData(string name, string url, string analyticsTag)
        {
            this.name = Translation.Format("common.tryourothergame", name);
            this.url = url;
            this.analyticsTag = analyticsTag;
        }
    }

	/// <summary>
	/// Stages of UpdateState in the order it moves through them.
	/// </summary>
	public enum State
	{
		None = 0,
		Revive = 1,
		Missions = 2,
		Main = 3,
	}
}
