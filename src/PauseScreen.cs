/*
 * Runs the pause menu. Awake caches the sound and camera icon images, wires the Resume, Restart,
 * Camera and Sound buttons, and hides the Button_Coin, Button_Debug, Button_God and Button_Gifts
 * children. Start picks the camera icon from the stored CockpitView preference. Resume calls
 * GameManager.instance.Pause, and the gamepad BACK or MENU button triggers the same path. While
 * enabled, the screen shows a banner ad unless any in-app purchase exists, and it removes the
 * banner on disable under the same check.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseScreen : MonoBehaviour
{
    public Sprite soundOn;
    public Sprite soundOff;
    public Sprite[] cameraPerspectiveBrakes;
    public Sprite[] cameraPerspectiveBikes;

    /// <summary>
    /// The icon pair for the camera toggle: index 0 means the cockpit view is on, index 1 means it
    /// is off. Start assigns the bike set.
    /// </summary>
    private Sprite[] thisProjectPerspectiveIcons;

    private Image soundImage;
    private Image cameraImage;

    private Button[] buttons;

    private Button resumeButton;

    void Awake ()
    {
        // Collected once here, so EnableInteraction only affects buttons that exist under this
        // object at Awake.
        buttons = GetComponentsInChildren<Button>();

        Transform xform = transform;

        soundImage = xform.Find("Sound/Image").GetComponent<Image>();
        cameraImage = xform.Find("Camera/Image").GetComponent<Image>();
        resumeButton = xform.Find("Resume").GetComponent<Button>();

        resumeButton.onClick.AddListener(Resume);
        xform.Find("Restart").GetComponent<Button>().onClick.AddListener(Restart);
        xform.Find("Camera").GetComponent<Button>().onClick.AddListener(ChangeCamera);
        xform.Find("Sound").GetComponent<Button>().onClick.AddListener(ToggleSound);

        xform.Find("Button_Coin").gameObject.SetActive(false);
        xform.Find("Button_Debug").gameObject.SetActive(false);
        xform.Find("Button_God").gameObject.SetActive(false);
        xform.Find("Button_Gifts").gameObject.SetActive(false);
    }

    void Start()
    {
        thisProjectPerspectiveIcons = cameraPerspectiveBikes;

        // Update camera icon.
        if (!PlayerPrefs.HasKey("CockpitView"))
        {
            // A missing CockpitView key is treated like a value other than 1, so icon 1 is shown.
            cameraImage.sprite = thisProjectPerspectiveIcons[1];
        }
        else
        {
            // Only a stored 1 selects icon 0; any other stored value selects icon 1.
            cameraImage.sprite = (PlayerPrefs.GetInt("CockpitView") == 1)
                    ? thisProjectPerspectiveIcons[0]
                    : thisProjectPerspectiveIcons[1];
        }
    }

    void EnableInteraction(bool enable)
    {
        foreach (Button button in buttons)
        {
            button.interactable = enable;
        }
    }

    void Update()
    {
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.MENU))
        {
            Debug.Log("dev--PauseScreen--Escape--BACK==" + Gamepad.Button.BACK);
            Resume();
        }
    }

    void Resume()
    {
        GameManager.instance.Pause();
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }

    void OnEnable()
    {
        // Gamepad navigation starts on Resume each time the screen opens.
        Gamepad.SetFirstButtonForNavigation(resumeButton);

        // When the game is muted, the screen dismisses itself at once by calling Resume.
        if (GameManager.muted)
        {
            Resume();
        }

        soundImage.sprite = AudioManager.instance.IsSoundEnabled() ? soundOn : soundOff;

        if (!GameData.HasInAppPurchasedAnything())
        {
            BannerAd.ShowBanner(0, 0);
        }
    }

    void OnDisable()
    {
        if (!GameData.HasInAppPurchasedAnything())
        {
            BannerAd.RemoveBanner();
        }
    }

    void Restart()
    {
        // All buttons are disabled first, so no further press can arrive while the restart runs.
        EnableInteraction(false);
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        // Quit analytics are skipped while a replay is playing. Otherwise the call reports whether
        // a replay was being challenged.
        if (!BrakesReplayManager.PlayingReplay())
        {
            Analytics.GameQuit(BrakesReplayManager.ChallengingReplay());
        }

        GameManager.instance.GameEndProcess();
        GameManager.instance.Restart(false, true);

        // The flag is set and saved only if it is not already set, so at most one save happens
        // here per install.
        if (!GameData.GetFlag(GameData.GameFlag.SecondRunComplete))
        {
            GameData.SetFlag(GameData.GameFlag.SecondRunComplete);
            GameData.Save(false);
        }
    }

    void ChangeCamera()
    {
        if (CameraManager.instance != null)
        {
            // The return value of ToggleView picks the icon: true shows icon 0, false shows icon
            // 1. Without a CameraManager, the icon stays as it is and only the click sound plays.
            cameraImage.sprite = CameraManager.instance.ToggleView()
                    ? thisProjectPerspectiveIcons[0]
                    : thisProjectPerspectiveIcons[1];
        }
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }

    void ToggleSound()
    {
        // The new state is the flip of the current one, and the same value drives both EnableSound
        // and the icon, so the two stay in step.
        bool enable = !AudioManager.instance.IsSoundEnabled();

        AudioManager.instance.EnableSound(enable);
        soundImage.sprite = enable ? soundOn : soundOff;
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }
}
