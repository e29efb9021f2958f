/*
 * Abstract base for a customization screen that browses items grouped into sets and offers play,
 * equip or buy actions for the current selection. Awake finds the screen's child objects by path
 * and stores them: one button per Action value, the popups, the purchase status, the info notes
 * and the item labels. Setup, called from outside, runs Awake if it has not run yet, then the
 * subclass's CreateSets and RequestPrices. Subclasses supply the data and the click handlers
 * through the abstract members. They build tab buttons with the nested Tab, Set and Item wrappers,
 * and recycle them through Template pools. OnEnable subscribes to the store's transaction event
 * and OnDisable unsubscribes; OnDisable also resets the selection unless the customization manager
 * is exiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public abstract class TabSelectionScreen : MonoBehaviour
{
	/// <summary>
	/// The integer value of each member is its index in actionObjs, and its name is the child that
	/// Awake looks for under Selection/Actions, so the order and the names must match the scene.
	/// </summary>
	public enum Action
	{
		Play,
		Equip,
		CashBuy,
		CoinBuy,
		Trial,
		Unavailable,
		Loading,
	}

	/// <summary>
	/// Wraps one tab button: its Animator, its BG/Icon image and a click listener that is attached
	/// once in the constructor.
	/// </summary>
	public class Tab
	{
		public enum State { Active, Inactive, Enabled, Disabled, }
		
		public Transform root;
		
		private Animator animator;
		private static int activeHash = Animator.StringToHash("Active");
		private static int enabledHash = Animator.StringToHash("Enabled");
		public Image iconImg;
		
		private bool active;
		
		public Tab(Transform root, UnityEngine.Events.UnityAction onClick)
		{
			this.root = root;
			this.animator = root.GetComponent<Animator>(); 
			this.iconImg = root.Find("BG/Icon").GetComponent<Image>();
			root.GetComponent<Button>().onClick.AddListener(onClick);
		}
		
		public Sprite icon
		{
			get { return iconImg.sprite; }
			set { iconImg.enabled = true; iconImg.sprite = value; }
		}
		
		/// <summary>
		/// Active/Inactive only record the highlight flag and pass it to the animator if the tab is
		/// visible. Enabled/Disabled show or hide the whole tab. On enabling, the animator jumps
		/// straight to the matching state so a reused tab does not animate from its old look.
		/// </summary>
		public void SetState(State state)
		{
			switch (state)
			{
				case State.Active:
				case State.Inactive:
					active = state == State.Active;
					break;
				case State.Enabled:
				case State.Disabled:
					bool on = state == State.Enabled;
					root.gameObject.SetActive(on);
					if (on)
					{
						animator.SetBool(activeHash, active);
						animator.Play(active == false ? "Inactive" : "Active");
					}
					return;
			}

			if (root.gameObject.activeSelf == true)
				animator.SetBool(activeHash, active);
		}
	}
	
	public class Set : Tab
	{
		public string name;
		public int startIndex;
		
		public Set(Transform root, UnityEngine.Events.UnityAction onClick) : base(root, onClick){}
		
		public void Fill(string name, Sprite icon, int startIndex, Color color)
		{
			this.name = name;
			this.icon = icon;
			this.startIndex = startIndex;
			this.root.Find("BG").GetComponent<Image>().color = color;
		}
	}
	
	public class Item : Tab
	{
		public int set;

		public int item;
		public bool setIcon;
		/// <summary>
		/// Filled from the children of "Status" and "Tier"; each array stays null if that child is
		/// missing, and SetOwnership or SetTier need it present.
		/// </summary>
		public GameObject[] states;
		
		public GameObject[] tiers;

		public Item(Transform root, UnityEngine.Events.UnityAction onClick) : base (root, onClick)
		{
			Transform statuses = root.Find("Status");
			if (statuses != null)
			{
				states = new GameObject[statuses.childCount];
				for (int i = 0; i < states.Length; i++)
					states[i] = statuses.GetChild(i).gameObject;
			}

			Transform tierRoot = root.Find("Tier");
			if (tierRoot != null)
			{
				tiers = new GameObject[tierRoot.childCount];
				for (int i = 0; i < tiers.Length; i++)
					tiers[i] = tierRoot.GetChild(i).gameObject;
			}
		}
		
		public void Fill(int set, int item)
		{
			this.set = set;
			this.item = item;
			this.setIcon = false;
		}

		/// <summary>
		/// Shows only the child at position ownership; for example, 1 with three children shows the
		/// second. A value outside the range hides them all.
		/// </summary>
		public void SetOwnership(int ownership)
		{
			for (int i = 0; i < states.Length; i++)
				states[i].SetActive(i == ownership);
		}

		public void SetTier(int tier)
		{
			for (int i = 0; i < tiers.Length; i++)
				tiers[i].SetActive(i == tier);
		}
	}
	
	protected Text itemLabel, setLabel, indexLabel;
	protected GameObject[] itemTiers = new GameObject[3];
	protected Image setIcon;
	
	public GameObject screenCard;
	private PackScreen packScreen;
	
	protected AllPacksScreen packManager;
	
	public ScrollItemFocus scrollFocus;
	
	protected string[] setNames;
	protected Sprite[] setIcons;
	protected Color[] setColors;
	
	/// <summary>
	/// Pool of clones of one template transform, and the template itself is the first entry.
	/// Because this is a struct, Get and Reset must be called on the stored field itself; on a
	/// copy, the poolIndex change is lost.
	/// </summary>
	protected struct Template
	{
		public Transform obj;
		public List<Transform> pool;
		private int poolIndex;
		
		public Template(Transform obj)
		{
			this.obj = obj;
			this.pool = new List<Transform>() { obj };
			this.poolIndex = 0;
		}
		
		/// <summary>
		/// Returns the next unused entry and clones a new one under the template's top-level root
		/// only when every pooled entry is already handed out.
		/// </summary>
		public Transform Get()
		{
			if (poolIndex == pool.Count)
				pool.Add(Instantiate(obj, obj.root));
			Transform res = pool[poolIndex];
			++poolIndex;
			return res;
		}
		
		/// <summary>
		/// Rewinds the pool so the next Get calls reuse the existing objects from the start;
		/// nothing is destroyed.
		/// </summary>
		public void Reset()
		{
			poolIndex = 0;
		}
	}

	public int setIndex = -1;
	public int itemIndex = -1;
	private float itemWidth, itemsOnScreen;
	
	private bool awake; // Awake has been run
	private bool setup; // Screen has been setup
	private bool equipped; // Equiped items have been selected 

	protected bool loadItemsComplete;

	public float autoLoadPreviewsInterval;
	
	protected GameObject[] actionObjs = new GameObject[7];
	protected Text cashBuyLabel, coinBuyLabel;

	protected Template setTemplate, itemTemplate;
	protected string[] prices;
	
	protected string currentPackID;
	protected bool inTransition, isTransacting;
	
	protected GameObject IAPHintObj;
	
	protected PurchaseStatus purchaseStatus;
	
	protected class PurchaseStatus
	{
		private GameObject obj;
		private Text label;
		
		public PurchaseStatus(Transform root)
		{
			// Passing true also finds a Text that is currently inactive.
			label = root.GetComponentInChildren<Text>(true);
			obj = root.gameObject;
		}
		
		public void Show(string message)
		{
			SetActive(true);
			label.text = message;
		}
		
		public void SetActive(bool on)
		{
			obj.SetActive(on);
		}
	}
	
	private Transform noteRoot, noteTemplate;
	private List<InfoNote> infoNotes = new List<InfoNote>();

	public Sprite bonusCoins;
	public Sprite viewPack;
	public Sprite specialTabIcon;
	public Sprite[] specialAbilities;
	public Color defaultTab;
	public Color ownedTab;
	public Color specialTab;
	
	public class InfoNote
	{
		private GameObject obj;
		
		private GameObject infoObj;
		private Image icon, infoIcon;
		private SdfImage iconSdf;
		private Sprite defaultInfoIconSprite;
		private Text label;

		private System.Action onTap;
		
		public InfoNote(Transform root)
		{
			obj = root.gameObject;
			icon = root.Find("Image").GetComponent<Image>();
			iconSdf = root.Find("SDFImage").GetComponent<SdfImage>();
			label = root.Find("Text").GetComponent<Text>();

			infoObj = root.Find("Button").gameObject;
			infoIcon = infoObj.transform.Find("Icon").GetComponent<Image>();
			defaultInfoIconSprite = infoIcon.sprite;

			onTap = null;
			
			root.GetComponent<Button>().onClick.AddListener(OnTap);
		}
		
		/// <summary>
		/// Sprites whose name contains "SDF" go to the SdfImage and the others to the plain Image.
		/// The side button is shown only when a tap action is given, and its icon falls back to the
		/// sprite captured in the constructor.
		/// </summary>
		public void Fill(Sprite sprite, string text, System.Action onTapAction, Sprite onTapIcon)
		{
			bool isSDF = sprite != null && sprite.name.Contains("SDF");
			icon.SetActiveContent(isSDF ? null : sprite);
			iconSdf.SetActiveContent(isSDF ? sprite : null);
			label.SetActiveContent(text);

			infoIcon.sprite = onTapIcon ?? defaultInfoIconSprite;
			onTap = onTapAction;
			infoObj.SetActive(onTap != null);

			SetActive(true);
		}
		
		public void SetActive(bool on)
		{
			obj.SetActive(on);
		}

		void OnTap()
		{
			if (onTap != null)
				onTap.Invoke();
		}
	}

	protected InfoPopup infoPopup, confirmPopup;

	protected class InfoPopup
	{
		private PopupDialog popup;
		private Text messageTxt;
		
		public InfoPopup(Transform root)
		{
			popup = root.GetComponent<PopupDialog>();
			messageTxt = root.Find("Dialog/Message").GetComponent<Text>();
		}

		public void Show(string message, System.Action<int> onResult = null)
		{
			Debug.Log("dev--TabSelectionScreen--Show:" + message);
			messageTxt.text = message;
			popup.Show(onResult);
		}
	} 
	
	protected abstract void CreateSets();
	protected abstract int LengthOfSet(int setIndex);
	protected abstract int SetCount();
	protected abstract void UpdateState();
	protected abstract void OnPlayClicked();
	protected abstract void OnEquipClicked();
	protected abstract void OnCashBuyClicked();
	protected abstract void OnCoinBuyClicked();
	protected abstract void OnUnavaliableClicked();
	protected	abstract void OnExit();

	public abstract void RefreshData();

	protected abstract void RequestPrices();

	/// <summary>
	/// Entries stay null when Awake found no matching child, so they are skipped here. ShowAction
	/// assumes that the entry exists.
	/// </summary>
	protected void HideActions()
	{
		System.Array.ForEach(actionObjs, (obj)=>
		{
			if (obj != null)
				obj.SetActive(false);
		});
	}
	
	protected void ShowAction(Action action)
	{
		actionObjs[(int)action].SetActive(true);
	}

	/// <summary>
	/// Closes a fill pass: callers call FillTab with a counter starting at 0, then pass the final
	/// count here. Leftover notes from an earlier pass are hidden; for example, 3 old notes and a
	/// count of 1 hide notes 1 and 2. A count of 0 hides the whole Info root.
	/// </summary>
	protected void UpdateInfoNotes(int noteCount)
	{
		noteRoot.gameObject.SetActive(noteCount > 0);

		for (int i = noteCount; i < infoNotes.Count; i++)
			infoNotes[i].SetActive(false);
	}

	/// <summary>
	/// The first note reuses the scene template itself, and later ones are cloned under noteRoot.
	/// The list grows by one only when index equals its count, so indices must be filled in order
	/// from 0.
	/// </summary>
	protected void FillTab(ref int index, Sprite sprite, string text, System.Action onTap = null, Sprite onTapIcon = null)
	{
		if (index == infoNotes.Count)
		{
			Transform t = index == 0 ? noteTemplate : Instantiate(noteTemplate, noteRoot);
			infoNotes.Add(new InfoNote(t));
		}
		infoNotes[index].Fill(sprite, text, onTap, onTapIcon);
		++index;
	}

	/// <summary>
	/// Shows the status message and hides it after duration seconds. StopAllCoroutines in OnDisable
	/// cancels a pending hide.
	/// </summary>
	protected void TimedTransactionStatus(string message, float duration)
	{
		purchaseStatus.Show(message);
		StartCoroutine(TimedTransactionStatusDismiss(duration));
	}

	IEnumerator TimedTransactionStatusDismiss(float duration)
	{
		yield return new WaitForSeconds(duration);
		if (purchaseStatus != null)
			purchaseStatus.SetActive(false);
	}
	
	protected virtual void Awake()
	{
		// Setup may already have called Awake before Unity does, so the second run returns early.
		if (awake == true)
			return;
		
		Transform actionsRoot = transform.Find("Selection/Actions");
		
		for (int i = 0; i < actionObjs.Length; i++)
		{
			Transform t = actionsRoot.Find(((Action)i).ToString());
			if (t == null)
				continue;
			
			actionObjs[i] = t.gameObject;
		}
		
		// Listeners are added only for Play, Equip, CashBuy, CoinBuy and Unavailable (indices 0,
		// 1, 2, 3 and 5), so those five children must exist.
		actionObjs[0].GetComponent<Button>().onClick.AddListener(OnPlayClicked);
		actionObjs[1].GetComponent<Button>().onClick.AddListener(OnEquipClicked);
		actionObjs[2].GetComponent<Button>().onClick.AddListener(OnCashBuyClicked);
		actionObjs[3].GetComponent<Button>().onClick.AddListener(OnCoinBuyClicked);
		actionObjs[5].GetComponent<Button>().onClick.AddListener(OnUnavaliableClicked);
		
		cashBuyLabel = actionObjs[2].GetComponentInChildren<Text>();
		coinBuyLabel = actionObjs[3].GetComponentInChildren<Text>();
		
		purchaseStatus = new PurchaseStatus(transform.Find("TransactionStatus"));

		packScreen = transform.parent.GetComponentInChildren<PackScreen>(true);
		packManager = transform.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();

		noteRoot = transform.Find("Info");
		noteTemplate = noteRoot.Find("Note");

		infoPopup = new InfoPopup(transform.parent.Find("InfoPopup"));
		confirmPopup = new InfoPopup(transform.parent.Find("ConfirmPopup"));

		{
			Transform item = transform.Find("Item");
			itemLabel = item.Find("Text").GetComponent<Text>();
			
			setLabel = item.Find("Set/Text").GetComponent<Text>();
			setIcon = item.Find("Set/Icon").GetComponent<Image>();

			indexLabel = item.Find("IndexText").GetComponent<Text>();

			for (int i = 0; i < itemTiers.Length; ++i)
			{
				itemTiers[i] = item.Find("Rarity").GetChild(i).gameObject;
				// The key ends in the 1-based tier number; for example, i = 0 gives
				// "common.rarity.tier.1".
				itemTiers[i].transform.Find("Text").GetComponent<Text>().text = Translation.Get("common.rarity.tier." + (i+1).ToString("F0"));
			}
		}


		IAPHintObj = transform.Find("PurchaseNote").gameObject;

		awake = true;
		
		Chinesization();
		Debug.Log("dev--TabSelectionScreen--Awake");
	}
	
	protected virtual void OnEnable()
	{
		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
		screenCard.SetActive(true);
		
		// Equip is run only once Setup has been called.
		if (setup == true)
			Equip();
	}

	void Start(){
		// The purchase note is hidden once the player has made any in-app purchase.
		if (GameData.HasInAppPurchasedAnything())
		{
			IAPHintObj.SetActive(false);
		} 
	}

	void Update()
	{
		// The back button goes home only when no transition, transaction, pack screen or popup is
		// active.
		if (inTransition == false && isTransacting == false && packScreen.gameObject.activeSelf == false && PopupDialog.anInstanceIsActive == false && Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			Debug.Log("dev--TabSelectionScreen--Escape--BACK==" + Gamepad.GetButtonDown(Gamepad.Button.BACK));
			ToHome();
		}
	}

	protected virtual void OnDisable()
	{
		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
		
		// While the customization manager is exiting, the selection and the equipped flag are
		// kept; otherwise they are cleared so the next Setup or OnEnable starts fresh.
		if (CustomizationManager.exiting == true)
			return;
		
		StopAllCoroutines();
		
		equipped = false;
		itemIndex = setIndex = -1;
	}

	protected abstract void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state);

	/// <summary>
	/// Order matters: Awake must have looked up the objects before CreateSets and RequestPrices
	/// fill them.
	/// </summary>
	public void Setup()
	{		
		if (awake == false)
			Awake();
		
		setup = true;
		
		CreateSets();
		RequestPrices();

		Equip();	
	}

	/// <summary>
	/// Sets the equipped flag once; OnDisable clears it.
	/// </summary>
	private void Equip()
	{
		if (equipped == true)
			return;

		equipped = true;
	}
	
	/// <summary>
	/// A value of -1 leaves that part of the selection unchanged. Set label and icon are updated
	/// only when the set changes, and UpdateState always runs.
	/// </summary>
	private void SelectionUpdate(int item = -1, int set = -1)
	{
		if (item > -1 && item != itemIndex)
		{
			itemIndex = item;
		}
		
		if (set > -1 && set != setIndex)
		{
			setLabel.text = setNames[set];
			setIcon.sprite = setIcons[set];
			
			setIndex = set;
		}
		
		UpdateState();
	}


	protected void GoToPack()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false, null);
		packManager.GoToPack(currentPackID);
	}
	
	protected void ToHome()
	{
		StartScreen.bShowPackOnOpen = false;
		CustomizationManager.instance.Exit(false);
	}
	
	protected void EnableInteraction(bool on)
	{
		CustomizationManager.instance.EnableInteraction(on);
	}
	
	protected void StartTransaction(string product)
	{	
		// Setting isTransacting blocks the back button in Update.
		isTransacting = true;
		EnableInteraction(true);
		
		StoreManager.RequestProductPayment(product);
	}

	/// <summary>
	/// Overwrites the InfoPopup button label with a fixed string; it is called at the end of Awake.
	/// </summary>
	private void Chinesization(){
			transform.parent.Find("InfoPopup/Dialog/Button/Text").GetComponent<Text>().text = "确定";
	}
}
