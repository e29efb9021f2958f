/*
 * A popup for equipping powerups. Setup, run once through Show, builds one PowerupDisplay per
 * powerupList entry from the child of Panel/Items named after that ability. It binds each row's
 * Use button to EquipPowerup and its Shop button to opening the IAP shop at a matching product.
 * OnEnable locks the world map and fills every row with its count. Exit reports which powerups
 * were equipped, fires onClose, and plays the panel and dimmer tweens in reverse, deactivating the
 * object once the panel tween stops.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class PowerupSelectPopup : MonoBehaviour
{
    /// <summary>
    /// This order sets the row order, the index used by equipped and powerups, and the product id
    /// paired with each row in Setup.
    /// </summary>
    public static Vehicle.Ability[] powerupList = new Vehicle.Ability[] { Vehicle.Ability.LMG, Vehicle.Ability.Missiles, Vehicle.Ability.Shield, Vehicle.Ability.Armor };

    public event Action onClose = null;

    bool setup = false;

    GameObject obj;
    TweenScale tweenScale;
    TweenColor dimmer;
    PowerupDisplay[] powerups;
    bool[] equipped;

    /// <summary>
    /// One row of the popup. stateObjs are the children of Options, and a state index chooses which
    /// of them is shown.
    /// </summary>
    struct PowerupDisplay
    {
        GameObject[] stateObjs;
        Text countLabel;

        Action onEquip;
        Vehicle.Ability type;

        public PowerupDisplay(Transform root, Vehicle.Ability type, Action onEquip, Action onShop)
        {
            stateObjs = root.Find("Options").gameObject.GetChildren(true);
            countLabel = root.Get<Text>("Icon/Count/Text");

            this.type = type;
            this.onEquip = onEquip;

            root.Get<Button>("Options/Use").Set(OnEquip);
            root.Get<Button>("Options/Shop").Set(() => { onShop(); });
        }

        public void Fill(int count)
        {
            // State 2 when the ability is IAP-ready, 0 when the count is zero or less, and 1
            // otherwise. For example, count 3 and not ready gives 1.
            int state = GameManager.instance.playerVehicle.abilityManager.IsIAPReady(type) ? 2 : count <= 0 ? 0 : 1;

            stateObjs.EnableOnly(state);
            countLabel.Set("x" + count);
        }

        void OnEquip()
        {
            onEquip();
            stateObjs.EnableOnly(2);
        }
    }

    void Setup()
    {
        if (setup)
        {
            return;
        }

        obj = gameObject;

        equipped = new bool[powerupList.Length];
        powerups = new PowerupDisplay[powerupList.Length];

        Transform panel = transform.Find("Panel"), items = panel.Find("Items");

        // Product ids in the same order as powerupList; the Shop button of row i stores itemIds[i]
        // in IAPShopScreen.openToProduct before switching screens.
        var itemIds = new string[]
        {
            "fb.mguns.2", "fb.rockets.1", "fb.shield.1", "fb.armor.1"
        };

        for (int i = 0; i < powerups.Length; i++)
        {
            // A copy of the loop index, so each lambda keeps its own row number instead of the
            // final value of i.
            var it = i;

            powerups[i] = new PowerupDisplay(items.Find(powerupList[i].ToString()), powerupList[i],
                () =>
                {
                    EquipPowerup(it);
                },
                () =>
                {
                    IAPShopScreen.openToProduct = itemIds[it];
                    
                    // Fades out over 0.1 seconds, then fades back in and switches to the IAP shop
                    // screen.
                    Fader.instance.FadeOut(0.1f, false, () => 
                    {
                        Fader.instance.FadeIn(0.1f, false);
                        HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop);
                    });
                });
        }

        transform.Get<Button>("Panel/Done").Set(Exit);

        tweenScale = transform.Get<TweenScale>("Panel");
        dimmer = transform.Get<TweenColor>("Dimmer");

        setup = true;
    }

    public void Show()
    {
        Setup();

        gameObject.SetActive(true);
    }

    void OnEnable()
    {
        // Relies on Setup having created powerups, which Show does before activating the object.
        if (WorldMap.onLockedState != null)
        {
            WorldMap.onLockedState(true);
        }

        for (int i = 0; i < powerups.Length; i++)
        {
            powerups[i].Fill(GetPowerupTotal(i));
        }
    }

    void OnDisable()
    {
        if (WorldMap.onLockedState != null)
        {
            WorldMap.onLockedState(false);
        }
    }

    int GetPowerupTotal(int index)
    {
        // Stays -1 for an ability that has no case below.
        int count = -1;
        Vehicle.Ability ability = powerupList[index];

        switch (ability)
        {
            case Vehicle.Ability.Armor:
                count = GameData.GetTotalArmorCount();
                break;
            case Vehicle.Ability.Shield:
                count = GameData.GetTotalShieldCount();
                break;
            case Vehicle.Ability.LMG:
                count = GameData.GetTotalLMGCount();
                break;
            case Vehicle.Ability.Missiles:
                count = GameData.GetTotalRocketCount();
                break;
        }

        // An IAP-ready ability counts one fewer, so 3 owned and ready gives 2.
        if (GameManager.instance.playerVehicle.abilityManager.IsIAPReady(ability))
        {
            count--;
        }

        return count;
    }

    void EquipPowerup(int index)
    {
        int count = GetPowerupTotal(index);

        // Returns without any change when none are left.
        if (count <= 0)
        {
            return;
        }

        GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(powerupList[index]);
        // The row shows one fewer than the total just read, so a total of 2 shows x1.
        powerups[index].Fill(count - 1);

        equipped[index] = true;
    }

    public void Exit()
    {
        if (equipped != null)
        {
            // The names of equipped abilities are joined without a separator, so LMG and Shield
            // give "LMGShield", and the string is empty when none were equipped. The flags are
            // reset for the next opening.
            string used = string.Empty;

            for (int i = 0; i < equipped.Length; i++)
            {
                if (equipped[i])
                {
                    used += powerupList[i];
                }
                equipped[i] = false;
            }

            Analytics.PowerupMenu(used);
        }

        if (onClose != null)
        {
            onClose();
        }

        Action onEnd = null;

        // onEnd is declared before it is assigned so it can unsubscribe itself. It runs once when
        // the panel tween stops, and deactivating the object then triggers OnDisable, which
        // unlocks the world map.
        onEnd = () =>
        {
            gameObject.SetActive(false);

            tweenScale.onTweenStop -= onEnd;
        };

        tweenScale.onTweenStop += onEnd;

        tweenScale.ReverseAndPlay();
        dimmer.ReverseAndPlay();
    }
}
