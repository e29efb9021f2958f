/*
 * Runs the title menu, which has a splash panel, a landing panel shown until the first run is
 * complete, and the main panel. Awake finds the UI, wires the button listeners, hides some
 * elements and starts loading a logo image. Start sets the screen fully faded, then either
 * switches to vehicle selection or waits for an interstitial before Begin fades in. The end of
 * that fade clears screenTransitioning, and after that a tap on the splash calls EnterMain. Update
 * counts taps for the easter egg, opens any pack queued in the static fields, and handles the back
 * button. The static flags keep their values across scene reloads, so a reload with showSplash
 * already false goes straight to EnterMain.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Anima2D;

public class StartScreen : MonoBehaviour
{
    /// <summary>
    /// Update does nothing while quickStart is true, and Begin clears it after sending the player
    /// straight into the game.
    /// </summary>
    public static bool quickRestart = false, quickStart = false;
    GameObject splashUI;
    GameObject mainUI;
    GameObject landingUI;
    GameObject logoObj;
    public static string showThisPackOnOpen = string.Empty;
    public static bool bShowPackOnOpen = false;
    public ChallengeScreen challengeScreen;
    Canvas canvas;
    Button startButton;
    Button settingsButton;
    Button compassButton;
    Button iapShopButton;
    Button landingStartButton;
    Button landingSettingsButton;
    Button powerupButton;
    DynamicDialog notificationPopup;
    DynamicDialog xPromotionPopup;
    [NonSerialized] public Button xPromotionButton;
    public RectTransform xPromoRect;
    Button enterMainButton;
    public static event Action onEasterEggHatched;
    public LayerMask easterEggMask;
    /// <summary>
    /// Static, so once EnterMain has cleared it, later loads of this scene skip the splash.
    /// </summary>
    static bool showSplash = true;
    /// <summary>
    /// Starts true so a tap on the splash is ignored until the fade-in from Begin completes and
    /// onFadeInOver clears it.
    /// </summary>
    bool screenTransitioning = true;
    GameObject easterEggTrigger;
    /// <summary>
    /// Used as the longest gap between easter egg taps and also as the fade duration for the main
    /// start button.
    /// </summary>
    const float TAP_TIME_WINDOW = 0.25f;
    const int TAP_COUNT_REQUIRED = 7;
    const float EGG_RAY_DISTANCE = 50f;
    float nextTouchTime;
    int bigHeadTapCount;
    bool eggHatched;
    float attractModeTimer;
    NotificationArea notificationArea;
    PackScreen packScreen;
    AllPacksScreen allPacksScreen;
    /// <summary>
    /// Static guard so the deeplink handlers are added only once per process, even if this screen
    /// is loaded many times.
    /// </summary>
    static bool bDeeplinksRegistered = false;
    private UnityEngine.UI.Image splashLogo;

    /// <summary>
    /// Sets up references and listeners, and shows only the splash panel; Unity runs it before
    /// OnEnable, which needs notificationPopup to exist.
    /// </summary>
    void Awake()
    {
        StoreManager.EnableAppReceiptRefresh();

        canvas = transform.GetComponentInParent<Canvas>();

        landingUI = transform.Find("Landing").gameObject;
        splashUI = transform.Find("Splash").gameObject;
        landingUI.SetActive(false);
        splashUI.SetActive(true);

        mainUI = transform.Find("Main").gameObject;
        logoObj = mainUI.transform.Find("Logos").gameObject;
        mainUI.SetActive(false);

        enterMainButton = transform.Find("Splash/TapIcon/ControllerButton").gameObject.GetComponent<Button>();

        Transform interactionArea = mainUI.transform;
        notificationArea = interactionArea.Find("NotificationArea").GetComponent<NotificationArea>();

        settingsButton = interactionArea.Find("SettingsButton").GetComponent<Button>();
        settingsButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
        });

        iapShopButton = interactionArea.Find("IAPShopButton").GetComponent<Button>();
        iapShopButton.gameObject.SetActive(false);

        interactionArea.Find("AutoRecordButton").gameObject.SetActive(false);

        interactionArea.Find("ButtonRow/Customization").gameObject.SetActive(false);

        Transform garageTransform = interactionArea.Find("ButtonRow/Garage");
        Button garageBtn = interactionArea.Find("ButtonRow/Garage/Play").GetComponent<Button>();

        garageTransform.gameObject.SetActive(true);
        // Sets the customization screen to open on vehicles before it loads scene 3.
        garageBtn.onClick.AddListener(() =>
        {
            CustomizationManager.openTo = CustomizationManager.State.Vehicles;
            GameManager.instance.GoToScene(3);
            Analytics.StartMenuButton("Garage");
        });

        startButton = interactionArea.Find("ButtonRow/Start2/Play").GetComponent<Button>();
        interactionArea.Find("ButtonRow/Start").gameObject.SetActive(false);
        interactionArea.Find("ButtonRow/Start2").gameObject.SetActive(true);

        // Hides the easter egg trigger and locks the buttons, then switches to the game screen
        // under cover of a fade-out followed by a fade-in.
        startButton.onClick.AddListener(() =>
        {
            easterEggTrigger.SetActive(false);

            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            EnableInteraction(false);

            screenTransitioning = true;
            Fader.instance.FadeOut(TAP_TIME_WINDOW, true, () =>
            {
                HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
                Fader.instance.FadeIn(TAP_TIME_WINDOW, true);
                GameManager.instance.StartGameIntro();
            });

        });

        notificationPopup = new DynamicDialog(HUDManager.instance.transform.root.Find("DynamicDialog"));

        compassButton = interactionArea.Find("CompassButton").GetComponent<Button>();
        compassButton.gameObject.SetActive(MissionsSystem.Allowed());
        compassButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
        });

        packScreen = transform.parent.GetComponentInChildren<PackScreen>(true);

        allPacksScreen = transform.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();

        easterEggTrigger = GameObject.Find("EasterEggTrigger");

        Gamepad.bListenForDraranorSecretCode = true;

        landingStartButton = landingUI.transform.Find("Play").GetComponent<Button>();

        // Does the same as the main start button but uses a literal 0.25 s fade and calls no
        // FadeIn after the switch.
        landingStartButton.onClick.AddListener(() =>
        {
            easterEggTrigger.SetActive(false);

            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            EnableInteraction(false);

            screenTransitioning = true;
            Fader.instance.FadeOut(0.25f, true, () =>
            {
                HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
                GameManager.instance.StartGameIntro();
            });
        });

        OnHideBtn();
        splashUI.transform.Find("Present").transform.localScale = Vector3.zero;
        splashUI.transform.Find("Present").gameObject.SetActive(false);
        TimeSpan timeToPresent = GameData.TimeToNextPresent();
        // Shows the ready text when less than a minute remains, otherwise hours and minutes; for
        // 90 minutes that gives Hours 1 and Minutes 30.
        splashUI.transform.Find("Present/Text").GetComponent<Text>().text = timeToPresent.TotalMinutes < 1 ? Translation.Get("common.ready") : Translation.Format("gameoverscreen.tillnextpresent", timeToPresent.Hours, timeToPresent.Minutes);
        // On later loads showSplash is already false, so the menu opens at once unless a quick
        // start is pending.
        if (!showSplash && !quickStart)
            EnterMain();
    }

    /// <summary>
    /// Subscribes to the popup and pack-open events here and removes them in OnDisable, so no
    /// handler outlives the component.
    /// </summary>
    void OnEnable()
    {
        SetFirstButtonForNavigation();
        CommonScreen.instance.distanceLabel.text = string.Empty;
        DraranorMessages.showPopup += notificationPopup.Show;
        AllPacksScreen.handleOpenPack += GoToPack;
    }

    void OnDisable()
    {
        Gamepad.bListenForDraranorSecretCode = false;
        DraranorMessages.showPopup -= notificationPopup.Show;
        AllPacksScreen.handleOpenPack -= GoToPack;
    }

    /// <summary>
    /// Gives gamepad focus to the start button of whichever panel is shown; if no single panel is
    /// active, focus is left unchanged.
    /// </summary>
    void SetFirstButtonForNavigation()
    {
        if (mainUI.activeSelf && !splashUI.activeSelf && !landingUI.activeSelf)
        {
            Gamepad.SetFirstButtonForNavigation(startButton);
        }

        else if (!mainUI.activeSelf && splashUI.activeSelf && !landingUI.activeSelf)
        {
            Gamepad.SetFirstButtonForNavigation(enterMainButton);
        }

        else if (!mainUI.activeSelf && !splashUI.activeSelf && landingUI.activeSelf)
        {
            Gamepad.SetFirstButtonForNavigation(landingStartButton);
        }
    }

    /// <summary>
    /// Does nothing while the challenge screen is active; otherwise it opens main if the first run
    /// is complete, or else landing.
    /// </summary>
    public void EnterMain()
    {
        if (challengeScreen.active)
            return;

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);

        if (GameData.GetFlag(GameData.GameFlag.FirstRunComplete))
        {
            mainUI.SetActive(true);
        }
        else
        {
            landingUI.SetActive(true);
        }

        splashUI.SetActive(false);
        // Cleared here so later loads of the scene go directly to the menu.
        showSplash = false;

        GetComponent<Animator>().SetTrigger("OpenMain");
        SetFirstButtonForNavigation();
    }

    void onFadeInOver()
    {
        screenTransitioning = false;
    }

    void onAnimationInOver()
    {
        EnableInteraction(true);
    }

    /// <summary>
    /// Only the notification area is limited to the main panel; the buttons and the secret-code
    /// listener are toggled whatever panel is shown.
    /// </summary>
    void EnableInteraction(bool enable)
    {
        if (!splashUI.gameObject.activeSelf && !landingUI.activeInHierarchy)
        {
            notificationArea.EnableInteraction(enable);
        }

        settingsButton.interactable = enable;
        startButton.interactable = enable;
        compassButton.interactable = enable;
        iapShopButton.interactable = enable;
        PlayGamesWidget.EnableInteraction(enable);
        Gamepad.bListenForDraranorSecretCode = enable;
    }

    /// <summary>
    /// Reached from MuteUntilAdClosed once any interstitial is done; the fade-in callback then
    /// allows splash taps.
    /// </summary>
    void Begin()
    {
        if (quickStart)
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            GameManager.instance.StartGameIntro();
            easterEggTrigger.SetActive(false);
            quickStart = false;
        }
        Fader.instance.FadeIn(0.15f, true, onFadeInOver);
    }

    /// <summary>
    /// Starts fully faded so nothing shows before Begin fades in.
    /// </summary>
    void Start()
    {
        Fader.instance.SetFadeLevel(1f);

        // A finished trial with no pending replay leaves this menu for vehicle selection, so Begin
        // is never called on that path.
        if (GameData.IsTrialComplete() && !BrakesReplayManager.bReplayNext)
        {
            GameManager.instance.LoadVehicleSelectionScene(false, true);
        }
        else
        {
            StartCoroutine(MuteUntilAdClosed());
        }

        // Asks Unity to unload assets that nothing references any more, then forces a garbage
        // collection.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Yields on the interstitial attempt so the fade-in starts only after the ad coroutine has
    /// finished.
    /// </summary>
    IEnumerator MuteUntilAdClosed()
    {
        yield return GameManager.TryShowInterstitial();
        Begin();
    }

    /// <summary>
    /// A touch counts when it ends and the mouse counts when pressed; a raycast against
    /// easterEggMask decides whether the tap hit the egg.
    /// </summary>
    void UpdateBigHeadEasterEgg()
    {
        Vector3 checkScreenPos = Vector3.zero;
        bool pressed = false;
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                checkScreenPos = Input.GetTouch(0).position;
                pressed = true;
            }
        }
        if (Input.GetMouseButtonDown(0))
        {
            checkScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f);
            pressed = true;
        }

        if (pressed && Physics.Raycast(Camera.main.ScreenPointToRay(checkScreenPos), EGG_RAY_DISTANCE, easterEggMask))
        {
            // Each hit resets the count if it comes after the window, so the taps must be chained;
            // hits at 1.00 s and 1.20 s give a count of 2, but a next hit at 1.50 s starts over at
            // 1.
            if (Time.unscaledTime > nextTouchTime)
                bigHeadTapCount = 0;

            bigHeadTapCount++;
            nextTouchTime = Time.unscaledTime + TAP_TIME_WINDOW;
        }

        // Seven chained hits set eggHatched, and Update stops calling this method after that, so
        // the event fires once.
        if (bigHeadTapCount >= TAP_COUNT_REQUIRED)
        {
            eggHatched = true;

            if (onEasterEggHatched != null)
                onEasterEggHatched();
        }
    }

    void Update()
    {
        if (quickStart)
            return;

        if (!eggHatched)
            UpdateBigHeadEasterEgg();

        // While the splash is shown, a click after the fade-in opens the menu; tapPos is computed
        // but EnterMain does not use it.
        if (splashUI.activeSelf)
        {
            if (Input.GetMouseButtonDown(0) && !screenTransitioning)
            {
                Vector2 tapPos = Input.mousePosition;
                tapPos.y = Screen.height - tapPos.y; //convert to uGUI coordinates (inverse)
                EnterMain();
            }
        }
        else
        {
            // The queued pack id is consumed once the splash has gone and opened only if
            // bShowPackOnOpen is set; the flag is cleared every frame, so it must be set along
            // with the id.
            if (!string.IsNullOrEmpty(showThisPackOnOpen))
            {
                if (bShowPackOnOpen)
                    GoToPack(showThisPackOnOpen);
                showThisPackOnOpen = string.Empty;
            }
            bShowPackOnOpen = false;

            if (!logoObj.activeSelf && notificationArea.empty)
                logoObj.SetActive(true);
        }

        // Back is handled only while the start button is interactable; it saves first and does
        // nothing more if a popup, the pack screen or the world map is open.
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) && startButton.IsInteractable())
        {
            Debug.Log("devlog--StartScreen--Escape--BACK所有金币数量：" + GameData.GetTotalCoinCount());
            GameData.Save();
            if (PopupDialog.anInstanceIsActive ||  notificationPopup.active || packScreen.gameObject.activeInHierarchy || WorldMap.open)
            {
                Debug.Log("devlog--StartScreen--Escape--BACK1");
                return;
            }
            Debug.Log("devlog--StartScreen--Escape--BACK2");
            // Runs the pending deeplinks and then calls the static exit on the Java bridge class
            // with the current Android activity.
            RegisterDeeplinkHandlers();
            DeepLinks.DoDeepPendingDeeplinks();
            AndroidJavaObject mainActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            new AndroidJavaClass("org.roid.sharp.ILBridge").CallStatic("exit",mainActivity);
        }
    }

    /// <summary>
    /// Sets the link protocol and registers the handlers of each screen that uses deeplinks, only
    /// once because of the static flag.
    /// </summary>
    void RegisterDeeplinkHandlers()
    {
        if (bDeeplinksRegistered)
            return;

        DeepLinks.deeplinkProtocol = "failyrider";

        CostumeScreen.RegisterDeeplinkHandlers();
        VehicleScreen.RegisterDeeplinkHandlers();
        Facebook.RegisterDeeplinkHandlers();
        ChallengeScreen.RegisterDeeplinkHandlers();

        bDeeplinksRegistered = true;
    }
    private void GoToPack(string packID)
    {
        allPacksScreen.GoToPack(packID);
    }

 
    /// <summary>
    /// Hides the GPGS element and the Brakes logo, then removes the ProjectImageLoader components
    /// on both landscape logos before loading the logo from streaming assets.
    /// </summary>
    private void OnHideBtn()
    {
        transform.Find("Main/GPGS").gameObject.SetActive(false);
        transform.Find("Main/GPGS").localScale = Vector3.zero;
        if (logoObj.transform.Find("Bikes/LandscapeLogo").GetComponent<ProjectImageLoader>())
        {
            // DestroyImmediate removes the component at once rather than at the end of the frame.
            DestroyImmediate(logoObj.transform.Find("Bikes/LandscapeLogo").GetComponent<ProjectImageLoader>());
        }
        if (logoObj.transform.Find("Brakes"))
        {
            logoObj.transform.Find("Brakes").gameObject.SetActive(false);
        }
        if (transform.Find("Splash/BikesLogos/LandscapeLogo").GetComponent<ProjectImageLoader>())
        {
            DestroyImmediate(transform.Find("Splash/BikesLogos/LandscapeLogo").GetComponent<ProjectImageLoader>());
        }
        if (transform.Find("Splash/BikesLogos/LandscapeLogo").GetComponent<Image>())
        {
            splashLogo = transform.Find("Splash/BikesLogos/LandscapeLogo").GetComponent<Image>();
            StartCoroutine(OnLoadTexture());
        }
    }


    /// <summary>
    /// Loads logo.png from a StreamingAssets folder inside streamingAssetsPath; if loading fails,
    /// both logos keep their current sprites.
    /// </summary>
    IEnumerator OnLoadTexture()
    {
        string languageCode =  Application.streamingAssetsPath + "/StreamingAssets/logo.png";
        using (WWW www = new WWW(languageCode))
        {
            yield return www;
            if (www.isDone && www.error == null)
            {
               Texture2D t2d = www.texture;
               // The sprite covers the whole texture with a center pivot, and SetNativeSize
               // resizes each Image to match the texture's pixel size.
               Sprite s = Sprite.Create(t2d, new Rect(0, 0, t2d.width, t2d.height), new Vector2(0.5f, 0.5f));
               if(splashLogo != null)
               {
                   splashLogo.sprite = s;
                   splashLogo.SetNativeSize();
                   if (logoObj.transform.Find("Bikes/LandscapeLogo").GetComponent<Image>())
                   {
                       logoObj.transform.Find("Bikes/LandscapeLogo").GetComponent<Image>().sprite = s;
                       logoObj.transform.Find("Bikes/LandscapeLogo").GetComponent<Image>().SetNativeSize();                       
                   }
               }
            }          
        }
    }

    ///<summary>
    ///遍历指定NGUI下所有子节点（包含孙节点）
    ///</summary>
    void OnShowChild(Transform parent)
    {
        // Walks the hierarchy depth-first, logging each child's name with its parent's and then
        // the child's components before going into its children.
        for (int i = 0; i < parent.childCount; i++)
        {
            Debug.Log("父对象的名字是" + parent.name + "子对象的名字是" + parent.GetChild(i).name);
            ForeachAllComponent(parent.GetChild(i));
            OnShowChild(parent.GetChild(i));
        }
    }
    ///<summary>
    ///查找所有对象上挂载的组件
    ///</summary>
    public void ForeachAllComponent(Transform obj)
    {
        // Logs the type of every component on one object, without going into its children.
        Component[] s = obj.GetComponents<Component>();
        for (int i = 0; i < s.Length; i++)
        {
            MonoBehaviour.print(obj.name + "对象的组件是：" + s[i].GetType());
        }
    }
    ///<summary>
    ///查找指定父对象下的子对象的image图片
    ///</summary>
    void OnShowImg(Transform parent)
    {
        // Gets every Image under parent, including parent's own, and logs the parent name, object
        // name and sprite name of each.
        Image[] imgs = parent.transform.GetComponentsInChildren<Image>();
        for (int i = 0; i < imgs.Length; i++)
        {
            Debug.Log("图片父对象的名字是：" + imgs[i].transform.parent.name + "图片的名字是：" + imgs[i].transform.name + "图片是" + imgs[i].sprite.name);
        }
    }
}
