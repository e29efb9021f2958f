using UnityEngine;

/// <summary>
/// "Write a review": opens the game's page in the Play Store app, where the player rates it.
/// </summary>
public static class RatingDialog
{
    const string STORE_PAGE_URI = "market://details?id=";

    /// <summary>
    /// False when the app has no package name to look up in the store.
    /// </summary>
    public static bool available
    {
        get { return !string.IsNullOrEmpty(Application.identifier); }
    }

    public static void WriteReview()
    {
        if (!available)
        {
            return;
        }
        Application.OpenURL(STORE_PAGE_URI + Application.identifier);
    }
}
