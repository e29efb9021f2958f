/*
 * Runs the garage screen. Awake finds the UI under the scene's Canvas and wires the Home, Vehicles
 * and Costumes buttons. OnEnable reopens the last panel through SetState, and Start sets up both
 * garage panels once. The static state survives disabling, and the static exiting flag is read by
 * VehicleGarage.OnDisable.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GarageManager : MonoBehaviour
{
	public static bool exiting;

	public static GarageManager instance;

	public static GarageManager.State state;

	private CanvasGroup canvasGroup;

	public RectTransform screenControls;

	private Text coinsLabel;

	public VehicleGarage vehicleGarage;

	public CostumeGarage costumeGarage;

	public Sprite extraSetIcon;

	public Color extraSetColor;

	private GameObject[] tabButtons;

	private bool setup;

	private void Awake()
	{
		GarageManager.instance = this;
		Transform transform = (Object.FindObjectOfType(typeof(Canvas)) as Canvas).transform;
		this.screenControls = transform.Find("GaragePanel/Main/Screens").GetComponent<RectTransform>();
		this.screenControls.Find("Home").GetComponent<Button>().onClick.AddListener(delegate
		{
			this.Exit(false);
		});
		this.coinsLabel = transform.Find("GaragePanel/Main/Coins/Text").GetComponent<Text>();
		this.canvasGroup = transform.GetComponent<CanvasGroup>();
		GameObject gameObject = this.screenControls.Find("Vehicles").gameObject;
		gameObject.GetComponent<Button>().onClick.AddListener(delegate
		{
			this.SetState(GarageManager.State.Vehicles);
		});
		GameObject gameObject2 = this.screenControls.Find("Costumes").gameObject;
		gameObject2.GetComponent<Button>().onClick.AddListener(delegate
		{
			this.SetState(GarageManager.State.Costumes);
		});
		// Order matters: SwitchTabs pairs element i with state i + 1, so Vehicles must come before
		// Costumes.
		this.tabButtons = new GameObject[]
		{
			gameObject,
			gameObject2
		};
	}

	private void Start()
	{
		this.Setup();
	}

	private void Setup()
	{
		if (!this.setup)
		{
			this.vehicleGarage.Setup();
			this.costumeGarage.Setup();
			this.setup = true;
		}
	}

	public void SetState(int newState)
	{
		this.SetState((GarageManager.State)newState);
	}

	private void SetState(GarageManager.State newState)
	{
		// Stored statically so OnEnable can reopen the same panel. PrepareStateChange hides both
		// panels and the front-end camera before the chosen one is shown, and Neutral activates
		// neither.
		GarageManager.state = newState;
		this.PrepareStateChange(false);
		switch (newState)
		{
		case GarageManager.State.Vehicles:
			this.vehicleGarage.gameObject.SetActive(true);
			break;
		case GarageManager.State.Costumes:
			this.costumeGarage.gameObject.SetActive(true);
			break;
		}
		this.SwitchTabs();
		Fader.instance.FadeIn(0.5f, true, null);
		GarageManager.State state = newState;
		Analytics.OpenScreen(state.ToString() + " garage");
	}

	public void Exit(bool quickStart)
	{
		this.PrepareStateChange(true);
		GarageManager.exiting = true;
		Fader.instance.FadeIn(0.15f, true, null);
		HUDManager.instance.GoToScreen(HUDManager.Screen.Start);
	}

	public void ShowCommonUI(bool show)
	{
		this.screenControls.gameObject.SetActive(show);
		this.coinsLabel.transform.parent.gameObject.SetActive(show);
		// Showing recomputes tab visibility through SwitchTabs instead of turning both tabs on, so
		// the current panel's tab stays hidden.
		if (show)
		{
			this.SwitchTabs();
			return;
		}
		for (int i = 0; i < this.tabButtons.Length; i++)
		{
			this.tabButtons[i].SetActive(false);
		}
	}

	private void SwitchTabs()
	{
		for (int i = 0; i < this.tabButtons.Length; i++)
		{
			// Hides the tab of the panel already shown. With state Costumes (2), i = 0 gives 1 !=
			// 2, so the Vehicles tab is shown, and i = 1 gives 2 != 2, so the Costumes tab is
			// hidden. Neutral (0) shows both tabs.
			this.tabButtons[i].SetActive(i + 1 != (int)GarageManager.state);
		}
	}

	public void EnableInteraction(bool on)
	{
		this.canvasGroup.interactable = on;
	}

	public void UpdateCoins()
	{
		if (this.coinsLabel != null)
		{
			this.coinsLabel.text = GameData.GetTotalCoinCount().ToString();
		}
	}

	private void OnEnable()
	{
		GarageManager.exiting = false;
		// Banner ads appear only for players with no in-app purchase, and OnDisable removes them
		// under the same check.
		if (!GameData.HasInAppPurchasedAnything())
		{
			BannerAd.ShowBanner(0, 0);
		}
		// This runs before Start, so the chosen panel is activated before Setup.
		// VehicleGarage.OnEnable runs its own Setup when needed.
		this.SetState(GarageManager.state);
	}

	private void OnDisable()
	{
		if (!GameData.HasInAppPurchasedAnything())
		{
			BannerAd.RemoveBanner();
		}
	}

	private void PrepareStateChange(bool frontEndOn)
	{
		this.vehicleGarage.gameObject.SetActive(false);
		this.costumeGarage.gameObject.SetActive(false);
		Cutscene.instance.frontendCamera.SetActive(frontEndOn);
	}

	public enum State
	{
		Neutral,
		Vehicles,
		Costumes
	}
}
