/*
 * Runs the customisation scene: it switches between the costume, vehicle and theme screens, eases
 * the camera toward each screen's orientation-specific target, and scales the field of view to the
 * display aspect. It also keeps the coin label and banner ad in step with purchases, and fades out
 * into scene 1 on exit. Awake wires the canvas UI, OnEnable subscribes to orientation and store
 * events, and Start sets up every screen before opening the one named by openTo.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;

public class CustomizationManager : MonoBehaviour
{
    /// <summary>
    /// Set true by Exit and cleared on each enable, so other code can tell that the scene is
    /// leaving.
    /// </summary>
    public static bool exiting;
    public static CustomizationManager instance;

    /// <summary>
    /// Read in Start to choose which screen opens first; its int value indexes setups.
    /// </summary>
    public static State openTo;

    public Setup[] setups;
    Setup setup;

    Transform currentCameraTarget;

    public Transform cameraRoot;
    [NonSerialized]
    public Camera cameraObj;
    public float transitionSpeed;
    float cameraProgression; 

    CanvasGroup canvasGroup;
    Text coinsLabel;

    public UnityEvent onSetup;

    public CostumeScreen costumeScreen;
    public VehicleScreen vehicleScreen;
    public ThemeScreen themeScreen;

    public CarSelection carSelection;

    public RectTransform[] tabAnchors;

    public float landscapeFOVReference = 70f;
    public float portraitFOVReference = 90f;

    void Awake()
    {
        instance = this;

        // Takes the first Canvas found and expects Main/Home, Main/Coins/Text and a CanvasGroup
        // under it; if any of them is absent, Awake throws.
        Transform mainCanvasTransform = ((Canvas)GameObject.FindObjectOfType(typeof(Canvas))).transform;
        mainCanvasTransform.Find("Main/Home").GetComponent<Button>().onClick.AddListener(delegate { Exit(false); });
        coinsLabel = mainCanvasTransform.Find("Main/Coins/Text").GetComponent<Text>();
        canvasGroup = mainCanvasTransform.GetComponent<CanvasGroup>();

        cameraObj = cameraRoot.GetComponent<Camera>();
    }

    void OnEnable()
    {
        DeviceOrientation.onOrientationChanged += OnOrientationChanged;
        exiting = false;
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
        // The banner is shown only while nothing has been bought in-app; OnTransactionUpdate
        // removes it once a purchase completes.
        if (!GameData.HasInAppPurchasedAnything())
        {
            BannerAd.ShowBanner(0, 0);
        }
    }

    void OnDisable()
    {
        DeviceOrientation.onOrientationChanged -= OnOrientationChanged;
        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
        if (!GameData.HasInAppPurchasedAnything())
        {
            BannerAd.RemoveBanner();
        }
    }

    protected void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        if (state == StoreManager.SKPaymentTransactionState.Purchased && GameData.HasInAppPurchasedAnything())
        {
            BannerAd.RemoveBanner();
        }
    }

    void Start()
    {
        themeScreen.Setup();
        costumeScreen.Setup();
        vehicleScreen.Setup();

        carSelection.SetFXActive(false);
        // SetState needs setup to be assigned before its OnOrientationChanged call, which it does
        // itself, so the first screen can be opened from here.
        SetState(CustomizationManager.openTo);

        Fader.instance.FadeIn(0.25f);
    }

    public void SetState(State screen)
    {
        SetState((int)screen);
    }

    /// <summary>
    /// Activates only the setup at screenIndex, re-anchors the visible tabs, restarts the camera
    /// move toward the new screen's target and logs the screen, e.g. index 1 becomes "Vehicles
    /// customization".
    /// </summary>
    public void SetState(int screenIndex)
    {
        for (int i = 0; i < setups.Length; i++)
        {
            setups[i].SetActive(i == screenIndex);
        }

        ResetTabs();

        setup = setups[screenIndex];
        OnOrientationChanged(DeviceOrientation.GetCurrentOrientation());

        Analytics.OpenScreen(((State)screenIndex).ToString() + " customization");
    }

    void OnOrientationChanged(ScreenOrientation orientation)
    {
        cameraProgression = 0;
        // Any orientation other than LandscapeLeft, including LandscapeRight, uses the portrait
        // target.
        currentCameraTarget = orientation != ScreenOrientation.LandscapeLeft ? setup.portraitTarget : setup.landscapeTarget;
    }

    void Update()
    {
        float displayWidth = Screen.width;
        float displayHeight = Screen.height;

        bool landscape = displayWidth > displayHeight;

        // For example, 1920x1080 landscape gives 1 - 0.5625 = 0.4375, so a FOV of 30.6 at 70;
        // 1080x1920 portrait gives 0.28, raised to the 0.4 floor, so 36 at 90.
        float ratioScale = Mathf.Max(0.4f, 
            landscape ? 1f - (displayHeight / displayWidth) : (displayWidth / displayHeight) * 0.5f);

        cameraObj.fieldOfView = ratioScale * (!landscape ? portraitFOVReference : landscapeFOVReference);

        // cameraProgression grows by deltaTime * transitionSpeed, so each move runs for about 1 /
        // transitionSpeed seconds before it stops.
        if (cameraProgression > 1f || currentCameraTarget == null)
        {
            return;
        }

        cameraProgression += Time.deltaTime * transitionSpeed;

        // Each frame covers the fraction transitionSpeed of the remaining gap, so the camera eases
        // in rather than moving linearly.
        cameraRoot.position = Vector3.LerpUnclamped(cameraRoot.position, currentCameraTarget.position, transitionSpeed);
        cameraRoot.rotation = Quaternion.LerpUnclamped(cameraRoot.rotation, currentCameraTarget.rotation, transitionSpeed);
    }

    /// <summary>
    /// Turns off input and fades out over 0.15 s; the callback then prepares the next scene and
    /// loads build index 1.
    /// </summary>
    public void Exit(bool quickStart)
    {
        EnableInteraction(false);
        exiting = true;
        Fader.instance.FadeOut(0.15f, true, () =>
        {
            GameManager.ConfigureNextScene(true);

            int activeTheme = ThemeInfo.currentIndex;
            // systemMemorySize is in megabytes: devices with 512 MB or less release the skybox and
            // theme meshes, and larger ones load the skybox from Resources.
            if (SystemInfo.systemMemorySize <= 512)
            {
                SkyboxRenderer.Unload(activeTheme);
                WorldBuilder.ThemeTearDown();
                WorldBuilder.UnloadSectionMeshes(ThemeInfo.currentIndex);
            }
            else
            {
                SkyboxRenderer.LoadFromResources(activeTheme);
            }

            StartScreen.quickStart = quickStart;

            SceneManager.LoadScene(1);
        });
    }

    public void EnableInteraction(bool on)
    {
        canvasGroup.interactable = on;
    }

    public void UpdateCoins()
    {
        coinsLabel.text = GameData.GetTotalCoinCount().ToString();
    }

    [System.Serializable]
    public struct Setup
    {
        public GameObject screen;
        public GameObject props;
        public Transform portraitTarget;
        public Transform landscapeTarget;
        public Animator tab;

        /// <summary>
        /// A tab is visible only while its screen is hidden, so the selected screen's tab
        /// disappears.
        /// </summary>
        public void SetActive(bool on)
        {
            screen.SetActive(on);
            props.SetActive(on);

            if (tab != null)
            {
                tab.gameObject.SetActive(!on);
            }
        }
    }

    public enum State
    {
        Costumes,
        Vehicles,
        Themes
    }

    /// <summary>
    /// Places the visible tabs in setups order: the first on tabAnchors[0] and every later one on
    /// tabAnchors[1].
    /// </summary>
    public void ResetTabs()
    {
        bool assignedTab0 = false;

        for (int i = 0; i < setups.Length; i++)
        {
            // Stops at the first setup with no tab, so setups after it are not placed.
            if (setups[i].tab == null)
            {
                break;
            }

            if (setups[i].tab.gameObject.activeInHierarchy)
            {
                if (!assignedTab0)
                {
                    setups[i].tab.transform.parent = tabAnchors[0];
                    setups[i].tab.GetComponent<RectTransform>().localPosition = Vector3.zero;
                    assignedTab0 = true;
                }
                else
                {
                    setups[i].tab.transform.parent = tabAnchors[1];
                    setups[i].tab.GetComponent<RectTransform>().localPosition = Vector3.zero;
                }
            }
        }
    }
}
