/*
 * Fills up to three on-screen slots from registered Earn, Spend and Promo banners. Awake caches
 * the slot children and the "Banners" and "Templates" roots, and it must run before any Banner is
 * constructed, because the constructor looks its object up under the static bannerRoot. Callers
 * register banners with AddBanner and then call FillComplete. FillComplete first clones
 * cloud-defined banners through template handlers, then rotates through one static BannerGroup per
 * type to place one Earn banner, one Spend banner and then Promo banners into empty slots.
 * AnimateEntry reveals the slots one by one, and RefreshControllerNavigation links the filled
 * slots to the surrounding buttons for controller input.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class BannerSystem : MonoBehaviour
{
    /// <summary>
    /// Slots are the first children of this transform; this is also the cap on banners placed in
    /// one fill.
    /// </summary>
    private const int NUM_BANNER_SLOTS = 3;

    public enum BannerType { Earn, Spend, Promo }

    private Transform[] bannerSlots = new Transform[NUM_BANNER_SLOTS];
    /// <summary>
    /// Seconds between revealing successive slots in AnimateEntry.
    /// </summary>
    public float bannerSequenceDelay = 0.15f;

    private List<Banner> earn = new List<Banner>();
    private List<Banner> spend = new List<Banner>();
    private List<Banner> promo = new List<Banner>();

    private Transform coinAdBlingRoot;

    /// <summary>
    /// Static, so the last BannerSystem whose Awake ran decides where Banner constructors find
    /// their objects and where removed banners return.
    /// </summary>
    private static Transform bannerRoot;
    private static Transform templateRoot;

    /// <summary>
    /// Every registered banner keyed by ID; a repeated ID replaces the entry here, but both banners
    /// stay in their type list.
    /// </summary>
    private static Dictionary<string, Banner> banners;
    /// <summary>
    /// Walks one type's banners in a shuffled order and keeps its position between fills, so each
    /// fill continues where the previous one stopped.
    /// </summary>
    private class BannerGroup
    {
        private Banner[] banners;
        private int[] indices;
        private int lastBannerIndex;

        public void Setup(Banner[] banners)
        {
            this.banners = banners;
            // The order is rebuilt only when the count changes; with the same count, both the
            // order and the rotation position carry over.
            if (indices == null || indices.Length != banners.Length)
            {
                indices = Enumerable.Range(0, banners.Length).ToArray();
                Shuffle();
            }
        }

        /// <summary>
        /// Adds eligible banners through addBanner and raises bannerTally. It stops when the tally
        /// reaches NUM_BANNER_SLOTS, when requestedAmount hits zero, or when a full lap brings it
        /// back to the starting index. A negative requestedAmount never reaches zero, so it means
        /// "fill what remains". Example: five banners, lastBannerIndex 3, tally 0, requested 1. If
        /// the banner at position 3 is eligible, it is added, the tally becomes 1, the index moves
        /// to 4 and the loop stops. Otherwise it tries 4, 0, 1 and 2 in turn, stopping when it
        /// returns to 3.
        /// </summary>
        public void Evaluate(ref int bannerTally, Action<Banner> addBanner, int requestedAmount = -1)
        {
            if (banners.Length == 0)
            {
                return;
            }

            var initialBannerIndex = lastBannerIndex;

            while (bannerTally < NUM_BANNER_SLOTS)
            {
                Banner banner = banners[indices[lastBannerIndex]];
                if (banner.eligible == true)
                {
                    addBanner(banner);
                    bannerTally++;
                    requestedAmount--;
                }

                // Wrapping back to position 0 reshuffles the order for the next lap.
                lastBannerIndex = ++lastBannerIndex % banners.Length;
                if (lastBannerIndex == 0) Shuffle();

                // Checked after advancing, so the next call starts just past the banner that was
                // placed.
                if (requestedAmount == 0) break;
                else if (lastBannerIndex == initialBannerIndex) break;
            }
        }

        private void Shuffle()
        {
            // Groups with fewer than three banners keep their order unshuffled.
            if (banners.Length < NUM_BANNER_SLOTS) return;
            // Swaps each position with a random position drawn from the whole array.
            System.Random rng = new System.Random();
            for (int i = 0; i < indices.Length; i++)
            {
                int swap = rng.Next(0, indices.Length);
                int cache = indices[i];
                indices[i] = indices[swap];
                indices[swap] = cache;
            }
        }
    }

    public Action onRefresh;

    private bool setup;
    /// <summary>
    /// Set once FillComplete has run, so SetActive can start the entry animation if the object was
    /// inactive at fill time.
    /// </summary>
    private bool filled;

    private Action<string> onBannerAdded;

    private bool entryAnimationComplete;

    /// <summary>
    /// The setup guard stops repeated calls from redoing the lookups; the slots are the first three
    /// children in hierarchy order.
    /// </summary>
    public void Awake()
    {
        if (setup) return;
        for (int i = 0; i < NUM_BANNER_SLOTS; i++)
        {
            bannerSlots[i] = transform.GetChild(i);
        }

        bannerRoot = transform.Find("Banners");
        templateRoot = transform.Find("Templates");

        banners = new Dictionary<string, Banner>();

        setup = true;
    }

    /// <summary>
    /// ID must name a child of the Banners root, because the Banner constructor finds its object by
    /// that name.
    /// </summary>
    public Banner AddBanner(BannerType type, string ID, Action onClick = null, Func<Banner, bool> isEligibe = null)
    {
        Banner banner = new Banner(ID, onClick, isEligibe);

        switch (type)
        {
            case BannerType.Earn: earn.Add(banner); break;
            case BannerType.Spend: spend.Add(banner); break;
            case BannerType.Promo: promo.Add(banner); break;
        }
        banners[ID] = banner;
        return banner;
    }

    /// <summary>
    /// onAdded receives each placed banner's ID during this call only and is cleared at the end.
    /// Earn and Spend get at most one slot each, and Promo takes the rest, so Promo can fill all
    /// three slots when neither of the others has an eligible banner.
    /// </summary>
    public void FillComplete(Action<string> onAdded = null)
    {
        // Runs before the groups are set up, so any banner a template handler registers through
        // AddBanner takes part in this fill.
        AddAllBannersFromCloud();
        onBannerAdded = onAdded;

        earnBannerGroup.Setup(earn.ToArray());
        spendBannerGroup.Setup(spend.ToArray());
        promoBannerGroup.Setup(promo.ToArray());

        int bannerTally = 0;
        earnBannerGroup.Evaluate(ref bannerTally, AddBanner, requestedAmount: 1);
        spendBannerGroup.Evaluate(ref bannerTally, AddBanner, requestedAmount: 1);
        promoBannerGroup.Evaluate(ref bannerTally, AddBanner, requestedAmount: -1);

        filled = true;
        // A coroutine cannot start on an inactive object; in that case SetActive(true) starts the
        // animation later.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(AnimateEntry());
        }

        onRefresh?.Invoke();

        onBannerAdded = null;
    }

    public void SetActive(bool on)
    {
        gameObject.SetActive(on);

        // Replays the entry only until one animation has finished; after that, activation shows
        // the slots as they are.
        if (on && filled && !entryAnimationComplete)
        {
            StartCoroutine(AnimateEntry());
        }
    }

    /// <summary>
    /// Places the banner in the first empty slot. If every slot already holds a child, the banner
    /// is not placed and onBannerAdded is not called, although Evaluate has already counted it.
    /// </summary>
    private void AddBanner(Banner banner)
    {
        for (int i = 0; i < NUM_BANNER_SLOTS; i++)
        {
            // If there's no banner present, slot this one in.
            if (bannerSlots[i].childCount == 0)
            {
                // Passing false keeps the banner's local layout relative to its new slot.
                banner.root.SetParent(bannerSlots[i], false);
                banner.SetActive(true);

                onBannerAdded?.Invoke(banner.ID);
                return;
            }
        }
    }

    /// <summary>
    /// Parenting the banner back under bannerRoot is what makes Banner.active report false again.
    /// </summary>
    public void RemoveBanner(Banner banner)
    {
        banner.SetActive(false);

        // Return banner to true place
        banner.root.SetParent(bannerRoot, false);
    }

    /// <summary>
    /// First pass: hides the banner in each slot holding exactly one child and deactivates every
    /// other slot. Second pass: re-enables the banner of each still-active slot in order, with a
    /// whoosh sound and a bannerSequenceDelay pause after each.
    /// </summary>
    private IEnumerator AnimateEntry()
    {
        for (int i = 0; i < bannerSlots.Length; i++)
        {
            if (bannerSlots[i].childCount == 1)
            {
                bannerSlots[i].GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                bannerSlots[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < bannerSlots.Length; i++)
        {
            // Only slots left active by the first pass hold a banner to reveal.
            if (bannerSlots[i].gameObject.activeSelf)
            {
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn, false, false, null);

                bannerSlots[i].GetChild(0).gameObject.SetActive(true);
                yield return new WaitForSeconds(bannerSequenceDelay);
            }
        }
        entryAnimationComplete = true;
    }

    public class Banner
    {
        public string ID { get; private set; }

        public Transform root;
        public Action onClick;
        public Func<Banner, bool> eligibilityCheck;

        private GameObject onAppear;
        private GameObject onConsume;
        private Text onAppearTxt;
        private Text onConsumeTxt;
        private Button button;

        /// <summary>
        /// Needs bannerRoot set by Awake, plus a child named ID that has a Button and an
        /// OnAppear/Text path; OnConsume is optional.
        /// </summary>
        public Banner(string ID, Action onClick = null, Func<Banner, bool> eligibilityCheck = null)
        {
            this.ID = ID;
            this.root = bannerRoot.Find(ID);
            this.button = root.GetComponent<Button>();
            this.onClick = onClick;
            this.button.onClick.AddListener(OnClick);
            this.onAppear = root.Find("OnAppear").gameObject;
            this.onAppearTxt = this.onAppear.transform.Find("Text").GetComponent<Text>();

            Transform onConsumeTransform = root.Find("OnConsume");
            if (onConsumeTransform != null)
            {
                this.onConsume = onConsumeTransform.gameObject;
                this.onConsumeTxt = this.onConsume.transform.Find("Text").GetComponent<Text>();
            }

            this.eligibilityCheck = eligibilityCheck;
        }

        public bool eligible
        {
            // A cloud boolean keyed "gameover-banner-" plus the lowercased ID can switch the
            // banner off; it defaults to true, and the optional check must also pass. Example: ID
            // "Shop" reads "gameover-banner-shop".
            get { return CloudSettings.GetBoolean("gameover-banner-" + this.ID.ToLower(), true) && (eligibilityCheck == null || eligibilityCheck(this)); }
        }

        public bool active
        {
            // True while the banner sits in a slot rather than under bannerRoot.
            get { return root.parent != bannerRoot; }
        }

        // Helper for setting messages and default state
        public void SetFillState(string progressText = null, string onConsumeMessage = null)
        {
            // A null argument hides its part, and a null progressText also makes the button
            // non-interactable. An empty string shows the part but keeps its current text.
            var showOnAppear = (progressText != null);
            var showOnConsume = (onConsumeMessage != null);

            Debug.Log("nemo--BannerSystem--SetFillState--Flag:" + showOnAppear.ToString() + "显示" + showOnConsume.ToString()+"显示文字"+ onAppearTxt.text +"打开文字"+ (onConsumeTxt != null ? onConsumeTxt.text : string.Empty));
            onAppear.SetActive(showOnAppear);
            // This should never happen, but..
            if (showOnAppear && progressText != null && progressText != string.Empty)
            {
                onAppearTxt.text = progressText;
            }

            if (onConsume != null)
            {
                onConsume.SetActive(showOnConsume);
                if (onConsumeMessage != null && onConsumeMessage != string.Empty)
                {
                    onConsumeTxt.text = onConsumeMessage;
                }
            }

            button.interactable = showOnAppear;
        }

        /// <summary>
        /// Shows exactly one of OnAppear and OnConsume (the latter only if it exists), and the
        /// button is clickable only with OnAppear.
        /// </summary>
        public void SetVisibleState(bool showOnAppear)
        {
            onAppear.SetActive(showOnAppear);
            if (onConsume != null)
            {
                onConsume.SetActive(!showOnAppear);
            }

            button.interactable = showOnAppear;
        }

        // Create a quick display to draw player's attention
        public void Flash()
        {
            // Turning the root off and on again makes it reappear; banners not in a slot are left
            // alone.
            if (!this.active) return;
            SetActive(false);
            SetActive(true);
        }

        public void SetActive(bool on) { this.root.gameObject.SetActive(on); }

        /// <summary>
        /// Registered on the banner's Button in the constructor; the Normal trigger is set even
        /// when no callback is assigned.
        /// </summary>
        private void OnClick()
        {
            if (onClick != null)
            {
                onClick();
                Debug.Log("nemo--BannerSystem--OnClick点击了:" + root.gameObject.name);
            }

            // hack: Manually triggering animations is a bit hacky/apparently supposed to be auto triggered by Unity button but won't register.
            this.button.animator.SetTrigger("Normal");
        }

        public void SetBannerColor(Color color)
        {
            // Image is added only on custom banners so will be null on standard ones.
            var im = root.GetComponent<Image>();

            if (im != null)
            {
                im.color = color;
            }
        }

        public void SetButtonImage(Sprite sprite)
        {
            Image buttonImage = onAppear.transform.Find("Button").GetComponent<Image>();

            if (buttonImage != null)
            {
                buttonImage.sprite = sprite;
            }
        }

        public void SetButtonIcon(Sprite sprite, Color color)
        {
            // Expects an SdfImage on OnAppear/Button/Image. The colour is used both as that icon's
            // cycle end colour and as the button's own tint.
            Transform buttonOnAppear = onAppear.transform.Find("Button");

            SdfImage sfxImage = buttonOnAppear.Find("Image").GetComponent<SdfImage>();
            if (sfxImage != null)
            {
                sfxImage.sprite = sprite;
                sfxImage.gameObject.SetActive(true);

                ImageColourCycle buttonIconCycle = sfxImage.GetComponent<ImageColourCycle>();
                if (buttonIconCycle != null)
                {
                    buttonIconCycle.colorEnd = color;
                }
            }

            Image buttonImage = buttonOnAppear.GetComponent<Image>();
            if (buttonImage != null)
            {
                buttonImage.color = color;
            }
        }
    }

    /// <summary>
    /// Handlers live in a static dictionary shared by all instances; Dictionary.Add throws if the
    /// same template key is registered twice.
    /// </summary>
    public static void AddTemplateHandler(string key, Func<DraranorMessages.Banner, BannerSystem, Banner> func)
    {
        if (templateHandlers == null)
        {
            templateHandlers = new Dictionary<string, Func<DraranorMessages.Banner, BannerSystem, Banner>>(1);
        }
        templateHandlers.Add(key, func);
    }

    /// <summary>
    /// For each cloud banner whose template has both a handler and a child under Templates, clones
    /// that template under bannerRoot and names the clone with the banner's ID. It then calls the
    /// handler, which can build a Banner from the clone because the constructor finds objects by
    /// name. Entries missing either the handler or the template are skipped.
    /// </summary>
    private void AddAllBannersFromCloud()
    {
        if (templateRoot == null || templateHandlers == null)
        {
            return;
        }

        var draranorMessageBanners = DraranorMessages.GetBanners();

        if (draranorMessageBanners == null)
        {
            return;
        }
        for (int i = 0; i < draranorMessageBanners.Length; i++)
        {
            var b = draranorMessageBanners[i];

            Func<DraranorMessages.Banner, BannerSystem, Banner> func = null;
            templateHandlers.TryGetValue(b.template, out func);

            var template = templateRoot.Find(b.template);

            if (template != null && func != null)
            {
                var go = Instantiate(template.gameObject);
                go.transform.SetParent(bannerRoot);
                go.name = b.id;
                func(b, this);
            }
        }
    }

    /// <summary>
    /// Static, so rotation position and shuffle order persist across fills and across BannerSystem
    /// instances.
    /// </summary>
    private static BannerGroup earnBannerGroup = new BannerGroup();
    private static BannerGroup spendBannerGroup = new BannerGroup();
    private static BannerGroup promoBannerGroup = new BannerGroup();
    private static Dictionary<string, Func<DraranorMessages.Banner, BannerSystem, Banner>> templateHandlers;

    /// <summary>
    /// Builds explicit up/down controller navigation. Filled slots form a vertical chain that skips
    /// non-interactable buttons. The first button links up to the middle top button, the last links
    /// down to the middle bottom button, and every interactable top or bottom button points back
    /// into the chain. Example: with three top buttons, the first slot's up target is
    /// topButtons[1].
    /// </summary>
    public void RefreshControllerNavigation(Button[] topButtonsAll, Button[] bottomButtonsAll)
    {
        Button[] topButtons = GetValidButtons(topButtonsAll);
        Button[] bottomButtons = GetValidButtons(bottomButtonsAll);

        int numHUDbuttons = bannerSlots.Length;

        // Only the leading run of filled slots is used; the first empty slot ends it even if later
        // slots hold banners.
        for (int i = 0; i < bannerSlots.Length; ++i)
        {
            if (bannerSlots[i].childCount == 0)
            {
                numHUDbuttons = i;
                break;
            }
        }

        Button[] buttons = new Button[numHUDbuttons];
        Navigation[] navigations = new Navigation[numHUDbuttons];

        if (buttons.Length == 0)
        {
            return;
        }

        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i] = bannerSlots[i].GetComponentInChildren<Button>(true);
            if (buttons[i] != null)
            {
                if (!buttons[i].interactable)
                {
                    buttons[i] = null;
                    continue;//越过对该按钮的设置
                }
                navigations[i] = buttons[i].navigation;
                // Navigation is a struct, so each copy is edited in this array and written back to
                // its button in a later loop.
                navigations[i].mode = Navigation.Mode.Explicit;
            }
        }

        Button firstButton = null;
        Button lastButton = null;
        for (int i = 0; i < buttons.Length; ++i)
        {
            if (buttons[i] == null)
            {
                continue;
            }
            if (firstButton == null)
            {
                firstButton = buttons[i];

                if (topButtons.Length != 0)
                {
                    // Only the first usable button gets an up target here; each later one gets its
                    // up link from the button before it.
                    navigations[i].selectOnUp = topButtons[topButtons.Length / 2];
                }
            }
            //设置下导航
            int j = i + 1;
            // Skips non-interactable slots so each button links to the next usable one.
            while (j < buttons.Length && buttons[j] == null)
            {
                j++;
            }
            //表示最后一个按钮
            if (j >= buttons.Length)
            {
                // No usable button follows, so this one is last and links down to the middle
                // bottom button.
                lastButton = buttons[i];
                if (bottomButtons.Length != 0)
                {
                    navigations[i].selectOnDown = bottomButtons[bottomButtons.Length / 2];
                }
                break;
            }

            navigations[i].selectOnDown = buttons[j];
            navigations[j].selectOnUp = buttons[i];   
        }
        //保存导航信息
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i] != null)
            {
                buttons[i].navigation = navigations[i];
            }                
        }
        //设置TopButton,若不存在TopButton则说明该HUD界面是顶层界面,不需要往上面设置导航，自己内部设好即可
        if (topButtons.Length != 0)
        {
            for (int i = 0; i < topButtons.Length; ++i)
            {
                if (topButtons[i].interactable)
                {
                    Navigation navigation = topButtons[i].navigation;
                    // If no slot button was usable, firstButton is still null and the down link is
                    // cleared.
                    navigation.selectOnDown = firstButton;
                    topButtons[i].navigation = navigation;
                }
            }
        }
        //设置BottomButton
        for (int i = 0; i < bottomButtons.Length; ++i)
        {
            if (bottomButtons[i].interactable)
            {
                Navigation navigation = bottomButtons[i].navigation;
                // As with the top buttons, this is null when no slot button was usable.
                navigation.selectOnUp = lastButton;
                bottomButtons[i].navigation = navigation;
            }
        }
    }

    /// <summary>
    /// Keeps only buttons whose own GameObject is active, ignoring parent state; a null array
    /// yields an empty one.
    /// </summary>
    private Button[] GetValidButtons(Button[] buttons)
    {
        if (buttons == null)
        {
            return new Button[0];//返回一个不含有任何按钮的数组
        }

        List<Button> validButtons = new List<Button>(buttons.Length);
        for (int i = 0; i < buttons.Length; ++i)
        {
            if (buttons[i].gameObject.activeSelf)
            {
                validButtons.Add(buttons[i]);
            }
        }
        return validButtons.ToArray();
    }
}
