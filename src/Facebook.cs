/*
 * Reports app installs and launches to the Facebook Graph "activities" endpoint and loads avatar
 * images, running the network work as coroutines on Global.instance. OnLaunch works out whether
 * this is a first install from a PlayerPrefs flag and requests the advertising identifier. Its
 * callback starts a coroutine that posts an install event for new installs, then an activation
 * event. The "Installed" flag is set only after an install post without a network error, so a
 * failed install report is sent again on the next launch. The single instance is created lazily on
 * first access.
 */
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class Facebook
{
  private static Facebook _instance;

  private Facebook() { }

  public static Facebook instance
  {
    get {
      if (_instance == null) {
        _instance = new Facebook();
      }
      return _instance;
    }
  }

  /// <summary>
  /// advertiser_id is added only when tracking is enabled, while the tracking flag is always sent
  /// as 1 or 0; Application.version fills both version fields.
  /// </summary>
  private void FillFacebookTrackingData(WWWForm data, string advertisingId, bool trackingEnabled) {
    if (trackingEnabled) {
      data.AddField("advertiser_id", advertisingId);
    }
    data.AddField("advertiser_tracking_enabled", trackingEnabled ? 1 : 0);
    data.AddField("application_tracking_enabled", 1);
    data.AddField("bundle_id", Application.identifier);
    data.AddField("bundle_version", Application.version);
    data.AddField("bundle_short_version", Application.version);
  }

  private IEnumerator OnLaunchReportToFacebook(string appid, bool newInstall, string advertisingId, bool trackingEnabled) {
    if (newInstall) {
      // Report the install to FB
      WWWForm installWFormData = new WWWForm();
      FillFacebookTrackingData(installWFormData, advertisingId, trackingEnabled);
      installWFormData.AddField("event", "MOBILE_APP_INSTALL");

      UnityWebRequest installSendWebRequest = UnityWebRequest.Post(string.Format("https://graph.facebook.com/{0}/activities", appid), installWFormData);
      yield return installSendWebRequest.SendWebRequest();

      if (!installSendWebRequest.isNetworkError) {
        PlayerPrefs.SetInt("Installed", 1);
        string result = installSendWebRequest.downloadHandler.text;
      }
    }

    // Always report the launch to FB
    WWWForm wFormData = new WWWForm();
    FillFacebookTrackingData(wFormData, advertisingId, trackingEnabled);
    wFormData.AddField("event", "CUSTOM_APP_EVENTS");
    List<object> data = new List<object>();
    Dictionary<string, object> launchEvent = new Dictionary<string, object>();
    launchEvent.Add("_eventName", "fb_mobile_activate_app");
    System.DateTime baseTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
    // The log time is Unix seconds, the whole seconds elapsed since 1970-01-01 UTC.
    int t = (int) (System.DateTime.UtcNow - baseTime).TotalSeconds;
    launchEvent.Add("_logTime", t);
    data.Add(launchEvent);
    // custom_events holds a JSON array with one event object.
    wFormData.AddField("custom_events", Json.Serialize(data));

    UnityWebRequest sendWebRequest = UnityWebRequest.Post(string.Format("https://graph.facebook.com/{0}/activities", appid), wFormData);
    yield return sendWebRequest.SendWebRequest();

    if (!sendWebRequest.isNetworkError) {
      string result = sendWebRequest.downloadHandler.text;
    }
  }

  public static void OnLaunch(string appId) {
    // newInstall is read before the asynchronous request, from whether the key already exists.
    bool newInstall = !PlayerPrefs.HasKey("Installed");

    Application.RequestAdvertisingIdentifierAsync(
      delegate (string advertisingId, bool trackingEnabled, string errorMsg) {
        // Reporting begins only once the advertising identifier request calls back.
        Global.instance.StartCoroutine(instance.OnLaunchReportToFacebook(appId, newInstall, advertisingId, trackingEnabled));
      });
  }
  
  public static void RegisterDeeplinkHandlers()
  {
    DeepLinks.RegisterDeeplinkHandler("facebook", (path, args) =>
      {
        if(args.ContainsKey("token")) {
        }
      });
  }

  private IEnumerator BackgroundLoadFacebookAvatar(string url, Image destinationImage) {
    WWW www = new WWW(url);
    yield return www;

    // The texture is 50 by 50 to begin with and its contents are replaced by the downloaded image;
    // the sprite uses a fixed 50 by 50 rectangle from the texture origin with a bottom-left pivot.
    Texture2D image = new Texture2D(50, 50, TextureFormat.RGB24, false);
    www.LoadImageIntoTexture(image);
    var rect = new Rect(0, 0, 50, 50);
    var pivot = Vector2.zero;
    destinationImage.sprite = Sprite.Create(image, rect, pivot);
    // The target object is activated only after its sprite is assigned.
    destinationImage.gameObject.SetActive(true);
  }

  public void LoadFacebookAvatar(string url, Image destinationImage) {
    Global.instance.StartCoroutine(BackgroundLoadFacebookAvatar(url, destinationImage));
  }
}
