using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Controller of the shop scene (build index 4): shows the vehicle or the costume shop, owns the
/// shared controls and leaves the scene again. GameManager.LoadShop sets state before loading it.
/// </summary>
public class ShopManager : MonoBehaviour
{
	public enum State
	{
		Vehicles,
		Costumes,
	}

	public static ShopManager instance;

	/// <summary>
	/// The shop opened on the next enable. Set before the scene loads.
	/// </summary>
	public static State state;

	/// <summary>
	/// Map location (ThemeMapDatabase content index) whose vehicles and costumes are on sale. The
	/// shop UIs rebuild their racks when it changes.
	/// </summary>
	public static int selectedTheme;

	/// <summary>
	/// Raised while leaving, so the shop UIs' OnDisable leaves their preview racks alone.
	/// </summary>
	public static bool exiting;

	/// Silhouette material for secret items the player does not own yet.
	public Material secretMaterial;
	public RectTransform screenControls;

	public VehicleShopUI vehicleShop;
	public CostumeShopUI costumeShop;

	/// Tab buttons indexed by State; the tab of the open shop is hidden.
	public Button[] tabs = new Button[0];
	public Button homeButton;

	private CanvasGroup canvasGroup;

	void Awake()
	{
		instance = this;
		canvasGroup = GetComponent<CanvasGroup>();
		selectedTheme = ThemeMapDatabase.instance.GetMapIndex(ThemeInfo.currentIndex);

		for (int i = 0; i < tabs.Length; i++)
		{
			State tabState = (State)i;
			tabs[i].onClick.AddListener(() => SetState(tabState));
		}
		if (homeButton != null)
		{
			homeButton.onClick.AddListener(ExitShop);
		}
	}

	void OnEnable()
	{
		exiting = false;
		SetState(state);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void SetState(State s)
	{
		state = s;

		// The open shop is turned off before the other comes on, so only one rack is ever shown.
		if (vehicleShop != null && s != State.Vehicles)
		{
			vehicleShop.gameObject.SetActive(false);
		}
		if (costumeShop != null && s != State.Costumes)
		{
			costumeShop.gameObject.SetActive(false);
		}
		if (vehicleShop != null && s == State.Vehicles)
		{
			vehicleShop.gameObject.SetActive(true);
		}
		if (costumeShop != null && s == State.Costumes)
		{
			costumeShop.gameObject.SetActive(true);
		}

		SwitchTabs();
		Analytics.OpenScreen(s.ToString() + " shop");
	}

	/// <summary>
	/// Shows or hides the controls shared by both shops, for example while an item is inspected.
	/// </summary>
	public void ShowCommonUI(bool on)
	{
		if (screenControls != null)
		{
			screenControls.gameObject.SetActive(on);
		}
		if (on)
		{
			SwitchTabs();
			return;
		}
		for (int i = 0; i < tabs.Length; i++)
		{
			tabs[i].gameObject.SetActive(false);
		}
	}

	private void SwitchTabs()
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			tabs[i].gameObject.SetActive(i != (int)state);
		}
	}

	public void EnableInteraction(bool enable)
	{
		if (canvasGroup != null)
		{
			canvasGroup.interactable = enable;
		}
	}

	/// <summary>
	/// Back to the main scene after a short fade. Input is locked and exiting raised first, so
	/// nothing else can be tapped while leaving.
	/// </summary>
	public void ExitShop()
	{
		EnableInteraction(false);
		exiting = true;

		System.Action leave = () =>
		{
			CleanUp();
			GameManager.ConfigureNextScene(true);

			int theme = ThemeInfo.currentIndex;
			// As on the other scene exits: on 512 MB devices the theme is freed before the load,
			// otherwise the next skybox is loaded.
			if (SystemInfo.systemMemorySize <= 512)
			{
				SkyboxRenderer.Unload(theme);
				WorldBuilder.ThemeTearDown();
				WorldBuilder.UnloadSectionMeshes(theme);
			}
			else
			{
				SkyboxRenderer.LoadFromResources(theme);
			}

			SceneManager.LoadScene(1);
		};

		if (Fader.instance != null)
		{
			Fader.instance.FadeOut(0.15f, true, leave);
		}
		else
		{
			leave();
		}
	}

	/// <summary>
	/// Puts the preview racks away before the scene goes; the shop UIs skip that themselves while
	/// exiting is set.
	/// </summary>
	public void CleanUp()
	{
		exiting = true;
		if (vehicleShop != null)
		{
			vehicleShop.DisablePreviewRacks();
		}
		if (costumeShop != null)
		{
			costumeShop.DisablePreviewRacks();
		}
	}
}
