/*
 * Shows rewarded video ads by handing a callback target to a Java bridge class, then waits for the
 * Java side to call a method on this component by name. The caller's result and close callbacks
 * are held in static fields until that call arrives. Start renames the GameObject to the name
 * passed to the bridge, because the bridge is told to call back an object with that name. Toasts
 * are raised on the Android UI thread.
 */
using System;
using System.Collections;
using android.os;
using UnityEngine;

public class AdMediation : MonoBehaviour {
    public static int unityAdsAppId = 0;
    public static string supersonicAppKey = string.Empty;
    public static string chartboostAppID = string.Empty;
    public static string chartboostAppSignature = string.Empty;

    static Action<string, int> rewardVideoResultCallback = null;
    static Action rewardVideoClosedCallback = null;
    static bool bShouldTimeOut = false;
    public static bool bSupersonicStarted = false;

    static Action onBaseInit;

    public static Action<bool> onVideoAvailabilityChanged;

    void Start() {
        gameObject.name = "AdvertisementManager";
        SupersonicInit();
    }

    /// <summary>
    /// The field is cleared before invoking, so each stored callback runs at most once, even if it
    /// starts another video that stores a new one.
    /// </summary>
    static void RewardVideoResult(string rewardName, int rewardAmount) {
        Action<string, int> callback = rewardVideoResultCallback;
        rewardVideoResultCallback = null;
        if (callback != null)
            callback(rewardName, rewardAmount);
    }

    static void RewardVideoClosed() {
        Action callback = rewardVideoClosedCallback;
        rewardVideoClosedCallback = null;

        if (callback != null)
            callback();
    }

    //是否有视频可以播放
    public static bool IsRewardedVideoAvailable() {
        return true;
    }

    public static int GetRewardAmount(string placementName, int expectedReward = 0) {
        Debug.Log("lordetec--AdMediation--GetRewardAmount==" + placementName);
        return 20;
    }

    public static void SetFakeAdProxy(GameObject proxy) {
    }

    public static void SetDefaultFakeAdDelay(float delay) {
    }

    static IEnumerator ShowRewardAdTimeout() {
        yield break;
    }

    public static void ShowRewardedVideo(Action<string, int> onReward, Action onClosed, string placementName, string rewardName,int rewardAmount) {
        rewardVideoResultCallback = onReward;
        rewardVideoClosedCallback = onClosed;
        
        Debug.Log("lordetec--AdMediation--ShowRewardedVideo==" + placementName+ "奖励的名字"+ rewardName+ "奖励的数量"+ rewardAmount);

        // In this mode no ad plays: the close and result callbacks run at once with a reward of 0,
        // and a toast tells the player no video is available. Both callbacks must be non-null
        // here.
        if (MyAdvertisementManager.isPayPack) {
            rewardVideoClosedCallback();
            rewardVideoResultCallback(rewardName, 0);
            toastText("暂无视频广告");
            return;
        }

        MyAdvertisementManager.OnShowVideoAds();

        // The pending reward travels to Java and back as "name_amount", for example "coins_20".
        string rewardId = rewardName + "_" + rewardAmount;//需要回传的字符串
        AndroidJavaClass cls = new AndroidJavaClass ("org.roid.sharp.ILBridge");
        // The arguments are the target object name, the method to call when the video completes,
        // and the string to send back to it.
        cls.CallStatic ("setVideoCompleteCallback", new object[] { "AdvertisementManager", "WatchVideoFinishCallBack", rewardId});
    }

    #region 超声波初始化

    public static void SupersonicInit() {
    }
    public static Action HandleOnRewardedVideoInitSuccess;

    public static void CallbacksSetup() {
        // Each call adds another subscription, so calling this twice makes every handler run twice
        // per event.
        IronSourceEvents.onRewardedVideoAdOpenedEvent += OnRewardedVideoAdOpened;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoAdRewarded;
        IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoAdClosed;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnVideoAvailabilityChanged;
        IronSourceEvents.onRewardedVideoAdStartedEvent += OnVideoStart;
    }

    static void OnVideoAvailabilityChanged(bool available) {
    }

    private static string identifierForVendor() {
        return "anon";
    }

    /// <summary>
    /// Forwards pause and resume to the ad SDK only once it has been started.
    /// </summary>
    void OnApplicationPause(bool isPaused) {
        if (!bSupersonicStarted)
            return;

        IronSource.Agent.onApplicationPause(isPaused);
    }

    #endregion

    #region 超声波 callback

    static void OnRewardedVideoAdOpened() {
    }

    static void OnVideoStart() {
    }

    static void OnRewardedVideoAdRewarded(IronSourcePlacement isp) {
    }

    static IEnumerator WaitForVideoAdReward() {
        yield break;
    }

    static void OnRewardedVideoAdClosed() {
    }

    #endregion

    void WatchVideoFinishCallBack(string id) {
        // Splits the "name_amount" string built in ShowRewardedVideo, so "coins_20" yields "coins"
        // and 20. The name must contain no underscore, because the second piece is parsed as the
        // amount and a non-numeric piece makes int.Parse throw.
        string[] strs = id.Split ('_');//分割
        string rewardName = strs [0];
        int rewardAmount = int.Parse (strs [1]);
        Debug.Log ("lordetec--AdMediation--视频观看成功后回调："+rewardName+"数量"+rewardAmount);
        // Close runs before the result, the same order used in the paid-pack branch of
        // ShowRewardedVideo.
        rewardVideoClosedCallback ();
        rewardVideoResultCallback (rewardName, rewardAmount);
    }

    void WatchVideoFinishCallBackPersonOrCar() {
        Debug.Log("lordetec--AdMediation--WatchVideoFinishCallBackPersonOrCar视频观看成功回调");

        if (myRewardVideo!=null) {
            myRewardVideo(true);
        }
    }

    static Action<bool> myRewardVideo;

    //车辆图鉴激励广告调用方法
    public static void ShowRewardedVideo (Action<bool> rewardVideo) {
        Debug.Log("lordetec--AdMediation--ShowRewardedVideo--Prize");
        // Only one callback is kept: a later call replaces it, and it stays set after firing.
        myRewardVideo = rewardVideo;
        MyAdvertisementManager.OnShowVideoAds();
        AndroidJavaClass cls = new AndroidJavaClass ("org.roid.sharp.ILBridge");
		//这一行传递回调方法--》java手机播放视频广告--》手机观看完成视频广告手机回调--》unity这边弹窗
        cls.CallStatic("setVideoCompleteCallback", new object[] { "AdvertisementManager", "WatchVideoFinishCallBackPersonOrCar", "rewardId" });
    }

    //无广告提示
    static void toastText (object str) {
        // Android toasts must be created on the UI thread, so the Java string and the toast are
        // built inside a runnable posted to the activity.
        AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
        AndroidJavaClass Toast = new AndroidJavaClass ("android.widget.Toast");

        AndroidJavaObject context = currentActivity.Call<AndroidJavaObject> ("getApplicationContext");
        currentActivity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
            AndroidJavaObject javaString = new AndroidJavaObject ("java.lang.String", str.ToString ());
            Toast.CallStatic<AndroidJavaObject> ("makeText",
                context,
                javaString,
                Toast.GetStatic<int> ("LENGTH_SHORT")).Call ("show");
        }));
    }
}
