/*
 * Switches between a portrait and a landscape variant of an object so that only one is active. By
 * default it follows GameManager's orientation through onOrientationChanged, subscribing in
 * OnEnable and unsubscribing in OnDisable. With manageOwnOrientationCheck set, it compares
 * Screen.width and Screen.height itself every Update instead. ExecuteInEditMode makes the swap run
 * in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AspectObjectHandler : MonoBehaviour
{


    public bool manageOwnOrientationCheck;

    public GameObject portraitObject;
    public GameObject ladscapeObject;

    void OnEnable()
    {
        if (!manageOwnOrientationCheck)
        {
            GameManager.onOrientationChanged += CheckOrientation;
           
            // GameManager may not exist yet, so the first check is skipped here and Start repeats
            // it.
            if (GameManager.instance != null)
                CheckOrientation();
        }
        else
            CheckOwnOrientation(true);
    }

    void OnDisable()
    {
        if (!manageOwnOrientationCheck)
            GameManager.onOrientationChanged -= CheckOrientation;
    }

    /// <summary>
    /// Without a GameManager, Start falls back to the screen-size test even when
    /// manageOwnOrientationCheck is off.
    /// </summary>
    void Start()
    {
        //defensive initial call
        if (GameManager.instance != null)
            CheckOrientation();
        else
            CheckOwnOrientation(true);
    }

    void CheckOrientation()
    {
        // Orientations other than LandscapeLeft and Portrait leave both objects unchanged.
        switch (GameManager.instance.orientation)
        {
            case ScreenOrientation.LandscapeLeft:
                ladscapeObject.SetActive(true);
                portraitObject.SetActive(false);
                break;

            case ScreenOrientation.Portrait:
                ladscapeObject.SetActive(false);
                portraitObject.SetActive(true);
                break;
        }
    }

    ScreenOrientation orientation = ScreenOrientation.AutoRotation;
    Vector2 screenResolution;

    /// <summary>
    /// With forceUpdate false, the method returns early while the resolution is unchanged, and a
    /// size change forces the objects to be set. Width greater than height means landscape:
    /// 1920x1080 gives LandscapeLeft, while 1080x1920 or a square screen gives Portrait.
    /// </summary>
    void CheckOwnOrientation(bool forceUpdate)
    {
        if (!forceUpdate && screenResolution.x == Screen.width && screenResolution.y == Screen.height)
            return;

        ScreenOrientation lastOrientation = orientation;
        Vector2 lastScreenRes = new Vector2(screenResolution.x, screenResolution.y);
        screenResolution = new Vector2(Screen.width, Screen.height);
        if (lastScreenRes != screenResolution)
            forceUpdate = true;

        orientation = screenResolution.x > screenResolution.y ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;

        if (!forceUpdate && orientation == lastOrientation)
            return;

        switch (orientation)
        {
            case ScreenOrientation.LandscapeLeft:
                ladscapeObject.SetActive(true);
                portraitObject.SetActive(false);
                break;

            case ScreenOrientation.Portrait:
                ladscapeObject.SetActive(false);
                portraitObject.SetActive(true);
                break;
        }
    }

    void Update()
    {
        if (manageOwnOrientationCheck)
        {
            // Passing true reapplies the active states every frame, even when the screen size has
            // not changed.
            CheckOwnOrientation(true);
        }
    }
}
