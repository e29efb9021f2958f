/*
 * Runs the prize screen, where the player spends 200 coins to unlock a car and a costume. OnEnable
 * spawns the prize system prefab, picks up to three eligible cars and up to three costumes, evens
 * out the two lists and passes them to PrizeScreenCameraController. If there are fewer than 200
 * coins or nothing is eligible, the screen leaves at once. When the controller reports a chosen
 * prize, CollectPrize starts a video ad. WatchVideoFinishCallBack then unlocks the prize, spends
 * the coins, saves and shows the Use button, and UsePrize equips the items and restarts the game.
 * The file also holds hierarchy logging helpers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

public class PrizeScreen : MonoBehaviour
{
	/// <summary>
	/// Divisor for HideOneByOne, which handles only the first renderer count divided by this value,
	/// using integer division: with 40 renderers it handles 5.
	/// </summary>
	private int index = 8;

	/// <summary>
	/// Each of these static events is invoked only after a null check, so it is fine if nothing has
	/// subscribed.
	/// </summary>
	public static Action onCoinsChanged;
	public static Action onPrizeScreenOpened;
	public static Action onPrizeScreenClosed;
	/// <summary>
	/// A new instance is created on every enable and destroyed in OnBackPressed. ShowPrizes reads
	/// the camera controller from it.
	/// </summary>
	private GameObject prizeScreenSystem;
	private Button useButton;
	private Button backButton;

	//文字相关
	private GameObject labelBanner;
	private GameObject text_pick;
	private Text text_carName;

	private Text coinsLabel;
	/// <summary>
	/// Becomes true only in WatchVideoFinishCallBack, and is reset on enable, disable and back.
	/// </summary>
	private bool prizeCollected;
	/// <summary>
	/// Assigned only in WatchVideoFinishCallBack, just before the Use button appears, so UsePrize
	/// always reads the prize that was just paid for.
	/// </summary>
	private PrizeInfo prizeWon;

	/// <summary>
	/// Holds the selected prize from CollectPrize until the video callback arrives.
	/// </summary>
	private PrizeInfo myPrize;

	private void Awake()
	{
		var panel = transform;

		// Get UI elements.
		backButton = panel.Find("Back").GetComponent<Button>();
		backButton.onClick.AddListener(OnBackPressed);

		// Get UI elements.
		useButton = panel.Find("Use").GetComponent<Button>();
		useButton.onClick.AddListener(UsePrize);

		coinsLabel = transform.Find("Coin/Text").GetComponent<Text>();
		coinsLabel.text = GameData.GetTotalCoinCount().ToString();

		labelBanner = panel.Find("BG").gameObject;
		text_pick = panel.Find("BG/Text_Pick").gameObject;
		text_carName = panel.Find("BG/Text_CarName").GetComponent<Text>();

		// Only show backbutton if a distance has passed and can quit safely.
		if (GameData.GetTravelledDistanceTotal() - GameData.travelledDistance <= 0)
		{
			backButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Subscribes to the controller events before the prefab is spawned. ShowPrizes runs last
	/// because it may call OnBackPressed, which destroys the prefab just created.
	/// </summary>
	private void OnEnable()
	{
		prizeCollected = false;
		PrizeScreenCameraController.onPrizeRevealed += DisplayText;
		PrizeScreenCameraController.onPrizeSelected += CollectPrize;

		prizeScreenSystem = Instantiate(Resources.Load(Global.ResourceRoot + "/UIPrizeSystem"), Vector3.zero, Quaternion.identity) as GameObject;
		labelBanner.SetActive(true);
		text_pick.SetActive(true);
		text_pick.GetComponent<Text>().text = Translation.Get("prizescreen.pickacar");

		text_carName.gameObject.SetActive(false);
		useButton.gameObject.SetActive(false);

		if (onPrizeScreenOpened != null)
		{
			onPrizeScreenOpened();
		}

		Debug.Log("dbg--PrizeScreen--OnEnable");

		// Get rid of the distance being shown on the main screen while on the prize screen.
		CommonScreen.instance.ToggleDistances(false);

		// Show the banner if we don't have IAP.
		if(!GameData.HasInAppPurchasedAnything())
		{
			BannerAd.ShowBanner(0, 0);
		}

		ShowPrizes();
	}

	private void ShowPrizes()
	{
		VehicleInfo[] prizeCars = GameData.GetEligiblePrizeCars();
		prizeCars.Shuffle();
		List<VehicleInfo> usedPrizeCars = new List<VehicleInfo>();
		// After shuffling, at most the first three entries are taken. With 5 cars, 3 are used;
		// with 2 cars, both are used.
		int carsCount = Mathf.Min(prizeCars.Length, 3);
		for (int i = 0; i < carsCount; i++)
		{
			usedPrizeCars.Add(prizeCars[i]);
		}

		CostumeItemInfo[] prizeCostumes = GameData.GetEligiblePrizeCostumes();
		prizeCostumes.Shuffle();
		List<CostumeItemInfo> usedPrizeCostumes = new List<CostumeItemInfo>();
		int costumesCount = Mathf.Min(prizeCostumes.Length, 3);
		for (int i = 0; i < costumesCount; i++)
		{
			usedPrizeCostumes.Add(prizeCostumes[i]);
		}

		// Pads the shorter list from its full pool with RandomElement. For example, 3 cars and 1
		// costume get two more costumes. If the shorter pool is empty, the lists stay unequal,
		// such as 2 cars and 0 costumes.
		if (usedPrizeCars.Count > usedPrizeCostumes.Count)
		{
			if (prizeCostumes.Length > 0)
			{
				for (int i = usedPrizeCostumes.Count; i < usedPrizeCars.Count; i++)
				{
					usedPrizeCostumes.Add(prizeCostumes.RandomElement());
				}
			}
		}
		else if (usedPrizeCostumes.Count > usedPrizeCars.Count)
		{
			if (prizeCars.Length > 0)
			{
				for (int i = usedPrizeCars.Count; i < usedPrizeCostumes.Count; i++)
				{
					usedPrizeCars.Add(prizeCars.RandomElement());
				}
			}
		}

		// If player has unlocked everything, or not enough coins to spend, go back to main screen.
		if (GameData.GetTotalCoinCount() < 200 || (usedPrizeCostumes.Count + usedPrizeCars.Count) == 0)
		{
			OnBackPressed();
			return;
		}

		prizeScreenSystem.GetComponent<PrizeScreenCameraController>().Init(usedPrizeCars.ToArray(), usedPrizeCostumes.ToArray());
	}

	/// <summary>
	/// Unsubscribes from the static controller events so they no longer reach this screen while it
	/// is disabled.
	/// </summary>
	private void OnDisable()
	{
		prizeCollected = false;
		PrizeScreenCameraController.onPrizeRevealed -= DisplayText;
		PrizeScreenCameraController.onPrizeSelected -= CollectPrize;

		if (onPrizeScreenClosed != null)
		{
			onPrizeScreenClosed();
		}

		// Show the banner if we don't have IAP.
		if(!GameData.HasInAppPurchasedAnything())
		{
			BannerAd.RemoveBanner();
		}
	}

	private void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			Debug.Log("dbg--PrizeScreen--Escape--BACK==" + Gamepad.Button.BACK);
			OnBackPressed();
		}
	}

	/// <summary>
	/// Also called from ShowPrizes before Init, when the screen cannot offer prizes. It goes to
	/// GameOver if a game has started, otherwise back to the previous screen, then sets the fade
	/// level to 0 and fades in over 0.1 seconds.
	/// </summary>
	private void OnBackPressed()
	{
		Destroy(prizeScreenSystem);
		labelBanner.SetActive(false);
		text_pick.SetActive(true);
		text_carName.gameObject.SetActive(false);
		useButton.gameObject.SetActive(false);

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
		AudioManager.instance.DipMusic();
		GameManager.instance.HideUIVehicle();
		if (prizeCollected)
		{
			prizeCollected = false;
		}
		Fader.instance.SetFadeLevel(0f);
		if(GameManager.gameStarted)
		{
			HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);
		}
		else
		{
			HUDManager.instance.GoToScreen(HUDManager.instance.GetLastScreen());
		}

		Fader.instance.FadeIn(0.1f);
	}

	/// <summary>
	/// CollectPrize
	/// </summary>
	/// <param name="prize"></param>
	private void CollectPrize(PrizeInfo prize)
	{		
		myPrize = prize;
		Debug.Log("dbg--PrizeScreen--CollectPrize");
		MyAdvertisementManager.OnShowVideoAds();
		AndroidJavaClass JavaClass = new AndroidJavaClass("org.roid.sharp.ILBridge");
		JavaClass.CallStatic("setVideoCompleteCallback", gameObject.name, "WatchVideoFinishCallBack", "rewardId");
	}

	/// <summary>
	/// Subscribed to onPrizeRevealed; it only writes a log line.
	/// </summary>
	private void DisplayText()
	{
		Debug.Log("dbg--PrizeScreen--DisplayText显示字体");
	}

	private void EnableInteraction(bool enable)
	{
		useButton.interactable = enable;
		backButton.interactable = enable;
	}

	private void UpdateCoinDisplay()
	{
		coinsLabel.text = GameData.GetTotalCoinCount().ToString();
	}

	/// <summary>
	/// Reachable only through the Use button, which is shown after the video callback. The trial is
	/// cancelled before the won vehicle is set. The costume's driver becomes the current driver.
	/// Input is disabled before GameEndProcess and Restart so the prize cannot be used twice.
	/// </summary>
	private void UsePrize()
	{
		if (prizeWon.vehicle != null)
		{
			GameData.CancelTrial();
			GameData.SetVehicle(prizeWon.vehicle.index);
			Analytics.VehicleSelected(prizeWon.vehicle.index);
			Analytics.PrizeAwarded(prizeWon.vehicle.index);
		}
		if (prizeWon.costume != null)
		{
			int driver = prizeWon.costume.driver;
			GameData.SetCostume(driver, prizeWon.costume.index);
			GameData.SetDriver(driver);
			Analytics.CostumeSelected(prizeWon.costume.index);
			Analytics.PrizeCostumeAwarded(prizeWon.costume.index);
		}

		Analytics.PrizeCollected(ThemeInfo.currentIndex);

		GameData.Save();

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		// Disable interaction.
		EnableInteraction(false);

		GameManager.instance.GameEndProcess();
		GameManager.instance.Restart();
	}

	/// <summary>
	/// 层级查找
	/// </summary>
	/// <param name="parent"></param>
	private void OnShowChild(Transform parent)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Debug.Log("父对象的名字是" + parent.name + "子对象的名字是" + parent.GetChild(i).name);
			OnShowChild(parent.GetChild(i)); ;
		}

	}

	/// <summary>
	/// 查找显示所有中文字体
	/// </summary>
	/// <param name="parent"></param>
	private void OnShowText(Transform parent)
	{
		Text[] text1 = parent.transform.GetComponentsInChildren<Text>();
		for (int i = 0; i < text1.Length; i++)
		{
			Debug.Log("字体父对象的名字是：" + text1[i].transform.parent.name + "字体的名字是：" + text1[i].transform.name + "字体是" + text1[i].text);
		}
	}



	/// <summary>
	/// Logs only the components on obj itself, not on its children.
	/// </summary>
	public void ForeachAllComponent(Transform obj)
	{

		//获取组件
		Component[] components = obj.GetComponents<Component>();
		foreach (Component com in components)
		{
			print(obj.name + "对象的组件是：" + (com.GetType()));

		}
	}

	/// <summary>
	/// 查找显示所有图片
	/// </summary>
	/// <param name="parent"></param>
	private void OnShowImg(Transform parent)
	{
		Image[] image1 = parent.transform.GetComponentsInChildren<Image>();
		for (int i = 0; i < image1.Length; i++)
		{
			Debug.Log("图片父对象的名字是：" + image1[i].transform.parent.name + "图片的名字是：" + image1[i].transform.name + "图片是" + image1[i].sprite.name);
		}
	}

	/// <summary>
	/// Coroutine that waits one second before each renderer. With fewer renderers than index, the
	/// loop count is 0 and nothing happens. Only renderers that have a MeshFilter are hidden, by
	/// deactivating them and scaling them to zero.
	/// </summary>
	private IEnumerator HideOneByOne()
	{
		//找到所有场景对象
		var obj = FindObjectsOfType(typeof(MeshRenderer)) as MeshRenderer[];
		Debug.Log("dbg--对象名字：" + name + "长度" + obj.Length + "截取的长度" + index);
		var a = obj.Length / index;
		for (int i = 0; i < a; i++)
		{
			yield return new WaitForSeconds(1);
			if (obj[i].transform.GetComponent<MeshFilter>())
			{
				//打印对象的名字和贴图和模型名字
				Debug.Log("dbg--对象名字：" + obj[i].gameObject.name 
				                             + "贴图" + obj[i].material.name 
				                             + "模型" + obj[i].transform.GetComponent<MeshFilter>().mesh.name);
				obj[i].gameObject.SetActive(false);
				obj[i].transform.localScale = Vector3.zero;//缩放为0
			}

		}

	}

	//获取视频资源成功，收集资源
	private void WatchVideoFinishCallBack()
	{
		//收集资源
		Debug.Log("dbg--PrizeScreen--WatchVideoFinishCallBack观看视频成功收集奖励");
		// Builds the name text from both labels when the prize has both a costume and a vehicle,
		// for example "HAT + TRUCK", otherwise from the one that is present.
		PrizeInfo _prize = myPrize;

		text_pick.SetActive(false);

		bool hasPrizeCostume = _prize.costume != null;
		bool hasPrizeVehicle = _prize.vehicle != null;
		if (hasPrizeCostume && hasPrizeVehicle) {
			text_carName.text = _prize.costume.label.ToUpper () + " + " + _prize.vehicle.label.ToUpper ();
		} else {
			text_carName.text = hasPrizeCostume ? _prize.costume.label.ToUpper () : _prize.vehicle.label.ToUpper ();
		}

		if (hasPrizeVehicle)
		{
			GameData.SetVehicleUnlocked(_prize.vehicle.index);
		}

		if(hasPrizeCostume)
		{
			GameData.SetCostumeUnlocked(_prize.costume.index);
		}

		// Deducts the same 200 coins that ShowPrizes required as the minimum.
		GameData.SpendCoinsOnPrize(200);
		GameData.AddPrizeCollected();

		// The FirstPrize flag is set only once.
		if (!GameData.GetFlag(GameData.GameFlag.FirstPrize))
		{
			GameData.SetFlag(GameData.GameFlag.FirstPrize);
		}

		GameData.Save();

		// Listeners are told about the coin change after the save, so they see the persisted
		// balance.
		if (onCoinsChanged != null)
		{
			onCoinsChanged();
		}

		UpdateCoinDisplay();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.CoinPickup);
		AudioManager.instance.DipMusic();

		// Reposition cursor
		Gamepad.SetFirstButtonForNavigation(useButton);

		prizeWon = _prize;
		prizeCollected = true;
		text_carName.gameObject.SetActive(true);
		useButton.gameObject.SetActive(true);
	}

	 

}

/// <summary>
/// Pairs the costume and vehicle that make up one prize; either field may be null.
/// </summary>
public class PrizeInfo
{
	public CostumeItemInfo costume;
	public VehicleInfo vehicle;
	/// <summary>
	/// Not set by the constructor.
	/// </summary>
	public MeshRenderer[] meshes;

	public PrizeInfo(CostumeItemInfo costume, VehicleInfo vehicle)
	{
		this.costume = costume;
		this.vehicle = vehicle;
	}
}
