/*
 * Drives a promotional screen that links to other games' store pages and to two social pages.
 * Awake wires every button once: the back button, one button under each child of the scroll
 * content (the child's name serves as a game code), and the two social buttons. OnEnable records
 * which screen led here. A gamepad back or action press returns to that recorded screen, while the
 * on-screen back button always goes to the settings screen. OpenGamePage turns a game code into an
 * analytics event and a store link.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DraranorScreen : MonoBehaviour
{
    /// <summary>
    /// Store links opened by OpenGamePage, one per game code.
    /// </summary>
    const string draranorInvaders_URL = "https://play.google.com/store/apps/details?id=com.spungegames.spungeinvaders";
    const string cartoonSurvivor_URL = "https://play.google.com/store/apps/details?id=com.spungegames.cartoonsurvivor";
    const string failyBrakes_URL = "https://play.google.com/store/apps/details?id=com.spungegames.failybrakes";
    const string failyRider_URL = "https://play.google.com/store/apps/details?id=com.spungegames.failybikes";
    const string failyTumbler_URL = "https://play.google.com/store/apps/details?id=com.spungegames.failytumbler";
    const string failySkater_URL = "https://play.google.com/store/apps/details?id=com.spungegames.failyskater";
    const string twitterURL = "https://twitter.com/spungegames";
    const string facebookURL = "https://www.facebook.com/examplestudiopage";

    private UnityEngine.UI.Button backButton;

    /// <summary>
    /// The child's name is the game code. A child named "FR" is hidden and gets no listener, so no
    /// click on this screen reaches the "FR" case in OpenGamePage.
    /// </summary>
    private void SetupButton(Transform t)
    {
        // Copied into a local so each listener's closure keeps its own code instead of reading the
        // Transform later.
        string gameCode = t.name;
        if(gameCode == "FR")
        {
            t.gameObject.SetActive(false);
            return;
        }
        // Only the first Button found in the child or its descendants receives the listener.
        t.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(delegate { OpenGamePage(gameCode); });
    }

    void Awake()
    {
        backButton = transform.Find("Back").GetComponent<UnityEngine.UI.Button>();
        backButton.onClick.AddListener(delegate
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
        });

        // These hierarchy paths are fixed; if a node is renamed, Find returns null and the
        // following call throws.
        Transform content = transform.Find("Landscape/Scroll View/Viewport/Content");

        foreach (Transform child in content)
        {
            SetupButton(child);
        }

        UnityEngine.UI.Button twitter = transform.Find("Landscape/Twitter").GetComponent<UnityEngine.UI.Button>();
        twitter.onClick.AddListener(OpenTwitter);

        UnityEngine.UI.Button facebook = transform.Find("Landscape/Facebook").GetComponent<UnityEngine.UI.Button>();
        facebook.onClick.AddListener(OpenFaceBook);
    }

    /// <summary>
    /// Screen the gamepad returns to; it keeps its value across disables and enables.
    /// </summary>
    private HUDManager.Screen lastScreen;

    void OnEnable()
    {
        // Arriving from Credits keeps the previously stored screen, so backing out after a credits
        // visit returns to the screen before it, not to Credits.
        HUDManager.Screen last = HUDManager.instance.GetLastScreen();
        if (last != HUDManager.Screen.Credits)
        {
            lastScreen = last;
        }
    }

    void Update()
    {
        // Either gamepad button leaves the screen, and both play the back sound.
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.ACTION))
        {
            Debug.Log("dev--DraranorScreen--Escape--BACK==" + Gamepad.Button.BACK);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
            HUDManager.instance.GoToScreen(lastScreen);
        }
    }

    /// <summary>
    /// Codes with no matching case fall to default and do nothing, not even an analytics event.
    /// </summary>
    void OpenGamePage(string game)
    {
        switch (game)
        {
            case "CS":
                Analytics.DraranorScreenBanner("CartoonSurvivor", true);
                Application.OpenURL(cartoonSurvivor_URL);
                break;
            case "SI":
                Analytics.DraranorScreenBanner("DraranorInvaders", true);
                Application.OpenURL(draranorInvaders_URL);
                break;
            case "FB":
                Analytics.DraranorScreenBanner("FailyBrakes", true);
                Application.OpenURL(failyBrakes_URL);
                break;
            case "FR":
                Analytics.DraranorScreenBanner("FailyRider", true);
                Application.OpenURL(failyRider_URL);
                break;
            case "FT":
                Analytics.DraranorScreenBanner("FailyTumbler", true);
                Application.OpenURL(failyTumbler_URL);
                break;
            case "FS":
                Analytics.DraranorScreenBanner("FailySkater", true);
                Application.OpenURL(failySkater_URL);
                break;
            default: break;
        }

    }

    void OpenTwitter()
    {
        Application.OpenURL(twitterURL);
    }

    void OpenFaceBook()
    {
        Application.OpenURL(facebookURL);
    }
}
