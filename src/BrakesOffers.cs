/*
 * Builds and shows monetisation offer popups: seasonal packs, powerup packs, rewarded-ad powerups,
 * coins and distance, and ad removal. Setup registers each popup with OfferPopupController
 * together with a condition delegate built from coin totals, travelled distance and mission stats.
 * ShowAnOffer stores the host dialog and UI callbacks in static fields, which the later button, ad
 * and store callbacks all read, so it must run before any offer button can be pressed. Purchases
 * go through StartTransaction, and the flow ends either in OnTransactionUpdate or in a 10-second
 * real-time TimeOut. Both clear the shared transaction flags and unsubscribe from the store event.
 */
using System;
using System.Collections;
using UnityEngine;

public class BrakesOffers
{
    /// <summary>
    /// Travelled distance that separates small pack offers (below) from large pack offers (above).
    /// At exactly 1000, neither the small nor the large condition passes.
    /// </summary>
    private const float DISTANCE_PACK_THRESHOLD = 1000;
    /// <summary>
    /// Prefix joined to an image name to form an icon path, e.g. "armor" becomes
    /// "res:Common/Offers/Images/armor".
    /// </summary>
    private const string OFFERS_DIRECTORY = "res:Common/Offers/Images/";

    /// <summary>
    /// Set once a rewarded ad has doubled the run's distance. Nothing in this class resets it.
    /// </summary>
    public static bool haveDoubledDistance = false;
    public static Action<bool> EnableInteraction;
    /// <summary>
    /// True while a rewarded ad or store purchase started from a popup is pending. The ad result
    /// callbacks, OnTransactionUpdate and TimeOut set it back to false.
    /// </summary>
    public static bool popupRewardOfferQueued = false;
    static DynamicDialog popupDialog;
    static Action<string, bool> OnFeedback;
    /// <summary>
    /// Read by ShowOffer's close callback so the store event subscription stays alive while a
    /// purchase started from the popup is still running.
    /// </summary>
    static bool isTransacting = false;
    /// <summary>
    /// Armed by TimeOut and cleared by OnTransactionUpdate. This lets a finished transaction stop
    /// the pending timeout from resetting state a second time.
    /// </summary>
    static bool timeout = false;

    /// <summary>
    /// Registers three tiers for one powerup: a free ad offer, a small pack and a large pack. Stat
    /// keys are built as "offer_&lt;statID&gt;_free/_small/_large", e.g. statID "armor" gives
    /// "offer_armor_small". RecordPurchase increments the same key when "fb.armor.1" is bought,
    /// which moves the player on to the next tier.
    /// </summary>
    static void AddPowerupOffers(string ID, string statID, string headerID, string freeMsgID, string paidMsgID, Action<string, int> onAdReward, Func<int> getCurrentPowerupsCount, string smlPackID, string lrgPackID, string img)
    {
        var getpwcount = getCurrentPowerupsCount;
        string statFreeID = "offer_" + statID + "_free";
        string statSmallID = "offer_" + statID + "_small";
        string statLargeID = "offer_" + statID + "_large";

        var popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall." + headerID;
        popup.body = "t9n:offerwall." + freeMsgID + ".desc";
        popup.icon = new DraranorMessages.ImageInfo(OFFERS_DIRECTORY + img);
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo(new DraranorMessages.ImageInfo("res:Common/Offers/Images/ad"),
            delegate {
                ShowPopupRewardAd(onAdReward, "Home_Screen", "Seconds", 20);
                IncrementStat(statFreeID);
            })
        };
        // The free ad offer appears only while it has never been claimed (its stat is 0) and coins
        // are in the neutral range.
        var func = new Func<bool>(delegate { return GetStat(statFreeID) < 1 && ShouldAllowPowerupOffer(); });
        OfferPopupController.AddOffer(ID + ".free", popup, func);

        popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall." + headerID;
        popup.body = "t9n:offerwall." + paidMsgID + ".desc";
        popup.icon = new DraranorMessages.ImageInfo(OFFERS_DIRECTORY + img);
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo("t9n:startscreen.powerups.buy", delegate { StartTransaction(smlPackID); }),
            new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", delegate { GoToShop(); })
        };
        // Small pack: shown after the free offer or a small pack was taken, when the player holds
        // no units of this powerup and has travelled under 1000.
        func = new Func<bool>(delegate { return GetStat(statFreeID) + GetStat(statSmallID) > 0 && getpwcount() <= 0 && GameData.travelledDistance < DISTANCE_PACK_THRESHOLD && ShouldAllowPowerupOffer(); });
        OfferPopupController.AddOffer(ID + ".sml", popup, func, 0);

        popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall." + headerID;
        popup.body = "t9n:offerwall." + paidMsgID + ".desc";
        popup.icon = new DraranorMessages.ImageInfo(OFFERS_DIRECTORY + img);
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo("t9n:startscreen.powerups.buy", delegate { StartTransaction(lrgPackID); }),
            new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", delegate { GoToShop(); })
        };
        // Large pack: needs a previous small or large purchase, no units left, and distance
        // strictly over 1000.
        func = new Func<bool>(delegate { return GetStat(statSmallID) + GetStat(statLargeID) > 0 && getpwcount() <= 0 && GameData.travelledDistance > DISTANCE_PACK_THRESHOLD && ShouldAllowPowerupOffer(); });
        OfferPopupController.AddOffer(ID + ".lrg", popup, func, 0);
    }

    static bool MapComplete()
    {
        // The map counts as complete once total distance reaches the furthest distance in the
        // theme map database.
        return GameData.GetTravelledDistanceTotal() >= ThemeMapDatabase.instance.GetFurthestDistance();
    }

    /// <summary>
    /// Registers an offer that opens a pack screen. It is eligible only while its season (if one is
    /// given) is active and the pack still holds something the player lacks. A null or empty
    /// seasonID skips the season check.
    /// </summary>
    static void AddPackOffer(string headerTxt, string bodyTxt, string iconTxt, string packID, string analyticsTag, string seasonID = null)
    {
        var popup = new DraranorMessages.Popup();
        popup.head = headerTxt;
        popup.body = bodyTxt;
        popup.icon = new DraranorMessages.ImageInfo(OFFERS_DIRECTORY + iconTxt);
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo("t9n:popup.showme", delegate { ShowPack(packID); })
        };
        var func = new Func<bool>(delegate
        {
            if (!string.IsNullOrEmpty(seasonID) && !SeasonsBase.Get(seasonID).active)
            {
                return false;
            }
            // Each product ID is looked up as a costume first. Only when that index is negative is
            // it tried as a vehicle. One unavailable item is enough to show the offer. A pack
            // whose items are all available, or whose list is empty, returns false.
            var pack = PurchasePacks.GetPackFromPackProductID(packID);
            foreach (var pid in pack.productIDs)
            {
                int index = CostumeInfoSet.instance.GetIndex(pid);
                if (index >= 0)
                {
                    if (!GameData.GetCostumeAvailable(index))
                    {
                        return true;
                    }
                }
                else
                {
                    index = VehicleInfoSet.instance.GetIndex(pid);
                    if (index >= 0 && !GameData.GetVehicleAvailable(index)) 
                    {
                        return true;
                    }
                }
            }
            return false;
        });
        OfferPopupController.AddOffer(analyticsTag, popup, func, 240);
    }

    public static void Setup()
    {
        AddPackOffer("t9n:offerwall.christmaspack", "t9n:offerwall.christmaspack.desc", "christmas", "pack.christmas3", "christmaspack", "Christmas");
        AddPackOffer("t9n:offerwall.easterpack", "t9n:offerwall.easterpack.desc", "easter", "pack.easter1", "easterpack", "Easter");

        // The four powerup offer sets. Their stat IDs must match the keys used by RecordPurchase
        // and the megapack condition below.
        AddPowerupOffers("boostwithlives", "armor", "boostwithlives", "boostwithlives", "boostwithlives", OnArmorAdResult, GameData.GetTotalArmorCount, "fb.armor.1", "fb.armor.2", "armor");
        AddPowerupOffers("shield", "shield", "shield.1", "shield.1", "shield.2", OnShieldAdResult, GameData.GetTotalShieldCount, "fb.shield.1", "fb.shield.2", "shield");
        AddPowerupOffers("lmgs", "lmg", "lmgs.1", "lmgs.1", "lmgs.2", OnLMGAdResult, GameData.GetTotalLMGCount, "fb.mguns.1", "fb.mguns.2", "lmg");
        AddPowerupOffers("missiles", "missiles", "missiles.1", "missiles.1", "missiles.2", OnMissileAdResult, GameData.GetTotalRocketCount, "fb.rockets.1", "fb.rockets.2", "missile");

        var popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall.powerups.pack.1";
        popup.body = "t9n:offerwall.powerups.pack.1.desc";
        popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/megapack");
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo("t9n:startscreen.powerups.buy", delegate { StartTransaction("fb.multipickup.1"); }),
            new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", delegate { GoToShop(); })
        };
        // Megapack small: at least two of the four free powerup ads were claimed, all four powerup
        // counts total zero, and distance is under 1000. For example, having claimed the armor and
        // shield ads gives 1 + 1 = 2.
        var func = new Func<bool>(delegate { return GetStat("offer_armor_free") + GetStat("offer_shield_free") + GetStat("offer_lmg_free") + GetStat("offer_missiles_free") >= 2
            && GameData.GetTotalArmorCount() + GameData.GetTotalShieldCount() + GameData.GetTotalLMGCount() + GameData.GetTotalRocketCount() <= 0 && GameData.travelledDistance < DISTANCE_PACK_THRESHOLD && ShouldAllowPowerupOffer(); });
        OfferPopupController.AddOffer("powerups.pack.sml", popup, func);

        popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall.powerups.pack.1";
        popup.body = "t9n:offerwall.powerups.pack.1.desc";
        popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/megapack");
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo("t9n:startscreen.powerups.buy", delegate { StartTransaction("fb.multipickup.3"); }),
            new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", delegate { GoToShop(); })
        };
        // Megapack large is offered only after a megapack was already bought, which RecordPurchase
        // records under these keys.
        func = new Func<bool>(delegate { return GetStat("offer_megapack_small") + GetStat("offer_megapack_large") > 0 &&
                GameData.GetTotalArmorCount() + GameData.GetTotalShieldCount() + GameData.GetTotalLMGCount() + GameData.GetTotalRocketCount() <= 0 && GameData.travelledDistance > DISTANCE_PACK_THRESHOLD && ShouldAllowPowerupOffer(); });
        OfferPopupController.AddOffer("powerups.pack.lrg", popup, func);

        popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall.reward.doublemiles.1";
        popup.body = "t9n:offerwall.reward.doublemiles.1.desc";
        popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/miles");
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo(new DraranorMessages.ImageInfo("res:Common/Offers/Images/ad"), delegate { ShowPopupRewardAd(OnDistanceAdResult, "distance_reward", "distance_reward", 1); })
        };
        // Double-miles ad offer: the map is not finished, distance is over 1000, and the
        // "offer_faily_mile_club" stat is positive.
        func = new Func<bool>(delegate { return !MapComplete() && GameData.travelledDistance > DISTANCE_PACK_THRESHOLD && GetStat("offer_faily_mile_club") > 0; });
        OfferPopupController.AddOffer("doublemiles", popup, func);

        // One offer per tier step. The body formats the next tier's threshold, so with four
        // thresholds, tiers 0 to 2 show thresholds[1] to thresholds[3]. Tier 0 gets a different
        // header.
        var thresholds = ShopItemDataSet.instance.flyerMileTiers;
        for (int i = 0; i < thresholds.Length - 1; i++)
        {
            // A per-iteration copy is needed because a C# for-loop variable is shared across
            // iterations. Without it, every button delegate would see the final value of i.
            int tier = i;
            popup = new DraranorMessages.Popup();
            popup.head = tier == 0 ? "t9n:offerwall.milesclub.2" : "t9n:offerwall.milesclub.1";
            var strs = new string[] { "fb.distance.1", "fb.distance.2", "fb.distance.3", "fb.distance.6", "fb.distance.7" };
            popup.body = Translation.Format(strs[tier], thresholds[tier + 1]);
            popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/miles");
            popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
            {
                new DraranorMessages.Popup.ButtonInfo("t9n:popup.sure", delegate { StartTransaction(strs[tier]); }),
                new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", delegate { GoToShop(); })
            };
            func = new Func<bool>(delegate { return false; });
            OfferPopupController.AddOffer("failymilesclub." + (tier + 1), popup, func);
        }

        popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall.removeads.1";
        popup.body = "t9n:offerwall.removeads.1.desc";
        popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/noads");
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo("t9n:popup.sure", delegate { StartTransaction("rider.removeads"); })
        };
        // Ad removal is offered until it has been paid for, and only while coins are outside the
        // prize, poor and rich ranges.
        func = new Func<bool>(delegate { return !GameData.HasPaidToRemoveAds() && ShouldAllowPowerupOffer(); });
        OfferPopupController.AddOffer("removeads", popup, func, 240);

        // The popup is kept in a local so the condition can rewrite its body with the current ad
        // reward each time it is checked.
        var closeToPopup = popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall.getcoins.1";
        popup.body = "t9n:offerwall.getcoins.1.desc";
        popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/coins");
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo(new DraranorMessages.ImageInfo("res:Common/Offers/Images/ad"),
                delegate { ShowPopupRewardAd(OnCoinAdPrizeResult, "CarPrizeReward", "Credits", 40); })
        };
        func = new Func<bool>(delegate
        {
            var flag = InPrizeRange();
            if (flag)
            {
                // The body is refreshed only when the offer qualifies, so the text shows the
                // reward amount that AdMediation reports at that moment.
                closeToPopup.body = Translation.Format("offerwall.getcoins.1.desc", AdMediation.GetRewardAmount("CarPrizeReward", 40));
            }
            return flag;
        });
        OfferPopupController.AddOffer("getcoins", popup, func);

        var poorGuyPopup = popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall.getcoins.2";
        popup.body = "t9n:offerwall.getcoins.2.desc";
        popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/premium");
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo(new DraranorMessages.ImageInfo("res:Common/Offers/Images/ad"),
                delegate { ShowPopupRewardAd(OnCoinAdPoorResult, "LowFundsReward", "Credits", 40); })
        };
        // Same pattern as the prize offer: shown when coins are below 40, with the body updated to
        // the LowFundsReward amount.
        func = new Func<bool>(delegate { var flag = PoorRange(); if (flag) { poorGuyPopup.body = Translation.Format("offerwall.getcoins.2.desc", AdMediation.GetRewardAmount("LowFundsReward", 40)); } return flag; });
        OfferPopupController.AddOffer("getcoins", popup, func);

        popup = new DraranorMessages.Popup();
        popup.head = "t9n:offerwall.spendcoins.1";
        popup.body = "t9n:offerwall.spendcoins.1.desc";
        popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/coins");
        popup.buttons = new DraranorMessages.Popup.ButtonInfo[]
        {
            new DraranorMessages.Popup.ButtonInfo("t9n:prizescreen.wincar", delegate
            {
                // Opens the prize screen after a 0.1-second delay rather than directly from the
                // button callback.
                Global.After(new WaitForSeconds(0.1f), () => HUDManager.instance.GoToScreen(HUDManager.Screen.Prize));
            })
        };
        // Offered when the player holds more than 1000 coins and at least one prize car or costume
        // is still eligible.
        func = new Func<bool>(delegate { return RichRange() && PrizesLeft(); });
        OfferPopupController.AddOffer("spendcoins", popup, func);
    }

    static bool ShouldAllowPowerupOffer()
    {
        // Powerup and ad-removal offers need coins from 40 to 1000 inclusive that are also not
        // within one ad reward of 200. This keeps them apart from the coin-related offers.
        return !InPrizeRange() && !PoorRange() && !RichRange();
    }

    static bool InPrizeRange()
    {
        // True when one ad would carry the player to 200 coins without them already having it.
        // With a reward of 40, 170 coins qualifies (210 ≥ 200) but 150 does not (190).
        return GameData.GetTotalCoinCount() + GetAdReward() >= 200 && GameData.GetTotalCoinCount() < 200;
    }

    static int GetAdReward()
    {
        return AdMediation.GetRewardAmount("CarPrizeReward", 40);
    }

    static bool PoorRange()
    {
        return GameData.GetTotalCoinCount() < 40;
    }

    static bool RichRange()
    {
        return GameData.GetTotalCoinCount() > 1000;
    }

    static bool PrizesLeft()
    {
        return GameData.GetEligiblePrizeCars().Length > 0 || GameData.GetEligiblePrizeCostumes().Length > 0;
    }

    /// <summary>
    /// Stores the caller's dialog and callbacks in the static fields before any offer is shown.
    /// EnableInteraction is invoked later without a null check, so it must be non-null.
    /// </summary>
    public static bool ShowAnOffer(DynamicDialog popupDialog, Action<string, bool> OnFeedback, Action<bool> EnableInteraction)
    {
        BrakesOffers.EnableInteraction = EnableInteraction;
        BrakesOffers.popupDialog = popupDialog;
        BrakesOffers.OnFeedback = OnFeedback;
        return OfferPopupController.ShowAnOffer(ShowOffer);
    }

    /// <summary>
    /// Only acts when a rewarded video is available: it mutes the game, starts the ad and marks an
    /// offer as queued. OnAdClosed unmutes, and the reward callback clears the queued flag.
    /// Otherwise it returns false and changes nothing.
    /// </summary>
    static bool ShowPopupRewardAd(Action<string, int> onReward, string placement, string reward, int count)
    {
        if (AdMediation.IsRewardedVideoAvailable())
        {
            EnableInteraction(true);
            GameManager.MuteGame();

            AdMediation.ShowRewardedVideo(onReward, OnAdClosed, placement, reward, count);
            popupRewardOfferQueued = true;

            return true;
        }
        return false;
    }

    static void ShowPack(string product)
    {
        // The pack handler may be unset, so it is checked before use after the 0.1-second delay.
        Global.After(new WaitForSeconds(0.1f), () => { if (AllPacksScreen.handleOpenPack != null) AllPacksScreen.handleOpenPack(product); });
    }

    static void OnShieldAdResult(string rewardName, int rewardAmount)
    {
        OnPowerupAdResult(Vehicle.Ability.Shield, rewardAmount);
    }

    static void OnArmorAdResult(string rewardName, int rewardAmount)
    {
        OnPowerupAdResult(Vehicle.Ability.Armor, rewardAmount);
    }

    static void OnMissileAdResult(string rewardName, int rewardAmount)
    {
        OnPowerupAdResult(Vehicle.Ability.Missiles, rewardAmount);
    }

    static void OnLMGAdResult(string rewardName, int rewardAmount)
    {
        OnPowerupAdResult(Vehicle.Ability.LMG, rewardAmount);
    }

    /// <summary>
    /// The queued flag is cleared and interaction is re-enabled even when the reward is zero. Only
    /// a positive reward grants anything. rewardAmount is passed straight to SetAdDuration for the
    /// chosen ability.
    /// </summary>
    static void OnPowerupAdResult(Vehicle.Ability ability, int rewardAmount)
    {
        EnableInteraction(true);
        popupRewardOfferQueued = false;
        if (rewardAmount > 0)
        {
            GameManager.DelayInterstitialAd();

            GameManager.instance.playerVehicle.abilityManager.SetAdDuration(ability, rewardAmount);

            string feedbackStr = string.Empty;
            string analyticsStr = string.Empty;
            switch (ability)
            {
                case Vehicle.Ability.Armor:
                    {
                        feedbackStr = "gameoverscreen.armorready";
                        analyticsStr = "Armor";
                        break;
                    }
                case Vehicle.Ability.Shield:
                    {
                        feedbackStr = "gameoverscreen.shieldready";
                        analyticsStr = "Shield";
                        break;
                    }
                case Vehicle.Ability.Missiles:
                    {
                        feedbackStr = "gameoverscreen.missilesready";
                        analyticsStr = "Missile";
                        break;
                    }
                case Vehicle.Ability.LMG:
                    {
                        feedbackStr = "gameoverscreen.lmgready";
                        analyticsStr = "LMG";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            GiveFeedback(feedbackStr, true);

            // The analytics source joins a prefix with the ability name, e.g. "RVLowDistArmor".
            Analytics.GainResource("Powerup", 1, "RewardVideo", "RVLowDist" + analyticsStr);
        }
    }

    static void OnCoinAdPrizeResult(string rewardName, int rewardAmount)
    {
        OnCoinAdResult("RVCoinsToPrizeSpin", rewardName, rewardAmount);
    }

    static void OnCoinAdPoorResult(string rewardName, int rewardAmount)
    {
        OnCoinAdResult("RVCoinsLow", rewardName, rewardAmount);
    }

    /// <summary>
    /// Shared by the prize and low-funds coin ads. Only resourceID differs, and it tags the
    /// analytics event.
    /// </summary>
    static void OnCoinAdResult(string resourceID, string rewardName, int rewardAmount)
    {
        EnableInteraction(true);
        popupRewardOfferQueued = false;
        if (rewardAmount > 0)
        {
            GameManager.DelayInterstitialAd();

            GameData.AddCoinsByAd(rewardAmount);
            CoinBlinger.instance.SpawnBling(Vector3.zero, rewardAmount);

            // Uses the same 200 boundary as InPrizeRange. For example, 170 coins plus a 40 reward
            // gives 210, so the screen fades to the prize screen.
            if (GameData.GetTotalCoinCount() >= 200)
            {
                Fader.instance.FadeOut(0.1f, false, delegate
                {
                    Fader.instance.FadeIn(0.1f);
                    HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
                });
            }

            Analytics.GainResource("Coins", rewardAmount, "RewardVideo", resourceID);
        }
    }

    /// <summary>
    /// Doubles the run's distance by adding the current travelled distance again, e.g. 1500 adds
    /// 1500. It also grants a fixed 25 coins and saves, all only when the reward is positive.
    /// </summary>
    static void OnDistanceAdResult(string rewardName, int rewardAmount)
    {
        EnableInteraction(true);
        popupRewardOfferQueued = false;
        if (rewardAmount > 0)
        {
            GameManager.DelayInterstitialAd();
            float newDistance = GameData.travelledDistance;
            GameData.AddDistanceFromAds(newDistance);
            haveDoubledDistance = true;
            int newCoin = 25;
            GameData.AddCoinsByAd(newCoin);
            GameData.Save(false);
            CoinBlinger.instance.SpawnBling(new Vector3(0f, 0f, 0f), newCoin);

            GiveFeedback("common.distancedoubled", true);

            Analytics.GainResource("Coins", newCoin, "RewardVideo", "RVDistanceDouble");
            Analytics.GainResource("Distance", (int)newDistance, "RewardVideo", "RVDistanceDouble");
        }
    }

    static void OnAdClosed()
    {
        GameManager.UnmuteGame();
    }

    /// <summary>
    /// Subscribes to store updates before showing the popup so a purchase started from one of its
    /// buttons is heard.
    /// </summary>
    static void ShowOffer(OfferPopupController.Offer offer)
    {
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
        DateTime popupCreated = DateTime.UtcNow;
        popupDialog.Show(offer.popup, (int index) => {
            if (!isTransacting)
            {
                // Unsubscribes on close unless a purchase is running. In that case
                // OnTransactionUpdate or TimeOut unsubscribes later.
                StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
            }
            // An index above 0 maps to the button at index-1, e.g. 1 is the first button. An index
            // of 0 or below is logged as "closed". The time open is logged in whole seconds,
            // truncated.
            Analytics.PopupOfferDismissed(offer.tag, index > 0 ? offer.popup.buttons[index - 1].label : "closed", index <= 0, (int)(DateTime.UtcNow - popupCreated).TotalSeconds);
        });
    }

    static int GetStat(string key)
    {
        long value = 0;
        // TryGetValue leaves value at 0 when the key is missing, so unknown stats read as 0. The
        // long is narrowed to int.
        MissionsSystem.Stats.TryGetValue(key, out value);
        return (int)value;
    }

    static void IncrementStat(string key, int value = 1)
    {
        BrakesMissions.AddStat(key);
    }

    /// <summary>
    /// Maps a purchased product ID to the offer stat that drives the pack tiers. IDs not listed
    /// here leave the key empty and record nothing.
    /// </summary>
    public static void RecordPurchase(string product_id)
    {
        string key = string.Empty;
        if (DraranorString.Compare(product_id, "fb.armor.1"))
        {
            key = "offer_armor_small";
        }
        else if (DraranorString.Compare(product_id, "fb.armor.2"))
        {
            key = "offer_armor_large";
        }
        else if (DraranorString.Compare(product_id, "fb.mguns.1"))
        {
            key = "offer_lmg_small";
        }
        else if (DraranorString.Compare(product_id, "fb.mguns.2"))
        {
            key = "offer_lmg_large";
        }
        else if (DraranorString.Compare(product_id, "fb.rockets.1"))
        {
            key = "offer_missiles_small";
        }
        else if (DraranorString.Compare(product_id, "fb.rockets.2"))
        {
            key = "offer_missiles_large";
        }
        else if (DraranorString.Compare(product_id, "fb.shield.1"))
        {
            key = "offer_shield_small";
        }
        else if (DraranorString.Compare(product_id, "fb.shield.2"))
        {
            key = "offer_shield_large";
        }
        else if (DraranorString.Compare(product_id, "fb.multipickup.1"))
        {
            key = "offer_megapack_small";
        }
        else if (DraranorString.Compare(product_id, "fb.multipickup.3"))
        {
            key = "offer_megapack_large";
        }
        if (!string.IsNullOrEmpty(key))
        {
            IncrementStat(key);
        }
    }

    /// <summary>
    /// Marks a purchase as running and arms a 10-second realtime timeout before asking the store
    /// for payment. The timeout is what releases the state if no store update arrives.
    /// </summary>
    static void StartTransaction(string product_id)
    {
        isTransacting = true;
        EnableInteraction(true);
        Global.instance.StartCoroutine(TimeOut());
        StoreManager.RequestProductPayment(product_id);
        popupRewardOfferQueued = true;
    }

    static void GoToShop()
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the shop opens after 0.1 real seconds
        // even if the game is paused.
        Global.After(new WaitForSecondsRealtime(0.1f), () => HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop));
    }

    /// <summary>
    /// After 10 real seconds, resets the transaction state and drops the store subscription, unless
    /// OnTransactionUpdate has cleared timeout first.
    /// </summary>
    static IEnumerator TimeOut()
    {
        timeout = true;
        yield return new WaitForSecondsRealtime(10);
        if (timeout)
        {
            isTransacting = false;
            EnableInteraction(true);
            popupRewardOfferQueued = false;
            StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
        }
    }

    static void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        // Purchasing is an interim state. It shows a message and keeps the subscription and
        // timeout alive.
        if (state == StoreManager.SKPaymentTransactionState.Purchasing)
        {
            GiveFeedback("iap.purchasing");
            return;
        }
        // Every other state ends the transaction. Clearing timeout here makes the pending TimeOut
        // coroutine do nothing when it wakes.
        isTransacting = false;
        EnableInteraction(true);
        timeout = false;
        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
        popupRewardOfferQueued = false;
        if (state == StoreManager.SKPaymentTransactionState.Deferred)
        {
            // Do nothing, store manager dealing with this.
            return;
        }
        if (state == StoreManager.SKPaymentTransactionState.Purchased)
        {
            GiveFeedback("iap.purchasesuccessful", true);
            return;
        }
        if (state == StoreManager.SKPaymentTransactionState.Failed)
        {
            GiveFeedback("iap.transactionfailed", true);
            return;
        }
        if (state == StoreManager.SKPaymentTransactionState.Canceled)
        {
            return;
        }
    }

    /// <summary>
    /// Translates the key and passes it to the host callback set in ShowAnOffer. Nothing is shown
    /// if no callback was stored.
    /// </summary>
    static void GiveFeedback(string str, bool timed = false)
    {
        if (OnFeedback != null) OnFeedback(Translation.Get(str), timed);
    }
}
