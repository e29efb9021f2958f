/*
 * Static helpers that ask the Android side to show interstitial, banner, native and video ads by
 * calling static methods on one Java bridge class through AndroidJavaClass. Three helpers gate the
 * call on a random roll, so their integer argument works as a chance out of ten; the others call
 * through every time.
 */
using UnityEngine;


public class MyAdvertisementManager
{
    // 是否首次进入游戏
    public static bool isFirstInGame = true;

    // 用户是否购买过
    public static bool isPayPack = false;

    // 弹出插屏广告
    public static void OnShowInnerAds(int indexborder)
    {
        Debug.Log("ads--弹出插屏广告:" + indexborder);
        // Random.Range with int arguments excludes the upper bound, so the roll is 0 to 9 and the
        // ad shows with chance indexborder/10: 3 gives 30 percent, 0 or less never, 10 or more
        // always.
        if (Random.Range(0, 10) < indexborder)
        {
            AndroidJavaClass ajc = new AndroidJavaClass("org.roid.sharp.ILBridge");
            ajc.CallStatic("mediaLoadInter");
        }
    }

    // 弹出banner广告
    public static void OnShowBannerAds(bool istop)
    {
        Debug.Log("ads--弹出banner广告:" + istop);
        AndroidJavaClass ajc = new AndroidJavaClass("org.roid.sharp.ILBridge");
        // The bool is passed through as the single Java argument that selects the banner position.
        ajc.CallStatic("mediaLoadBanner", istop);
    }

    // 弹出原生广告
    public static void OnShowNativeAds(int indexborder)
    {
        Debug.Log("ads--弹出原生广告:" + indexborder);
        if (UnityEngine.Random.Range(0, 10) < indexborder)
        {
            AndroidJavaClass ajc = new AndroidJavaClass("org.roid.sharp.ILBridge");
            ajc.CallStatic("mediaLoadNative");
        }
    }

    // 获取广告标识
    public static int OnGetMediaFlag()
    {
        AndroidJavaClass ajc = new AndroidJavaClass("org.roid.sharp.ILBridge");
        // Returns whatever integer the Java method reports; CallStatic<int> needs that method to
        // return a Java int.
        return ajc.CallStatic<int>("getMediaFlag");
    }

    // 弹出视频广告
    public static void OnShowVideoAds()
    {
        Debug.Log("ads--弹出视频广告");
        AndroidJavaClass ajc = new AndroidJavaClass("org.roid.sharp.ILBridge");
        ajc.CallStatic("mediaLoadVideo");
    }

    // 弹出确认视频广告
    public static void OnShowConfirmVideoAds()
    {
        AndroidJavaClass ajc = new AndroidJavaClass("org.roid.sharp.ILBridge");
        ajc.CallStatic("mediaLoadConfirmVideo");
    }

    // 弹出插屏点击视频广告
    public static void OnShowScreenVideoAds(int indexborder)
    {
        // Same tenths gate as the interstitial helper, but nothing is logged here.
        if (UnityEngine.Random.Range(0, 10) < indexborder)
        {
            AndroidJavaClass ajc = new AndroidJavaClass("org.roid.sharp.ILBridge");
            ajc.CallStatic("mediaLoadInterVideo");
        }
    }

    // 弹出循环banner广告
    public static void OnShowLoopBannerAds(bool istop)
    {
        AndroidJavaClass ajc = new AndroidJavaClass("org.roid.sharp.ILBridge");
        ajc.CallStatic("mediaLoopBanner");
    }
}
