/*
 * Global singleton component for the Android build: it survives scene loads, runs coroutines for
 * static helpers, forwards pause, resume, quit and new-intent events to Analytics and DeepLinks,
 * and calls CloudSettings and AdConfiguration Refresh every frame. Static counters let several
 * callers share the screen-dimmer and activity-indicator states, which change only on the first
 * request or the last release. Several platform queries and store hooks here return fixed values
 * or do nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Global : MonoBehaviour
{
    public static Global instance;
    private static string _ResourceRoot;
    private static int dimmerCounter = 0;
    private static int activityIndicatorCounter = 0;
    private static int bUsingAndroidTV = -1;
    private static float[] safeMargins;
    private static ScreenOrientation lastOrientation = ScreenOrientation.AutoRotation;

    public const string platform = "android";

    /// <summary>
    /// The semaphore starts at count 0 with a maximum of 1. The coroutine polls it each frame and
    /// runs callback on the main thread after any thread calls ReleaseWaiter. Needs instance, which
    /// Awake sets.
    /// </summary>
    public static System.Threading.Semaphore CreateWaiter(System.Action callback, out Coroutine out_coroutine)
    {
        System.Threading.Semaphore sem = new System.Threading.Semaphore(0, 1);
        out_coroutine = instance.StartCoroutine(WaitOnHandle(sem, callback));
        return sem;
    }

    public static System.Threading.Semaphore CreateWaiter(System.Action callback)
    {
        Coroutine c;
        return CreateWaiter(callback, out c);
    }

    /// <summary>
    /// A second release before the coroutine consumes the first exceeds the maximum of 1 and throws
    /// SemaphoreFullException.
    /// </summary>
    public static void ReleaseWaiter(System.Threading.Semaphore sem)
    {
        sem.Release();
    }

    static IEnumerator WaitOnHandle(System.Threading.WaitHandle handle, System.Action callback)
    {
        // WaitOne(0) never blocks, so the frame loop keeps running; a successful wait also
        // consumes the release.
        while (!handle.WaitOne(0))
        {
            yield return null;
        }
        callback();
    }

    /// <summary>
    /// Example: After(new WaitForSeconds(2), f) runs f about two seconds later, on a coroutine
    /// owned by instance.
    /// </summary>
    public static Coroutine After(YieldInstruction waitFor, System.Action callback)
    {
        return instance.StartCoroutine(WaitForYieldInstruction(waitFor, callback));
    }

    static IEnumerator WaitForYieldInstruction(YieldInstruction waitFor, System.Action callback)
    {
        yield return waitFor;
        callback();
    }

    public static Coroutine After(CustomYieldInstruction waitFor, System.Action callback)
    {
        return instance.StartCoroutine(WaitForYieldInstruction(waitFor, callback));
    }

    static IEnumerator WaitForYieldInstruction(CustomYieldInstruction waitFor, System.Action callback)
    {
        yield return waitFor;
        callback();
    }

    /// <summary>
    /// The last Global to wake becomes instance; DontDestroyOnLoad keeps its object, and the
    /// coroutines it started, alive across scene loads.
    /// </summary>
    protected virtual void Awake()
    {
        instance = this;

        DontDestroyOnLoad(this.transform.gameObject);

        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
    }

    /// <summary>
    /// Pausing flushes analytics; resuming lets deep links handle the app's return.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Analytics.Flush();
        }
        else
        {
            DeepLinks.ResumeApplication();
        }
    }

    void OnApplicationQuit()
    {
        Analytics.Flush();
    }

    void Update()
    {
        CloudSettings.Refresh();
        AdConfiguration.Refresh();
    }

    protected virtual void MuteGame(string str)
    {
    }

    protected virtual void UnmuteGame(string str)
    {
    }

    public void OnNewIntent(string action)
    {
        DeepLinks.ResumeApplication();
    }

    /// <summary>
    /// Loads the ResourceRoot text asset the first time it is read; if the asset is missing, the
    /// value stays null and the load is tried again on every read.
    /// </summary>
    public static string ResourceRoot
    {
        get
        {
            if (_ResourceRoot == null)
            {
                TextAsset asset = Resources.Load<TextAsset>("ResourceRoot");
                if (asset != null)
                {
                    _ResourceRoot = asset.text;
                }
            }
            return _ResourceRoot;
        }
    }

    public static void AndroidQuit()
    {
        android.app.Activity activity = android.app.Activity.current;
        activity.exitToHome();
    }

    public virtual string[] GetAdditionalCommonTranslationFiles()
    {
        return null;
    }

    public virtual string[] GetAdditionalTranslationFiles()
    {
        return null;
    }

    #region UI
    /// <summary>
    /// Counted: each DisableScreenDimmer needs a matching EnableScreenDimmer. The system sleep
    /// setting returns only when the count reaches 0, and extra enables stop at 0.
    /// </summary>
    public static void DisableScreenDimmer()
    {
        dimmerCounter++;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public static void EnableScreenDimmer()
    {
        dimmerCounter = Mathf.Max(0, dimmerCounter - 1);
        if (dimmerCounter == 0)
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
    public static void DisableActivityIndicator()
    {
        activityIndicatorCounter = Mathf.Max(0, activityIndicatorCounter - 1);
        if (activityIndicatorCounter == 0)
        {
            Handheld.StopActivityIndicator();
        }
    }

    /// <summary>
    /// The indicator starts only on the first enable; enable, enable, disable leaves it running
    /// with a count of 1.
    /// </summary>
    public static void EnableActivityIndicator()
    {
        if(activityIndicatorCounter == 0)
        {
            Handheld.StartActivityIndicator();
        }
        activityIndicatorCounter++;
    }
    #endregion

    #region system
    /// <summary>
    /// Fixed false here, so Gamepad never adds its TV remote entry.
    /// </summary>
    public static bool UsingAndroidTV()
    {
        return false;
    }

    public static float[] GetSafeMargins()
    {
        return null;
    }
    #endregion

    public static void Share(Transform origin, string subject, string text, string imageFilePath = "")
    {
    }

    public static void GoToStore(string extra = null)
    {
    }

    protected virtual string GetStoreURL()
    {
        return string.Empty;
    }
}
