/*
 * Runs the home screen. Awake wires the missions, settings, notification and update-lock buttons
 * and caches the transaction status text. OnEnable subscribes to world-map, notification and store
 * events, then either shows the update lock or opens the world map at the location saved on the
 * last disable. OnDisable removes those subscriptions, hides the status text, saves the map's
 * postcard theme index and closes the map. The back button closes the notification drawer or, at
 * the map's root, sends an Android home intent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HomeScreen : MonoBehaviour
{
	NotificationArea notificationArea;
	Button settingsButton;
	Button iapShopButton;
	Button notifactionsButton;
	GameObject mainObj;
	GameObject updateLock;
	Text notificationsIndicator;
	DynamicDialog notificationPopup;

	/// <summary>
	/// Reset to true in every Awake and set false after an OnEnable opens the map; it stays true
	/// while the version lock is shown.
	/// </summary>
	public static bool firstOpen = true;

	public const float FADER_TIME = 0.1f;

	/// <summary>
	/// Stays -1 until the first OnDisable saves the map's postcard theme index, which the next
	/// OnEnable passes to OpenMap.
	/// </summary>
	int openThisLocation = -1;

	void Awake()
	{
		firstOpen = true;

		// Relies on HUDManager.instance already being set when this Awake runs.
		notificationPopup = new DynamicDialog(HUDManager.instance.transform.root.Find("DynamicDialog"));

		mainObj = transform.Find("Main").gameObject;

		updateLock = transform.Find("UpdateLock").gameObject;
		updateLock.Get<Button>().onClick.AddListener(() => Global.GoToStore());
		updateLock.Get<Text>("version").text = Translation.Format("common.version", Application.version);

		Transform main = mainObj.transform;
		var missionButton = main.Get<Button>("Missions");
		missionButton.gameObject.SetActive(MissionsSystem.Allowed());
		missionButton.onClick.AddListener(() =>
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			// The missions and settings buttons both fade out, switch screens in the callback,
			// then fade back in over the same FADER_TIME.
			Fader.instance.FadeOut(FADER_TIME, false, () =>
			{
				HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
				Fader.instance.FadeIn(FADER_TIME);
			});
		});

		notificationArea = main.Find("NotificationArea").GetComponent<NotificationArea>();
		main.Find("NotificationArea/ScreenDimmer").GetComponent<Button>().onClick.AddListener(CloseNotificationDrawer);

		notifactionsButton = main.Find("NotificationsButton")
			.GetComponent<Button>();
		notifactionsButton.onClick.AddListener(() =>
		{
			OpenNotifactionDrawer();
		});
		notificationsIndicator = main.Find("NotificationsButton/Counter/text")
			.GetComponent<Text>();


		settingsButton = main.Find("SettingsButton").GetComponent<Button>();
		settingsButton.onClick.AddListener(() =>
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			Fader.instance.FadeOut(FADER_TIME, false, () =>
			{
				HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
				Fader.instance.FadeIn(FADER_TIME);
			});
		});

		StoreManager.EnableAppReceiptRefresh();

		iapShopButton = main.Find("IAPShopButton").GetComponent<Button>();
		iapShopButton.gameObject.SetActive(false);


		// Sets the initial count, so the notifications button starts hidden when there are no
		// notifications.
		RefreshNotifactionButton();

		transactionStatusObj = transform.Find("TransactionStatus").gameObject;
		transactionStatusText = transactionStatusObj.transform.Find("Text").GetComponent<Text>();
	}
	
	void OnEnable()
	{

		WorldMap.onLockedState += OnMapLocked;
		DraranorMessages.notificationAdded += OnNotificationAdded;
		DraranorMessages.notificationRemoved += OnNotificationRemoved;
		// The dialog is created once in Awake, so the same Show delegate added here is the one
		// removed in OnDisable.
		DraranorMessages.showPopup += notificationPopup.Show;

		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;

		// A locked game version shows only the update lock, hides the main and common UI, and
		// skips opening the map.
		if (GameManager.gameVersionLocked)
		{
			Fader.instance.SetFadeLevel(0);
			updateLock.SetActive(true);
			mainObj.SetActive(false);
			CommonScreen.instance.HideUI();
			return;
		}
		WorldMap.instance.OpenMap(openThisLocation);
		firstOpen = false;
	}

	void OnDisable()
	{
		WorldMap.onLockedState -= OnMapLocked;
		DraranorMessages.notificationAdded -= OnNotificationAdded;
		DraranorMessages.notificationRemoved -= OnNotificationRemoved;
		DraranorMessages.showPopup -= notificationPopup.Show;

		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;

		// Stopping coroutines here keeps a pending TimedStatusDismiss from running after the
		// screen closes.
		ToggleTransactionStatusText(false);

		StopAllCoroutines();
		openThisLocation = WorldMap.instance.GetLocationPostcardThemeIdx();
		WorldMap.instance.CloseMap();
	}
	void Update(){
     // Back closes an open notification drawer first; only with the drawer closed and the map at
     // its root does it leave the app view.
     if (Gamepad.GetButtonDown(Gamepad.Button.BACK)) {            
		Debug.Log("dev--HomeScreen--Escape--BACK=="+Gamepad.Button.BACK);
		if(notificationArea.gameObject.activeSelf){
			CloseNotificationDrawer();	
		}else{
			if(WorldMap.instance.isAtRootUI){
						Debug.Log("dev--HomeScreen--Escape--Android=="+ Gamepad.Button.BACK);
						
						// Starts an Android MAIN intent with the HOME category from the current
						// activity, which brings the home launcher forward instead of ending the
						// app.
						using(AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
						{
						
						AndroidJavaObject Activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
						
						using(AndroidJavaObject Intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN"))
						{
						
						Intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
						
						Activity.Call("startActivity", Intent);
						
						}
						
        }
        }
		}
		}
	}
	void OnMapLocked(bool locked)
	{
		mainObj.SetActive(!locked);
	}

	void OpenNotifactionDrawer()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
		notificationArea.gameObject.SetActive(true);
		// The button stays hidden while the drawer is open; CloseNotificationDrawer shows it again
		// only if the count is above zero.
		notifactionsButton.gameObject.SetActive(false);
	}
	void CloseNotificationDrawer()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
		notificationArea.gameObject.SetActive(false);
		RefreshNotifactionButton();
	}

	void OnNotificationAdded(DraranorMessages.Notification note)
	{
		RefreshNotifactionButton();
	}

	void OnNotificationRemoved()
	{
		// Closes the drawer automatically once the last notification is removed.
		if (DraranorMessages.GetNotificationsCount() < 1)
		{
			CloseNotificationDrawer();
		}
	}

	void RefreshNotifactionButton()
	{
		int notifications = DraranorMessages.GetNotificationsCount();
		notifactionsButton.gameObject.SetActive(notifications > 0);
		notificationsIndicator.text = notifications.ToString();
	}

	CanvasGroup cg;
	/// <summary>
	/// Looks up the parent's CanvasGroup on first use and reuses it afterwards.
	/// </summary>
	void EnableInteraction(bool on)
	{
		if (cg == null)
		{
			cg = transform.parent.GetComponent<CanvasGroup>();	
		}

		cg.interactable = on;
	}

	void StartTransaction(string product)
	{
		// Interaction is turned on here; OnTransactionUpdate turns it off when the Purchasing
		// state arrives.
		EnableInteraction(true);
		StoreManager.RequestProductPayment(product);
	}

	GameObject transactionStatusObj;
	Text transactionStatusText;

	void ToggleTransactionStatusText(bool active)
	{
		transactionStatusObj.SetActive(active);
	}

	/// <summary>
	/// Purchasing shows its text with no timer and blocks input. Every other state turns input back
	/// on, and the deferred, purchased, failed and canceled states show a message for two seconds;
	/// canceled reuses the failed text.
	/// </summary>
	void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
	{
		if (state == StoreManager.SKPaymentTransactionState.Purchasing)
		{
			ToggleTransactionStatusText(true);
			transactionStatusText.text = Translation.Get("iap.purchasing");
			EnableInteraction(false);
		}
		else
		{
			EnableInteraction(true);

			if (state == StoreManager.SKPaymentTransactionState.Deferred)
			{
				ToggleTransactionStatusText(true);
				transactionStatusText.text = Translation.Get("iap.transactiondeferred");

				StartCoroutine(TimedStatusDismiss());
			}
			else if (state == StoreManager.SKPaymentTransactionState.Purchased)
			{
				ToggleTransactionStatusText(true);
				transactionStatusText.text = Translation.Get("iap.purchasesuccessful");

				StartCoroutine(TimedStatusDismiss());
			}
			else if (state == StoreManager.SKPaymentTransactionState.Failed)
			{
				ToggleTransactionStatusText(true);
				transactionStatusText.text = Translation.Get("iap.transactionfailed");

				StartCoroutine(TimedStatusDismiss());
			}
			else if (state == StoreManager.SKPaymentTransactionState.Canceled)
			{
				ToggleTransactionStatusText(true);
				transactionStatusText.text = Translation.Get("iap.transactionfailed");

				StartCoroutine(TimedStatusDismiss());
			}
		}
	}

	IEnumerator TimedStatusDismiss()
	{
		// Hides the status object two seconds after it is shown.
		yield return new WaitForSeconds(2f);

		transactionStatusObj.SetActive(false);
	}
}
