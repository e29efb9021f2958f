/*
 * Triggers haptic feedback through Android's performHapticFeedback on the activity's currently
 * focused view, passing constant 1 for Short and 0 for Long; the boolean result is discarded.
 */
using UnityEngine;

public class DraranorHaptic {

    public static void Short()
    {
        android.app.Activity activity = android.app.Activity.current;
        AndroidJavaObject View = activity.jo.Call<AndroidJavaObject>("getCurrentFocus");
        View.Call<bool>("performHapticFeedback", new object[] { 1 });
    }

    public static void Long()
    {
        android.app.Activity activity = android.app.Activity.current;
        AndroidJavaObject View = activity.jo.Call<AndroidJavaObject>("getCurrentFocus");
        View.Call<bool>("performHapticFeedback", new object[] { 0 });
    }
}
