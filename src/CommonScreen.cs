/*
 * Drives the always-visible HUD: distance counters, the coin total, the crash-effect icon and
 * timer, and feedback messages. Awake caches every child reference by hierarchy path, and OnEnable
 * subscribes to static game events that show, hide or refresh parts of the HUD. Each frame, Update
 * fades in the effect icon, drains the effect timer and rewrites the distance labels from
 * GameData. Which distance is shown depends on the thrownDistanceShown flag set after a crash or
 * cliff fall.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Script for the Common Screen, which is active at all times.
public class CommonScreen : MonoBehaviour {
	public static CommonScreen instance;
	
	/// <summary>
	/// Filled in Awake from child objects, so NonSerialized keeps these public fields out of the
	/// Inspector.
	/// </summary>
	[NonSerialized]
	public Text				driverDistanceLabel, distanceLabel, ghostDistanceLabel;
	Text					coinsLabel;
	/// <summary>
	/// NaN start values make the first inequality test in Update true, so the labels are written on
	/// the first frame whatever the distance is.
	/// </summary>
	float					distance = float.NaN, thrownDistance = float.NaN;
	Animator				myAnimator;
	GameObject				coinGlow;
	int						coinCount;
	GameObject				distanceObject;

	[NonSerialized]
	public GameObject		coinsObject, coinsObjectTarget;

	bool					thrownDistanceShown;
	
	bool					animShown;

	Transform				crashEffectUI;
	RectTransform			crashEffectRect;
	Image					crashEffectTimer, crashEffectIcon;
	public Sprite[]			crashEffectSprites;
	Text					crashEffectMessage;
	Animator				crashEffectMessageAnim;
	Text					feedbackText;
	Animator				feedbackTextAnimator;
	Animator				coinPulseAnimator;

	/// <summary>
	/// Set by EnableCrashEffectIcon and ActivateCrashEffectTimer, and cleared by Update when the
	/// fade or the countdown finishes.
	/// </summary>
	bool					activatedIcon, activatedTimer;
	/// <summary>
	/// Alpha starts at 0 so the effect icon fades in from fully transparent.
	/// </summary>
	Color					iconFade = new Color(1, 1, 1, 0);
	Vector2					CERectPos;
	float					timerDuration;

	// Get references and set them up.
	void Awake() {
		instance = this;
		myAnimator = GetComponent<Animator>();
		driverDistanceLabel = transform.Find("DriverDistance").GetComponent<Text>();
		distanceLabel = transform.Find("Distance").GetComponent<Text>();
		ghostDistanceLabel = transform.Find("ChallengeDistance").GetComponent<Text>();
		coinsLabel = transform.Find("CoinRoot/Coin/Text").GetComponent<Text>();
		coinGlow = transform.Find("CoinRoot/CoinGlow").gameObject;

		// Runs before coinsObject is looked up; it only needs coinsLabel and coinGlow, which are
		// already assigned above.
		UpdateCoinDisplay();

		distanceObject = distanceLabel.gameObject;

		coinsObject = transform.Find("CoinRoot").gameObject;
		coinPulseAnimator = coinsObject.GetComponent<Animator>();

		// Set up for the coin pickup animation.
		coinsObjectTarget = transform.Find("CoinRoot/Coin").gameObject;

		// Configure crash effect UI stuff.
		crashEffectUI = transform.Find("CrashEffectUI");
		crashEffectRect = crashEffectUI.GetComponent<RectTransform>();
		crashEffectTimer = crashEffectUI.Find("TimerUI/Timer").GetComponent<Image>();
		crashEffectIcon = crashEffectUI.Find("EffectIcon").GetComponent<Image>();
		crashEffectIcon.gameObject.SetActive(false);

		crashEffectMessageAnim = transform.Find("CrashEffectName").GetComponent<Animator>();
		crashEffectMessage = transform.Find("CrashEffectName/Text").GetComponent<Text>();

		// And the feedback message.
		feedbackTextAnimator = transform.Find("Feedback").gameObject.GetComponent<Animator>();
		feedbackText = feedbackTextAnimator.GetComponentInChildren<Text>();
	}

	// Register our events.
	void OnEnable() {
		// Every subscription here has a matching removal in OnDisable, so the static events keep
		// no handler pointing at a disabled or destroyed screen.
		GameManager.onGameStarted += OnGameStarted;

		Vehicle.onVehicleCrashed += ShowThrownDistance;
		Vehicle.onVehicleCliffed += ShowThrownDistance;

		PrizeScreen.onCoinsChanged += UpdateCoinDisplay;

		GameOverScreen.onDisplayed += AnimateFinalScore;
		GameOverScreen.onDisplayed += DisableDistanceLabel;
		
		BrakesReplayManager.onDisplayFeedbackText += DisplayFeedbackText;

		Cutscene.onCutSceneStarted += HideUI;
		Cutscene.onCutSceneEnded += ShowUI;

		VehicleTrialScreen.onTrialOpened += HideUI;
		VehicleTrialScreen.onTrialClosed += ShowUI;
		
		PrizeScreen.onPrizeScreenOpened += HideUI;
		PrizeScreen.onPrizeScreenClosed += ShowUI;
	}

	// Deregister.
	void OnDisable() {
		GameManager.onGameStarted -= OnGameStarted;

		Vehicle.onVehicleCrashed -= ShowThrownDistance;
		Vehicle.onVehicleCliffed -= ShowThrownDistance;

		PrizeScreen.onCoinsChanged -= UpdateCoinDisplay;

		GameOverScreen.onDisplayed -= AnimateFinalScore;
		GameOverScreen.onDisplayed -= DisableDistanceLabel;
		
		BrakesReplayManager.onDisplayFeedbackText -= DisplayFeedbackText;

		Cutscene.onCutSceneStarted -= HideUI;
		Cutscene.onCutSceneEnded -= ShowUI;

		VehicleTrialScreen.onTrialOpened -= HideUI;
		VehicleTrialScreen.onTrialClosed -= ShowUI;
		
		PrizeScreen.onPrizeScreenOpened -= HideUI;
		PrizeScreen.onPrizeScreenClosed -= ShowUI;
	}

	// Toggles the distance HUDs on and off.
	public void ToggleDistances(bool on) {
		distanceLabel.gameObject.SetActive(on);
		driverDistanceLabel.gameObject.SetActive(on);
		
		// The challenge label is only turned on while a replay is being challenged, even when on
		// is true.
		ghostDistanceLabel.gameObject.SetActive(on && BrakesReplayManager.ChallengingReplay());
	}

	public void DisableDistanceLabel() {
		ToggleDistances(false);
	}

	public void EnableDistanceLabel() {
		ToggleDistances(true);
	}

	// Toggles the collected coin HUD on and off.
	public void ToggleCoin(bool on) {
		coinsObject.SetActive(on);
		coinGlow.SetActive(on);
	}

	void ShowThrownDistance() {	 
		// Outside challenge and recording replays the thrown distance is never shown.
		if(!BrakesReplayManager.ChallengingReplay() && !BrakesReplayManager.RecordingReplay())
			return;
		
		// From now on Update writes GameData.thrownDistance to the driver label instead of
		// updating the travelled-distance label.
		thrownDistanceShown = true;
		driverDistanceLabel.gameObject.SetActive(true);
		ghostDistanceLabel.gameObject.SetActive(false);
	}

	// Updates the common screen coin amount.
	public void IncrementCoins(int amount) {
		coinCount += amount;
		coinsLabel.text = coinCount.ToString();
		// The glow appears only at 200 coins or more; for example 195 plus 10 gives 205 and turns
		// it on.
		coinGlow.SetActive(coinCount >= 200);
		coinPulseAnimator.SetTrigger("Pulse");
	}

	public void UpdateCoinDisplay() {
		// Before game data loads, the label keeps its current text.
		if(!GameData.IsLoaded())
			return;

		coinCount = GameData.GetTotalCoinCount();
		coinGlow.SetActive(coinCount >= 200);
		coinsLabel.text = coinCount.ToString();
	}

	// Animates and displays the final score.
	void AnimateFinalScore() {
		// animShown is never reset here, so the final-score animation plays at most once for this
		// component.
		if(!animShown) {
			ShowUI();
			myAnimator.enabled = true;
			myAnimator.SetTrigger("ShowFinalScore");
			animShown = true;
		}
	}

	// Called when the score animation completes.
	public void AnimationComplete() {
		// When we finish the anim, update the distance label.
		if(GameData.GetTravelledDistanceMax() > GameManager.instance.bestDistanceAtStart)
			distanceLabel.text = GameData.GetTravelledDistanceMax().ToString("F0");
		else
			distanceLabel.text = GameData.travelledDistance.ToString("F0");
	}

	void OnGameStarted() {
		CrashEffect.Effect CE = GameManager.instance.currentCrashEffect;

		if(CE != CrashEffect.Effect.None)
			EnableCrashEffectIcon(CE);

		ghostDistanceLabel.gameObject.SetActive(BrakesReplayManager.ChallengingReplay());
	}

	// Called when a crash effect is equipped.
	public void EnableCrashEffectIcon(CrashEffect.Effect effect) {
		CrashEffect crashEffect = CrashEffect.GetEffectData(effect);
		crashEffectIcon.sprite = crashEffect.icon;
		crashEffectIcon.gameObject.SetActive(true);
		GameScreen.instance.DisplayPickupText(Translation.Get(crashEffect.pickupMessage));
		crashEffectMessage.text = Translation.Get(crashEffect.pickupMessage);
		activatedIcon = true;
	}

	// Called when a crash effect is triggered, showing the timer UI.
	public void ShowCrashEffectTimer() {
		crashEffectUI.GetComponent<OscillatingMover>().enabled = true;
		crashEffectUI.Find("TimerUI").gameObject.SetActive(true);
		CERectPos = crashEffectRect.anchoredPosition;
	}

	// Called when the player crashes and the crash effect is applied.
	public void ActivateCrashEffectTimer(float duration) {
		crashEffectMessage.gameObject.SetActive(true);
		crashEffectMessageAnim.SetTrigger("Reset");
		timerDuration = duration;
		activatedTimer = true;
	}

	/// <summary>
	/// The icon alpha rises by 3 per second, so a fade from 0 takes about a third of a second.
	/// </summary>
	void Update() {
		if(activatedIcon) {
			iconFade.a += Time.deltaTime * 3;
			crashEffectIcon.color = iconFade;

			if(iconFade.a == 1)
				activatedIcon = false;
		}

		if(activatedTimer) {
			// Subtracting deltaTime/duration per frame drains a full fill of 1 in duration
			// seconds; with duration 4, a frame of 0.02 s removes 0.005.
			crashEffectTimer.fillAmount -= Time.deltaTime / timerDuration;

			// Timer ran out.
			if(crashEffectTimer.fillAmount <= 0) {
				activatedTimer = false;
				crashEffectUI.gameObject.SetActive(false);
			}
		}
		
		switch(HUDManager.instance.GetCurrentScreen()) {
			case HUDManager.Screen.Game:
			case HUDManager.Screen.Crashed:
				// Label text is only reassigned when the value changes, which avoids rebuilding
				// the string every frame.
				if(!thrownDistanceShown) {
					// Only update distance text when we require to.
					float frameDistance = GameData.travelledDistance;
					if(distance != frameDistance) {
						distance = frameDistance;
						distanceLabel.text = distance.ToString("F0");
					}
				} else {
					// Only update distance text when we require to.
					var frameDistance = GameData.thrownDistance;
					if(thrownDistance != frameDistance) {
						thrownDistance = frameDistance;

						// Positive values get a leading plus: 12.4 shows as "+12". Zero shows as
						// "0" and negatives keep their own minus sign.
						if(thrownDistance > 0)
							driverDistanceLabel.text = "+" + thrownDistance.ToString("F0");
						else
							driverDistanceLabel.text = thrownDistance.ToString("F0");
					}
				}
				
				// Update Ghost Label
				if(BrakesReplayManager.ChallengingReplay()) {
					// For example, 120 travelled against a ghost at 150 gives a difference of 30
					// and the "ghosts.behind" text; at 150 or more the "ahead" text is used.
					float ghostDistanceTraveledDiff = Mathf.Abs(BrakesReplayManager.ghostReplay.distance - GameData.travelledDistance);
					ghostDistanceLabel.text = GameData.travelledDistance < BrakesReplayManager.ghostReplay.distance ? Translation.Format("ghosts.behind", ghostDistanceTraveledDiff.ToString("F0")) : Translation.Format("ghosts.ahead", ghostDistanceTraveledDiff.ToString("F0"));
				}
				
				break;
		}
	}
	
	public void DisplayFeedbackText(string text) {
		feedbackText.text = text;
		feedbackTextAnimator.gameObject.SetActive(true);
		feedbackTextAnimator.SetTrigger("Reset");
	}

	// Used to collapse the ui immediately.
	public void CloseEffectUI() {
		crashEffectMessage.gameObject.SetActive(false);
		crashEffectUI.gameObject.SetActive (false);
		// Turning off the animator stops it from bringing the message back into view after the
		// collapse.
		crashEffectMessageAnim.enabled = false;
	}

	// Hides the common screen UI elements.
	public void HideUI() {
		distanceObject.SetActive(false);
		coinsObject.SetActive(false);
		// The glow is hidden too. ShowUI does not switch it on directly; UpdateCoinDisplay turns
		// it back on from the coin count once data is loaded.
		coinGlow.SetActive(false);
	}

	// Shows the common screen UI elements.
	public void ShowUI() {
		distanceObject.SetActive(true);
		coinsObject.SetActive(true);

		UpdateCoinDisplay();
	}
}
