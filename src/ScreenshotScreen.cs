using UnityEngine;

/// <summary>
/// The photo-mode screen. The camera is framed inside a preview area, and the camera controls
/// (ScreenShotCameraController) stand still once the shot is being shared.
/// </summary>
public class ScreenshotScreen : MonoBehaviour
{
    public static ScreenshotScreen instance;
    public static bool shareState;

    public RectTransform previewArea;
    public Canvas canvas;

    void Awake()
    {
        instance = this;
        if (canvas == null)
            canvas = GetComponentInParent<Canvas>();
    }

    void OnEnable()
    {
        shareState = false;
    }

    void OnDisable()
    {
        shareState = false;
    }

    /// <summary>
    /// The preview area in screen pixels, origin at the top left; the whole screen without one.
    /// </summary>
    public Rect GetPreviewRect()
    {
        if (previewArea == null || canvas == null)
            return new Rect(0f, 0f, Screen.width, Screen.height);
        return previewArea.GetScreenRect(canvas);
    }

    /// <summary>
    /// pos is a touch or mouse position, whose origin is at the bottom left.
    /// </summary>
    public bool InputInsidePreviewRect(Vector2 pos)
    {
        return GetPreviewRect().Contains(new Vector2(pos.x, Screen.height - pos.y));
    }

    /// <summary>
    /// Share button: hands the shot's text to the system share sheet and holds the camera still.
    /// </summary>
    public void Share()
    {
        shareState = true;
        Global.Share(transform, string.Empty, CloudConfig.GetImageShareText());
    }
}
