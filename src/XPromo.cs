/*
 * Holds one cross-promotion offer read from remote config and turns it into a notification with a
 * popup. The lazy singleton starts Load on first access. Load chains the cloud config, a text
 * fetch of the promo JSON, and Set for the entry keyed by Platform. Set fills the fields, raises
 * onUpdatedInfo and fetches the icon sprite, raising the event again when the sprite arrives.
 * FillNotification reads the fields as they are when it is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class XPromo {
    const string Platform = "ANDROID";
    static XPromo _instance;
    /// <summary>
    /// Static, and rebuilt by the constructor, which runs once through instance.
    /// </summary>
    static DownloadCache cache;
    public Action onUpdatedInfo;

    DateTime availableDate;
    string availableMsg, unavailableMsg;

    public string url { get; private set; }
    public string game { get; private set; }
    public string studio { get; private set; }
    public string analyticsTag { get; private set; }
    /// <summary>
    /// Chooses between the two messages by available, which is read again at each access.
    /// </summary>
    public string bodyMsg { get { return this.available ? availableMsg : unavailableMsg; } }
    public string iconURL { get; private set; }
    public string promoImageURL { get; private set; }
    /// <summary>
    /// No date means available; otherwise the offer is available once the local clock passes
    /// midnight of the parsed day.
    /// </summary>
    public bool available { get { return availableDate == DateTime.MinValue || availableDate < DateTime.Now; } }
    public const int version = 1; // Set to 2 if breaking changes
    public bool loaded = false;
    
    XPromo () {
        cache = new DownloadCache("xpromo", true);
    }

    public static XPromo instance {
        get {
            if (_instance == null) {
                _instance = new XPromo ();
                _instance.Load ();
            }
            return _instance;
        }
    }

    void Set(Dictionary<string, object> dict) {
        object elem;
        if (dict.TryGetValue ("version", out elem)) {
            // MiniJSON returns integers as long. A version above 1 stops before any field is
            // touched, leaving earlier values and loaded as they were.
            if ((long)elem > 1) {
                // Shouldn't load, is too new for this version of the app
                return;
            }
        }

        // Missing keys become null, except studio, the date and the two messages, which get
        // defaults. A present key with a non-string value becomes null through as.
        url = !dict.TryGetValue ("url", out elem) ? null : elem as string;
        game = !dict.TryGetValue ("game_name", out elem) ? null : elem as string;
        studio = !dict.TryGetValue ("studio_name", out elem) ? "Draranor Games" : elem as string;
        analyticsTag = !dict.TryGetValue ("analytics_tag", out elem) ? null : elem as string;
        iconURL = !dict.TryGetValue ("icon_url", out elem) ? null : elem as string;
        promoImageURL = !dict.TryGetValue ("promo_image_url", out elem) ? null : elem as string;
        // Must be exactly yyyy-MM-dd; any other form makes ParseExact throw.
        availableDate = !dict.TryGetValue ("available_date", out elem) ? DateTime.MinValue : DateTime.ParseExact (elem as string, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        availableMsg = !dict.TryGetValue ("available_msg", out elem) ? "XXX" : elem as string;
        unavailableMsg = !dict.TryGetValue ("unavailable_msg", out elem) ? "XXX" : elem as string;

        // body_msg overrides both messages, so bodyMsg then no longer depends on available.
        if (dict.TryGetValue ("body_msg", out elem)) {
            availableMsg = unavailableMsg = elem as string;
        }

        // The fields are already overwritten here. A record lacking url, game, analytics tag or
        // icon URL raises no callback and leaves loaded unchanged.
        if (string.IsNullOrEmpty (url) || string.IsNullOrEmpty (game) || string.IsNullOrEmpty (analyticsTag) || string.IsNullOrEmpty (iconURL)) {
            // Missing data, shouldn't load
            return;
        }

        if (onUpdatedInfo != null) {
            onUpdatedInfo ();
        }
        // Load the icon image
        cache.FetchSprite(iconURL, (Sprite) => {
            // Listeners are raised a second time once the icon sprite is in.
            xPromoSprite = Sprite;
            if (onUpdatedInfo != null) {
                onUpdatedInfo ();
            }
        });

        // Set without waiting for the sprite fetch.
        loaded = true;
    }

    void Load() {
        if (string.IsNullOrEmpty (Platform)) {
            return;
        }

        // Load the cloud config for the X Promo url
        CloudConfig.GetCurrent((config) => {
            if (config == null || string.IsNullOrEmpty (config.xpromoconfigUri)) {
                // Cloud config not loaded, X Promo will never show up
                return;
            }

            // Load the URL json
            cache.FetchText(config.xpromoconfigUri, (text) => {
                if(string.IsNullOrEmpty (text)) {
                    // Malformed URL / internet not available yet, X Promo will never show up
                    return;
                }

                // The JSON root must be an object keyed by platform name. Only the Platform entry
                // is passed to Set, and a non-object entry becomes null.
                Dictionary<string, object> json = MiniJSON.Json.Deserialize (text) as Dictionary<string, object>;
                object elem;
                if (json != null && json.TryGetValue (Platform, out elem)) {
                    Set (elem as Dictionary<string, object>);
                }
            });
        });
    }

    public void FillNotification(DraranorMessages.Notification note) {
        string msg = "t9n:notification.expand";
        // Formatted once here, with {0} as the game and {1} as the available date in the current
        // culture's short form. A later translation change doesn't reach a note that is already
        // filled.
        string body = string.Format (Translation.Str (bodyMsg), this.game, this.availableDate.ToShortDateString());

        string tag = "PLAY_XPROMO";
        note.id = tag;
        note.title = this.game;
        Debug.Log ("dev--XPromo-FillNotification==" + note.title);
        note.sub = msg;
        note.icon.url = this.iconURL;
        note.icon.color = Color.white;
        note.icon.sdf = false;

        note.persist = false;
        note.onTap = () => {
            DraranorMessages.Popup popup = new DraranorMessages.Popup();
            popup.head = this.game;
            popup.body = body;
            popup.icon.url = this.promoImageURL == null ? this.iconURL : this.promoImageURL;
            popup.icon.color = Color.white;
            popup.icon.sdf = false;
            // available is checked at tap time. If the date passes while the note is up, the popup
            // gets yes and no buttons; before that it gets only an okay button that does nothing.
            if (this.available) {
              popup.buttons = new DraranorMessages.Popup.ButtonInfo[] {
                      new DraranorMessages.Popup.ButtonInfo ()
                      { label = Translation.Get ("startscreen.xPromotion.no"), action = () => { Analytics.NotificationOffer (this.analyticsTag, false); } },
                      new DraranorMessages.Popup.ButtonInfo () { label = Translation.Get ("startscreen.xPromotion.yes"), action = () => { Analytics.NotificationOffer (this.analyticsTag, true); Application.OpenURL (this.url); } }
                  };
            } else {
              popup.buttons = new DraranorMessages.Popup.ButtonInfo[] {
                      new DraranorMessages.Popup.ButtonInfo ()
                      { label = Translation.Get ("popup.okay"), action = () => {}}
                  };
            }

            DraranorMessages.ShowPopup (popup);
        };
    }

    public static void SetupXPromoNotification() {
        // Both new XPromo data and translation changes call RefreshXPromoNotification; the first
        // access to instance here also starts Load.
        XPromo.instance.onUpdatedInfo += RefreshXPromoNotification;
        Translation.onUpdateTranslationTable += RefreshXPromoNotification;

        RefreshXPromoNotification();
    }

    /// <summary>
    /// Set by the icon fetch callback in Set; null until the sprite arrives.
    /// </summary>
    public Sprite xPromoSprite;
    public static void RefreshXPromoNotification() {
        bool isLoaded = XPromo.instance.loaded;
    }
}
