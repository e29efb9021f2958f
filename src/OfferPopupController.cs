using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The pool of offer popups. Each offer has a tag, a popup and a condition; ShowAnOffer shows the
/// first offer, in the order they were added, whose condition holds and whose tag is not cooling
/// down. Offers that share a tag share one cooldown. The time a tag was last shown is kept in
/// PlayerPrefs, so a cooldown carries over a restart.
/// </summary>
public static class OfferPopupController
{
    const string PREFS_PREFIX = "offer.lastshown.";

    public class Offer
    {
        public string tag;
        public DraranorMessages.Popup popup;
        internal Func<bool> condition;
        internal int cooldownMinutes;
    }

    static readonly List<Offer> offers = new List<Offer>();

    /// <summary>
    /// cooldownMinutes: how long after showing an offer with this tag no offer with it shows again;
    /// 0 lets it show every time.
    /// </summary>
    public static void AddOffer(string tag, DraranorMessages.Popup popup, Func<bool> condition, int cooldownMinutes = 0)
    {
        offers.Add(new Offer { tag = tag, popup = popup, condition = condition, cooldownMinutes = cooldownMinutes });
    }

    /// <summary>
    /// Returns false, showing nothing, when no offer is due.
    /// </summary>
    public static bool ShowAnOffer(Action<Offer> show)
    {
        DateTime now = DateTime.UtcNow;
        foreach (Offer offer in offers)
        {
            if (IsCoolingDown(offer, now) || !offer.condition())
            {
                continue;
            }
            PlayerPrefs.SetString(PREFS_PREFIX + offer.tag, now.Ticks.ToString(CultureInfo.InvariantCulture));
            show(offer);
            return true;
        }
        return false;
    }

    static bool IsCoolingDown(Offer offer, DateTime now)
    {
        if (offer.cooldownMinutes <= 0)
        {
            return false;
        }
        long shownTicks;
        string shown = PlayerPrefs.GetString(PREFS_PREFIX + offer.tag, string.Empty);
        if (!long.TryParse(shown, NumberStyles.Integer, CultureInfo.InvariantCulture, out shownTicks))
        {
            return false;
        }
        return now < new DateTime(shownTicks, DateTimeKind.Utc).AddMinutes(offer.cooldownMinutes);
    }
}
