/*
 * Runs the in-race HUD: one slot per vehicle ability, a row of armor icons, a pickup-name popup,
 * pause and screenshot buttons, and gamepad shortcuts. Awake builds the widgets, and OnEnable and
 * OnDisable subscribe to and release the game-start and pickup events. Start takes the player
 * vehicle's ability manager, which Update polls every frame for timers, stored abilities and armor
 * points. A slot's position equals its Vehicle.Ability value cast to int, and that same number
 * indexes the abilities array, the translation keys and the manager calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameScreen : MonoBehaviour
{
    public static GameScreen instance;

	public Sprite[] cameraPerspectiveBrakes;

	public Sprite[] cameraPerspectiveBikes;
	private Sprite[] thisProjectPerspectiveIcons;

	/// <summary>
	/// Order must match the Vehicle.Ability values, because entries are read by (int)type.
	/// </summary>
	string[] abilityTranslationKeys = {
		"game.pickup.missiles",
		"game.pickup.shield", 
		"game.pickup.armor",
		"game.pickup.lmg",
		"game.pickup.hourglass"
	};

	AbilityDisplay[] abilities;
	Image[] armorIcons;
	float[] armorIconStates;
	Color armorIconColor;
	RectTransform armorRect;
	const float ARMOUR_ICON_SCALE_OUT = 1.5f;
	float armorRowGap;
	Text pickupText;
	Animator textAnimator;
	Transform root;

	Button screenshotButton;
	Button pauseButton;

	VehicleAbilityManager abilityManager;

	void Awake()
	{
      	instance = this;
		root = transform.Find("Root");
		abilities = new AbilityDisplay[5];
		// Five slots are built, each found under the child named after its enum value. Copying i
		// into index gives every click closure its own slot number.
		for (int i = 0; i < 5; i++)
		{
			int index = i;
			Vehicle.Ability ability = (Vehicle.Ability)index;
			abilities[i] = new AbilityDisplay(root.Find(ability.ToString()), () => OnStoredAbilityButtonClicked(index));
			abilities[i].SetEnabled(false);
		}
		GameObject armorDisplay = root.Find("ArmorDisplay").gameObject;
		armorIcons = new Image[]{
			root.Find("ArmorDisplay/0").GetComponent<Image>(),
			root.Find("ArmorDisplay/1").GetComponent<Image>(),
			root.Find("ArmorDisplay/2").GetComponent<Image>()
		};
		// The original color is kept so Update can rebuild it with a faded alpha. Icons start
		// hidden, transparent and enlarged to 1.5.
		armorIconColor = armorIcons[0].color;
		armorIconStates = new float[armorIcons.Length];
		for(int i =0; i < armorIcons.Length; i++) {
			armorIcons[i].gameObject.SetActive(false);
			armorIcons[i].transform.localScale =Vector3.one * ARMOUR_ICON_SCALE_OUT;
			armorIcons[i].color = new Color(armorIconColor.r, armorIconColor.g, armorIconColor.b, 0f);
		}
		armorRect = armorDisplay.GetComponent<RectTransform>();
		// Half the scaled horizontal distance between icons 0 and 1. For example, x positions -40
		// and 0 at scale 1 give 20, and Update then shifts the row 20 units per missing armor
		// point.
		armorRowGap = -armorRect.localScale.x * (armorIcons[0].GetComponent<RectTransform>().anchoredPosition.x - armorIcons[1].GetComponent<RectTransform>().anchoredPosition.x) / 2f;
		storedPickupHelper = root.Find("PowerupHint").gameObject;
		storedPickupHelper.SetActive(false);
		textAnimator = root.Find("PickupName").GetComponent<Animator>();
		pickupText = root.Find("PickupName/Text").GetComponent<Text>();
		
		pauseButton = transform.Find("Pause").GetComponent<Button>();
		pauseButton.onClick.AddListener(delegate {
			GameManager.instance.Pause();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		});

		screenshotButton = transform.Find("Screenshot").GetComponent<Button>();
		screenshotButton.onClick.AddListener(delegate {
			// Screenshots are allowed only once the game has started; before that only the error
			// sound plays.
			if (GameManager.gameStarted) {
				GameManager.instance.ScreenshotMode();
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			} else {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Error);
			}
		});
	}

	private void EnableRoot() {
		root.gameObject.SetActive(true);
	}

	public void ShowUI() {
		gameObject.SetActive(true);
	}

	public void HideUI() {
		gameObject.SetActive(false);
	}

	void Start()
	{
		abilityManager = GameManager.instance.playerVehicle.abilityManager;
		thisProjectPerspectiveIcons = cameraPerspectiveBikes;
	}

	void OnEnable()
	{
		// These subscriptions are paired with the removals in OnDisable, so a hidden HUD receives
		// no events.
		GameManager.onGameStarted += EnableRoot;
		VehicleAbilityManager.onPickupStatusChanged += PickupAbilityDisplayToggle;
		VehicleAbilityManager.onStoredPickupStatusChanged += StoredPickupAbilityDisplayToggle;
	}

	void OnDisable()
	{
		GameManager.onGameStarted -= EnableRoot;
		VehicleAbilityManager.onPickupStatusChanged -= PickupAbilityDisplayToggle;
		VehicleAbilityManager.onStoredPickupStatusChanged -= StoredPickupAbilityDisplayToggle;
	}

	void ChangeCamera(){
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
	}

	void PickupAbilityDisplayToggle(Vehicle.Ability type, bool isOn)
	{
		// Armor has no timed slot here; its state is shown by the icon row in Update.
		if (type == Vehicle.Ability.Armor) return;
		int index = (int)type;
		if (isOn)
		{
			// A slot already showing a stored pickup hides the hint. SetEnabled below resets the
			// fill to full.
			if (abilities[index].active)
			{
				storedPickupHelper.SetActive(false);
			}
			DisplayPickupText(Translation.Get(abilityTranslationKeys[index]));
		}
		abilities[index].SetEnabled(isOn);
	}

	void OnStoredAbilityButtonClicked(int index)
	{
		Vehicle.Ability ability = (Vehicle.Ability)index;
		// Clicks are ignored while the ability runs. The armor slot is hidden at once because
		// Update never drives a fill for armor.
		if (abilityManager.IsAbilityActive(ability)) return;
		abilities[index].SetInteractible(false);
		if (ability == Vehicle.Ability.Armor)
		{
			StoredPickupAbilityDisplayToggle(Vehicle.Ability.Armor, false);
		}
		abilityManager.UseStoredAbility(index);
		DisplayPickupText(Translation.Get(abilityTranslationKeys[index]));
		shouldDisplayStoredPickupHelper = false;
		if(storedPickupHelper.activeSelf) storedPickupHelper.SetActive(false);
	}

	GameObject storedPickupHelper;
	/// <summary>
	/// Static, so once the player uses a stored pickup the hint stays off for every later instance.
	/// </summary>
	static bool shouldDisplayStoredPickupHelper = true;

	void StoredPickupAbilityDisplayToggle(Vehicle.Ability type, bool isOn)
	{
		AbilityDisplay display = abilities[(int)type];
		if (isOn)
		{
			// The early return stops the per-frame poll in Update from resetting the fill and
			// tween each frame.
			if (display.active) return;
			display.SetEnabled(true);
			if (shouldDisplayStoredPickupHelper)
			{
				storedPickupHelper.SetActive(true);
			}
		}
		else
		{
			display.SetEnabled(false);
		}
	}

	public void DisplayPickupText(string text)
	{
		pickupText.text = text;
		textAnimator.gameObject.SetActive(true);
		textAnimator.SetTrigger("Reset");
	}

	void Update()
	{
		for (int i = 0; i < abilities.Length; i++)
		{
			// Active timed slots show their remaining time, and idle slots with a stored ability
			// are switched on by polling as well as by events.
			if (abilities[i].active && i != (int)Vehicle.Ability.Armor)
			{
				abilities[i].SetFill(abilityManager.GetNormalizedTimeRemaining((Vehicle.Ability)i));
			}
			else if (!abilities[i].active && abilityManager.HasStoredAbility(i))
			{
				StoredPickupAbilityDisplayToggle((Vehicle.Ability)i, true);
			}
		}
		// update armor display
		Vector2 armorPos = armorRect.anchoredPosition;
		// Zero armor points positions the row as if there were one; for 3 icons, 3 points give
		// offset 0 and 1 point gives 2 gaps.
		float targetX = armorRowGap * (armorIcons.Length - Mathf.Max(1, abilityManager.GetCurrentArmorPoints()));
		// Unscaled time keeps the slide and fades moving even when the time scale is zero; the row
		// moves up to 256 units a second.
		armorPos.x = Mathf.MoveTowards(armorPos.x, targetX, Time.unscaledDeltaTime * 256f);
		armorRect.anchoredPosition = armorPos;
		for (int i = 0; i < armorIcons.Length; i++) {
			bool on = i < abilityManager.GetCurrentArmorPoints();
			// A full fade in or out takes 0.2 seconds, and an icon stays active until its fade-out
			// reaches zero.
			armorIconStates[i] = Mathf.MoveTowards(armorIconStates[i], on ? 1 : 0, Time.unscaledDeltaTime / 0.2f);
			armorIcons[i].color = new Color(armorIconColor.r, armorIconColor.g, armorIconColor.b, armorIconColor.a * armorIconStates[i]);
			armorIcons[i].transform.localScale = Vector3.one * Mathf.Lerp(ARMOUR_ICON_SCALE_OUT, 1f, armorIconStates[i]);
			armorIcons[i].gameObject.SetActive(on || armorIconStates[i] > 0f);
		}

		if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.MENU)) {
			Debug.Log("devlog--GameScreen--Escape=="+Gamepad.Button.BACK+"--MENU--"+Gamepad.Button.MENU);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			GameManager.instance.Pause();
		}
		// After 5 units of distance, this button uses stored abilities; when UseStoredAbilities
		// returns false, it pauses instead.
		if (GameManager.gameStarted && GameData.travelledDistance > 5f && Gamepad.GetButtonDown(Gamepad.Button.ACTION)) {
			Debug.Log("devlog--GameScreen--Escape--ACTION=="+Gamepad.Button.ACTION);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			shouldDisplayStoredPickupHelper = false;
			storedPickupHelper.SetActive(false);
			if (!abilityManager.UseStoredAbilities())
			{
				GameManager.instance.Pause();
			}
		}
		if(Gamepad.GetButtonDown(Gamepad.Button.CAMERA)) {
			Debug.Log("devlog--GameScreen--Escape--GetButtonDown=="+Gamepad.Button.CAMERA);
			ChangeCamera();
		}
		if (Gamepad.GetButtonDown(Gamepad.Button.SCREENSHOT)&& CameraManager.instance != null) {
			Debug.Log("devlog--GameScreen--Escape--SCREENSHOT=="+Gamepad.Button.SCREENSHOT);
			GameManager.instance.ScreenshotMode();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		}
		if(Gamepad.UsingGamepad()) {
			screenshotButton.gameObject.SetActive(false);
			pauseButton.gameObject.SetActive(false);
		}else {
			screenshotButton.gameObject.SetActive(false);
			pauseButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Because this is a struct, copies such as the local in StoredPickupAbilityDisplayToggle still
	/// act on the same Unity objects. active reads the GameObject's own active flag.
	/// </summary>
	struct AbilityDisplay
	{
		GameObject obj;
		Image fill;
		Image icon;
		OscillatingMover tween;
		Button button;

		public AbilityDisplay(Transform root, System.Action onClick)
		{
			obj = root.gameObject;
			fill = root.Get<Image>("Fill");
			icon = root.Get<Image>("Icon");
			tween = root.Get<OscillatingMover>();
			button = root.Get<Button> ();
			button.Set(()=>onClick());
		}

		public bool active
		{
			get { return obj.activeSelf; }
		}

		/// <summary>
		/// Turning a slot off also resets its fill, button and tween, so it reappears in a fresh
		/// state.
		/// </summary>
		public void SetEnabled(bool on)
		{
			obj.SetActive(on);
			fill.fillAmount = 1f;
			SetInteractible(true);
			tween.enabled = true;
		}

		/// <summary>
		/// Stops the tween so the fill drawn from the remaining time isn't overridden.
		/// </summary>
		public void SetFill(float t)
		{
			tween.enabled = false;
			fill.fillAmount = t;
		}

		public void SetInteractible(bool on) {
			button.interactable = on;
		}
	}
}
