/*
 * Drives the settings panel. Awake finds child objects by path under this transform, wires each
 * button's click handler and hides controls that are not used. OnEnable runs each time the panel
 * is shown: it refreshes the icons and remembers which screen Back should return to. The sound,
 * music and camera buttons flip stored settings and swap their icons to match. Back, from the
 * button or the gamepad, returns to the remembered screen. The camera choice is kept in the
 * PlayerPrefs key CockpitView, which OnEnable and ChangeCamera both read.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;

public class SettingsScreen : MonoBehaviour
{
    public Sprite[] cameraPerspectiveBrakes;
    public Sprite[] cameraPerspectiveBikes;
    /// <summary>
    /// Set to the bike sprites in OnEnable. Index 0 is shown when CockpitView is 1 and index 1
    /// otherwise, so the array needs at least two entries.
    /// </summary>
    Sprite[] thisProjectPerspectiveIcons;

    Image cameraImage;
    GameObject restorePurchasesNotification;
    GameObject soundOnImage;
    GameObject soundOffImage;
    GameObject musicOnImage;
    GameObject musicOffImage;

    HUDManager.Screen lastScreen;

    Button backButton;

    GameObject removedAdsObj;

    /// <summary>
    /// Every Find path must match the hierarchy exactly, or the following GetComponent or
    /// gameObject access throws. Awake runs before the first OnEnable, which uses these fields.
    /// </summary>
    void Awake()
    {
        Transform t = transform;
        cameraImage = t.Find("TopRow/Camera/Image").GetComponent<Image>();

        Button soundButton = t.Find("TopRow/Sound").GetComponent<Button>();
        Button musicButton = t.Find("TopRow/Music").GetComponent<Button>();
        Button camButton = t.Find("TopRow/Camera").GetComponent<Button>();
        Button reviewButton = t.Find("TopRow/Review").GetComponent<Button>();
        Button reviewButton2 = t.Find("TopRow/Review2").GetComponent<Button>();
        Button restoreButton = t.Find("BottomRow/RestorePurchases").GetComponent<Button>();
        Button creditsButton = t.Find("BottomRow/Credits").GetComponent<Button>();
        backButton = t.Find("Back").GetComponent<Button>();
        Button draranorButton = t.Find("BottomRow/DraranorButton").GetComponent<Button>();
        Button privacyButton = t.Find("BottomRow/Privacy").GetComponent<Button>();

        restorePurchasesNotification = t.Find("PurchasesRestoredNote").gameObject;

        // Each toggle button expects child 0 to be its off icon and child 1 its on icon.
        soundOffImage = soundButton.transform.GetChild(0).gameObject;
        soundOnImage = soundButton.transform.GetChild(1).gameObject;

        musicOffImage = musicButton.transform.GetChild(0).gameObject;
        musicOnImage = musicButton.transform.GetChild(1).gameObject;

        backButton.onClick.AddListener(OnBackPressed);
        soundButton.onClick.AddListener(() =>
        {
            // Reads the current state and inverts it, then plays the select sound once the new
            // state is applied.
            bool enabled = !AudioManager.instance.IsSoundEnabled();
            AudioManager.instance.EnableSound(enabled);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            soundOffImage.SetActive(!enabled);
            soundOnImage.SetActive(enabled);
        });

        musicButton.onClick.AddListener(() => 
        {
            // ToggleMusic returns the new state, and that value drives the icons directly.
            bool musicEnabled = AudioManager.instance.ToggleMusic();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            musicOffImage.SetActive(!musicEnabled);
            musicOnImage.SetActive(musicEnabled);
        });
        camButton.onClick.AddListener(ChangeCamera);

        restoreButton.gameObject.SetActive(false);

        // Checked only once, here in Awake. Later enables do not recheck availability.
        reviewButton.gameObject.SetActive(RatingDialog.available);
        reviewButton.onClick.AddListener(() =>
        {
            RatingDialog.WriteReview();
        });

        reviewButton2.gameObject.SetActive(false);

        creditsButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Credits);
        });

        privacyButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            DraranorSocialMedia.PrivacyPage();
        });

        draranorButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Draranor);
        });
        removedAdsObj = t.Find("AdsRemoved").gameObject;

        t.Find("Version/Text").GetComponent<Text>().text = Translation.Format("common.version", Application.version);

        t.Find("StatsTicker").gameObject.SetActive(true);

        t.Find("AutoRecordButton").gameObject.SetActive(false);

        // Must run after removedAdsObj is assigned above. OnEnable runs afterwards and sets
        // removedAdsObj again from the purchase state.
        OnHideButton();
    }

    void OnEnable()
    {
        // With no stored key, icon 1 is shown. A stored 1 shows icon 0, and any other stored value
        // shows icon 1.
        thisProjectPerspectiveIcons = cameraPerspectiveBikes;

        // Change the default camera angle to a 3rd person view
        if (PlayerPrefs.HasKey("CockpitView") == false)
            cameraImage.sprite = thisProjectPerspectiveIcons[1];
        else
            cameraImage.sprite = PlayerPrefs.GetInt("CockpitView") == 1 ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1];

        HUDManager.Screen screen = HUDManager.instance.GetLastScreen();
        // Credits and Draranor are opened from this screen, so returning from them must not
        // overwrite the screen that Back leads to.
        if (screen != HUDManager.Screen.Credits && screen != HUDManager.Screen.Draranor)
            lastScreen = screen;

        restorePurchasesNotification.SetActive(false);

        soundOffImage.SetActive(!AudioManager.instance.IsSoundEnabled());
        soundOnImage.SetActive(AudioManager.instance.IsSoundEnabled());
        
        musicOffImage.SetActive(!AudioManager.instance.IsMusicEnabled());
        musicOnImage.SetActive(AudioManager.instance.IsMusicEnabled());

        // Gives gamepad navigation a starting selection each time the panel opens.
        Gamepad.SetFirstButtonForNavigation(backButton);

        removedAdsObj.SetActive(GameData.HasInAppPurchasedAnything());

        // Replaces the sound and music label text with fixed strings on every enable.
        transform.Find("TopRow/Sound/Text").gameObject.GetComponent<Text>().text = "音效";
        transform.Find("TopRow/Music/Text").gameObject.GetComponent<Text>().text = "音乐";
    }

    void Update()
    {
        // Polled every frame while the panel is enabled, so the gamepad Back button does the same
        // as the on-screen Back button.
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
        {

            Debug.Log("dbg--SettingsScreen--Escape--BACK==" + Gamepad.Button.BACK);
            OnBackPressed();
        }
    }

    // 退回到上级界面
    void OnBackPressed()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);

        // Returning to Start also shows the vehicle again and switches screens immediately. Every
        // other target waits for a 0.1 second fade-out and switches in its callback.
        if (lastScreen == HUDManager.Screen.Start)
        {
            GameManager.instance.ShowVehicle();
            HUDManager.instance.GoToScreen(lastScreen);
            return;
        }

        Fader.instance.FadeOut(0.1f, false, () =>
        {
            HUDManager.instance.GoToScreen(lastScreen);
        });
    }

    void ChangeCamera()
    {
        // GetInt returns 0 when the key is absent. So the first press stores 1 and shows icon 0,
        // and a stored 1 becomes 0 and shows icon 1. This matches what OnEnable shows for those
        // values.
        int index = PlayerPrefs.GetInt("CockpitView");
        PlayerPrefs.SetInt("CockpitView", index == 1 ? 0 : 1);
        cameraImage.sprite = index != 0 ? thisProjectPerspectiveIcons[1] : thisProjectPerspectiveIcons[0];
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }

    // Hides the bottom row buttons, the ads note and the version label
    void OnHideButton()
    {
        // Each button is deactivated and also scaled to zero, so it stays invisible even if
        // something reactivates it.
        Transform t1 = transform.Find("BottomRow/DraranorButton");
        t1.gameObject.SetActive(false);
        t1.transform.localScale = Vector3.zero;

        Transform t2 = transform.Find("BottomRow/Privacy");
        t2.gameObject.SetActive(false);
        t2.transform.localScale = Vector3.zero;

        Transform t3 = transform.Find("BottomRow/Credits");
        t3.gameObject.SetActive(false);
        t3.transform.localScale = Vector3.zero;

        removedAdsObj.gameObject.SetActive(false);

        // The version label is only scaled to zero and stays active. The text set in Awake still
        // exists but is not visible.
        Transform t5 = transform.Find("Version");
        t5.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Recurses depth-first through every descendant of parent.
    /// </summary>
    void OnShowChild(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            OnShowChild(parent.GetChild(i));
        }
    }

    void OnShowText(Transform parent)
    {
        // GetComponentsInChildren includes parent's own Text, and by default it skips inactive
        // objects.
        Text[] txts = parent.transform.GetComponentsInChildren<Text>();
        for (int i = 0; i < txts.Length; ++i)
        {
        }
    }
}
