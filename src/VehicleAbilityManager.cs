/*
 * Tracks the player vehicle's five power-ups: four timed abilities plus an armor that counts
 * points instead of time. Abilities granted by the vehicle itself, by rewarded ads or by purchased
 * items can be queued here so they fire together later. Awake builds the ability list from
 * cloud-tuned durations, and Start doubles any ability matched by an available special vehicle.
 * SetupAbilities then fills the per-run queue, and UseStoredAbilities activates it once the game
 * has started, while Update ticks active timers each frame. The ad and purchase arrays are static,
 * so their values outlive any one vehicle instance.
 */
using UnityEngine;
using System;

public class VehicleAbilityManager : MonoBehaviour {

    /// <summary>
    /// Raised with true when an ability turns on or gains armor, and with false when it ends or
    /// loses an armor point. It is null-checked before every call, so having no listener is fine.
    /// </summary>
    public static Action<Vehicle.Ability, bool> onPickupStatusChanged;
    /// <summary>
    /// Raised only with true, when StoreAbility queues an ability; clearing or using a queued one
    /// raises nothing here.
    /// </summary>
    public static Action<Vehicle.Ability, bool> onStoredPickupStatusChanged;

    /// <summary>
    /// Indexed by (int)Vehicle.Ability throughout, with index 2 treated as armor and cast to
    /// ArmorAbility, so the order built in Awake must match the enum values.
    /// </summary>
    private VehicleAbility[] abilities;
    /// <summary>
    /// Per-run queue of durations keyed by ability index; a value above zero means the ability is
    /// waiting for UseStoredAbilities.
    /// </summary>
    private float[] storedAbilityDuration = new float[5];

    // AD
    private static float[] adDurationsRemaining = new float[5];
    // IAP Items
    private static float[] iapItemTimes = new float[5];
    
    /// <summary>
    /// Timed ability: Activate starts a countdown of duration seconds, and the manager's Update
    /// ticks it only while active. Once the countdown reaches zero, the next tick calls Deactivate,
    /// which raises the event and restores the defaults.
    /// </summary>
    public class VehicleAbility {

        public bool active = false;
        public Vehicle.Ability type;
        public float defaultDuration;
        public float duration;
        /// <summary>
        /// Seconds left; it starts at zero and is set from duration on each Activate.
        /// </summary>
        private float currentDuration;

        public VehicleAbility(Vehicle.Ability t, float d) {
            type = t;
            defaultDuration = duration = d;
        }

        public virtual void Update() {
            // Checked before subtracting, so the ability stays active for one more tick after
            // reaching zero and is deactivated on the following frame.
            if (currentDuration <= 0f) {
                Deactivate();
                return;
            }
            // Hourglass counts down on unscaled time so that changes to Time.timeScale don't
            // stretch its own timer; the others follow scaled time.
            currentDuration -= type == Vehicle.Ability.Hourglass ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        public float NormalizedTimeRemaining() {
            // Fraction for UI bars, e.g. 3.75 s left of 7.5 s gives 0.5; it divides by the current
            // duration, which ActivateAdRewardAbility or ActivateForReplay may have changed.
            return currentDuration / duration;
        }

        public virtual void DoublePower() {
            // Doubles relative to defaultDuration, so calling it twice still yields 2x, e.g. 7.5
            // becomes 15.
            duration = defaultDuration * 2.0f;
        }

        public virtual bool HasDoublePower() {
            // True whenever duration differs from its default, which includes a reward or replay
            // duration set by the activate methods until Reset restores it.
            return duration != defaultDuration;
        }

        public virtual void Activate() {
            // The timer is refreshed even if the ability is already active, so picking it up again
            // restarts the full duration. The event fires only on the change from inactive to
            // active.
            currentDuration = duration;
            if (active) return;
            active = true;
            if (VehicleAbilityManager.onPickupStatusChanged != null) {
                VehicleAbilityManager.onPickupStatusChanged(type, true);
            }
        }

        /// <summary>
        /// Point-based initialisation; it does nothing here, and only ArmorAbility gives it
        /// meaning.
        /// </summary>
        public virtual void Activate(int init) {

        }

        public virtual void ActivateAdRewardAbility(float rewardDuration) {
            // Keeps the longer of the reward and the current duration, e.g. a 10 s reward over 7.5
            // s gives 10 s, while a 5 s reward leaves 7.5 s.
            duration = Mathf.Max(rewardDuration, duration);
            currentDuration = duration;
            Activate();
        }

        public virtual void ActivateForReplay(float ghostDuration) {
            // Takes the given duration exactly, shorter or longer, which is how queued and
            // replayed pickups reproduce their recorded length.
            duration = ghostDuration;
            currentDuration = duration;
            Activate();
        }

        public virtual void Deactivate() {
            if (VehicleAbilityManager.onPickupStatusChanged != null) {
                VehicleAbilityManager.onPickupStatusChanged(type, false);
            }
            Reset();
        }

        public virtual void Reset() {
            duration = defaultDuration;
            currentDuration = duration;
            active = false;
        }

        public float GetCurrentDuration() { return currentDuration; }

    }

    /// <summary>
    /// Armor counts hit points instead of time: each pickup adds points and each Deactivate (a hit)
    /// removes one. GameManager prop collisions stay off while any points remain.
    /// </summary>
    private class ArmorAbility : VehicleAbility {

        private int maxArmor;
        private int currentArmor = 0;
        private bool doubleArmor = false;
        private const float MAX_DECREMENT_RATE = 0.1f;
        private float lastHitTime;
        /// <summary>
        /// The point maximum is also passed as the base default duration, so defaultDuration equals
        /// maxArmor here, e.g. 3.
        /// </summary>
        public ArmorAbility(Vehicle.Ability t, int max) : base(t, max) {
            type = t;
            maxArmor = max;
        }

        /// <summary>
        /// Sets an exact point count, replacing rather than adding; collisions are switched off
        /// only on the first activation.
        /// </summary>
        public override void Activate(int startingArmor) {
            currentArmor = startingArmor;
            if (!active) GameManager.SetPropCollisionsEnabled(false);
            active = true;
            if (VehicleAbilityManager.onPickupStatusChanged != null) {
                VehicleAbilityManager.onPickupStatusChanged(type, true);
            }
        }

        public override void Activate() {
            // Returns early at 3 points, independent of maxArmor.
            if (currentArmor >= 3) return;
            if (!active) GameManager.SetPropCollisionsEnabled(false);
            active = true;
            // Double armor adds 2 per pickup before the clamp, e.g. 2 + 2 = 4 becomes 3 with a
            // maximum of 3.
            currentArmor += doubleArmor ? 2 : 1;
            currentArmor = Mathf.Min(currentArmor, maxArmor);
            if (VehicleAbilityManager.onPickupStatusChanged != null) {
                VehicleAbilityManager.onPickupStatusChanged(type, true);
            }
        }

        public override void ActivateForReplay(float ghostDuration) {
            // Replays record armor as a float point count, so 3.0 truncates back to 3 points.
            Activate((int)ghostDuration);
        }

        public override void Deactivate() {
            // Ignores hits when no points are left or when they come within 0.1 s of the last
            // counted hit, so a collision spanning several frames costs one point.
            if (currentArmor < 1 || Time.time - lastHitTime < MAX_DECREMENT_RATE) return;
            currentArmor--;
            lastHitTime = Time.time;
            if (currentArmor == 0) {
                active = false;
                GameManager.SetPropCollisionsEnabled(true);
            }
            // The false event fires for every lost point, not just the last one.
            if (VehicleAbilityManager.onPickupStatusChanged != null) {
                VehicleAbilityManager.onPickupStatusChanged(type, false);
            }
        }

        /// <summary>
        /// Drops all points at once and restores prop collisions without raising any event.
        /// </summary>
        public void Destroy() {
            if (!active) return;
            currentArmor = 0;
            active = false;
            GameManager.SetPropCollisionsEnabled(true);
        }

        public override void Update() { /* no need to do anything on tick */ }
        public override void DoublePower() { doubleArmor = true; }
        /// <summary>
        /// Unlike the base Reset, this leaves doubleArmor in place.
        /// </summary>
        public override void Reset() {
            currentArmor = 0;
            active = false;
        }

        public int CurrentPoints() {
            return currentArmor;
        }

        public override bool HasDoublePower() {
            return doubleArmor;
        }

    }

    /*
     * set up vehicle abilities
     */
    void Awake() {
        // Ghost vehicles get no abilities; disabling first keeps Start and Update from running
        // before the deferred Destroy removes the component.
        if (GetComponent<Vehicle>().bGhost) {
            enabled = false;
            Destroy(this);
            return;
        }

        // A cloud multiplier is applied to every timed duration, e.g. 7.5 s missiles with a scaler
        // of 2 last 15 s; armor's point cap is not scaled.
        float durationScaler = CloudSettings.GetFloat("powerups-duration-scaler", 1.0f);

        abilities = new VehicleAbility[] {
            new VehicleAbility(Vehicle.Ability.Missiles, CloudSettings.GetFloat("powerups-duration-missiles", 7.5f) * durationScaler),
            new VehicleAbility(Vehicle.Ability.Shield, CloudSettings.GetFloat("powerups-duration-shield", 7.5f) * durationScaler),
            new ArmorAbility(Vehicle.Ability.Armor, CloudSettings.GetInt("powerups-max-armor", 3)),
            new VehicleAbility(Vehicle.Ability.LMG, CloudSettings.GetFloat("powerups-duration-lmg", 5f) * durationScaler),
            new VehicleAbility(Vehicle.Ability.Hourglass, CloudSettings.GetFloat("powerups-duration-slow-time", 6f) * durationScaler)
        };

    }

    void Start() {
        VehicleInfo[] data = VehicleInfoSet.instance.data;
        // Vehicles that have a special ability and are available in the saved data. Each of them
        // doubles its ability here, regardless of which vehicle carries this manager.
        VehicleInfo[] doubleUpVehicles = Array.FindAll(data, hasAvailableSpecialAbility);
        if (doubleUpVehicles.Length == 0) return;
        foreach (VehicleAbility ability in abilities) {
            if (Array.Exists(doubleUpVehicles, delegate (VehicleInfo vehicle) {
                return (vehicle.specialAbility == ability.type);
            })) {
                ability.DoublePower();
            }
        }
    }

    public void SetupAbilities() {
        // Queued abilities from any earlier run are dropped first; during a replay the method
        // stops right after that.
        ClearStoredAbilties();

        if (BrakesReplayManager.PlayingReplay()) {
            return;
        }

        // Armor's duration field holds points per pickup here, 2 with double armor and 1
        // otherwise, and it is what GetAbilityDuration returns for armor.
        if (abilities[(int)Vehicle.Ability.Armor].HasDoublePower()) {
            abilities[(int)Vehicle.Ability.Armor].duration = 2;
        } else {
            abilities[(int)Vehicle.Ability.Armor].duration = 1;
        }


        // Only non-negative values are handled below, so the ability value maps straight onto an
        // array index.
        int vehicleAbility = (int)VehicleInfoSet.instance.data[GameData.GetVehicle()].specialAbility;

        // 车辆自带技能
        if (vehicleAbility >= 0) {
            switch (vehicleAbility)
            {
                case ((int)(Vehicle.Ability.Armor)): // 装甲
                    // Armor is applied at once with 3 points and logged for the replay as 3.0,
                    // which ActivateForReplay turns back into 3 points.
                    abilities[vehicleAbility].Activate(3);
                    BrakesReplayManager.instance.AddClaimedPickupToCurrent(
                        PickupManager.PickupTypebyVehicleAbility((Vehicle.Ability)vehicleAbility), 3.0f);
                    BrakesMissions.UseAbility(Vehicle.Ability.Armor);
                    break;
                // 激活导弹、护盾、机枪时，需要手动触发道具使用

                default:
                    // Timed abilities are only queued, with their current and possibly doubled
                    // duration, and fire later through UseStoredAbilities.
                    StoreAbility(vehicleAbility, abilities[vehicleAbility].duration );
                    break;

            }
        }


        
        
        // 处理通过广告弹窗获得的技能道具
        for (int i = 0; i < adDurationsRemaining.Length; i++)
        {
            // An ability that is already queued, e.g. the vehicle's own, takes precedence; the ad
            // reward is then left untouched for a later run.
            if (adDurationsRemaining[i] > 0 && !HasStoredAbility(i))
            {
                if (i == 2)
                {
                    // 激活盔甲时
                    abilities[i].Activate(3);
                    BrakesMissions.UseAbility(Vehicle.Ability.Armor);
                    BrakesReplayManager.instance.AddClaimedPickupToCurrent(
                        PickupManager.PickupTypebyVehicleAbility((Vehicle.Ability)i), 3.0f);
                    // The reward is consumed as soon as it is applied or queued.
                    adDurationsRemaining[i] = 0;
                }
                else
                {
                    // 在物理+完成加载后，手动激活
                    StoreAbility(i, adDurationsRemaining[i] );
                    adDurationsRemaining[i] = 0;
                }
                
            }
        }

        // Purchased items follow the same path, but a queued item is spent only later, in
        // UseStoredAbility. Armor is spent here because it takes effect at once.
        for (int i = 0; i < iapItemTimes.Length; i++) {
            if (iapItemTimes[i] > 0 && !HasStoredAbility(i)) {
                if (i == 2)
                {
                    // 激活盔甲时
                    abilities[i].Activate(3);
                    BrakesMissions.UseAbility(Vehicle.Ability.Armor);
                    BrakesReplayManager.instance.AddClaimedPickupToCurrent(
                        PickupManager.PickupTypebyVehicleAbility((Vehicle.Ability)i), 3.0f);
                    SpendIAPItem((Vehicle.Ability)i);
                } else
                {
                    // 激活其他道具时
                    StoreAbility(i, iapItemTimes[i]);
                }
                
            }
        }

    }

    public void UseStoredAbility(int index) {
        if (!HasStoredAbility(index)) return;
        // Uses the exact queued duration and then logs it, so a replay reproduces the same length.
        abilities[index].ActivateForReplay(storedAbilityDuration[index]);
        BrakesReplayManager.instance.AddClaimedPickupToCurrent(
            PickupManager.PickupTypebyVehicleAbility((Vehicle.Ability)index), storedAbilityDuration[index]);
        PickupManager.SetNextPickupDistance((Vehicle.Ability)index);
        // Cleared only after logging, since the logging call above still reads it.
        storedAbilityDuration[index] = 0;
        // A purchased item is spent only when one is pending and this ability is not the vehicle's
        // own, so a vehicle-provided ability leaves the purchase in place.
        if (iapItemTimes[index] != 0 && VehicleInfoSet.instance.data[GameData.GetVehicle()].specialAbility != (Vehicle.Ability)index) {
            SpendIAPItem((Vehicle.Ability)index);
        }
        BrakesMissions.UseAbility((Vehicle.Ability)index);
    }

    public bool HasStoredAbility(int index) {
        return storedAbilityDuration[index] > 0;
    }

    private void StoreAbility(int index, float duration) {
        storedAbilityDuration[index] = duration;

        if (VehicleAbilityManager.onStoredPickupStatusChanged != null)
        {
            VehicleAbilityManager.onStoredPickupStatusChanged((Vehicle.Ability)index, true);
        }
    }

    private void ClearStoredAbilties() {
        for (int i = 0; i < storedAbilityDuration.Length; i++) {
            storedAbilityDuration[i] = 0;
        }
    }

    private void Update() {
        // A pause or missing game state freezes every timer, Hourglass included, since its
        // unscaled countdown is skipped too.
        if (GameManager.instance == null || GameManager.instance.paused) return;
        for (int i = 0; i < abilities.Length; i++) {
            if (abilities[i].active) {
                abilities[i].Update();
            }
        }
    }

    /// <summary>
    /// Returns false before the game starts and leaves the queue intact; otherwise it returns true
    /// if at least one queued ability fired.
    /// </summary>
    public bool UseStoredAbilities() {
        bool used = false;
        if (GameManager.gameStarted) {
            for (int i = 0; i < storedAbilityDuration.Length; i++) {
                if (HasStoredAbility(i)) {
                    UseStoredAbility(i);
                    used = true;
                }
            }
        }
        return used;
    }

    public bool IsAbilityActive(Vehicle.Ability type) {
        return abilities[(int)type].active;
    }

    public void SetAdDuration(Vehicle.Ability type, float rewardTime) {
        // Stored statically, so a reward granted before a vehicle exists is still there when the
        // next vehicle runs SetupAbilities.
        adDurationsRemaining[(int) type] = rewardTime;
    }
    
    public bool IsAdReady(Vehicle.Ability type) {
        return adDurationsRemaining[(int)type] > 0;
    }
    
    public void SetIAPItemDuration(Vehicle.Ability type) {
        // Purchased items last twice the default, e.g. a 7.5 s shield gives 15 s.
        iapItemTimes[(int)type] = abilities[(int)type].defaultDuration * 2;
    }

    public bool IsIAPReady(Vehicle.Ability type) {
        return iapItemTimes[(int)type] > 0;
    }

    public void ActivateAbility(Vehicle.Ability type) {
        abilities[(int)type].Activate();
    }

    public void ActivateAbility(Vehicle.Ability type, int initializingValue) {
        abilities[(int)type].Activate(initializingValue);
    }

    public void ActivateAbilityForReplay(Vehicle.Ability type, float duration) {
        abilities[(int)type].ActivateForReplay(duration);
    }

    public void DeactivateAbility(Vehicle.Ability type) {
        abilities[(int)type].Deactivate();
    }

    public float GetNormalizedTimeRemaining(Vehicle.Ability type) {
        // A queued but inactive ability shows a full bar (1) rather than its stale timer.
        if (HasStoredAbility((int)type) && !IsAbilityActive(type)) return 1f;
        return abilities[(int)type].NormalizedTimeRemaining();
    }

    public int GetCurrentArmorPoints() {
        // Relies on the armor slot holding an ArmorAbility; otherwise the as cast would give null.
        ArmorAbility armor = abilities[(int)Vehicle.Ability.Armor] as ArmorAbility;
        return armor.CurrentPoints();
    }

    public void DestroyAllArmor() {
        ArmorAbility armor = abilities[(int)Vehicle.Ability.Armor] as ArmorAbility;
        armor.Destroy();
    }

    public VehicleAbility GetAbility(int index) {
        return abilities[index];
    }

    public float GetAbilityDuration(Vehicle.Ability type) {
        return abilities[(int)type].duration;
    }

    public float GetAbilityCurrentDuration(Vehicle.Ability type) {
        return abilities[(int)type].GetCurrentDuration();
    }

    public void SpendIAPItem(Vehicle.Ability ability) {
        // The pending time is cleared before the inventory count is reduced; Hourglass has no
        // inventory to spend.
        iapItemTimes[(int)ability] = 0;
        switch (ability) {
            case (Vehicle.Ability.Shield):
                GameData.SpendShield();
                break;
            case (Vehicle.Ability.Armor):
                GameData.SpendArmor();
                break;
            case (Vehicle.Ability.LMG):
                GameData.SpendLMG();
                break;
            case (Vehicle.Ability.Missiles):
                GameData.SpendRocket();
                break;
            case (Vehicle.Ability.Hourglass):
                break;

        }
    }

    /// <summary>
    /// Static filter: a vehicle counts when it has a special ability other than None and is
    /// available in the saved data.
    /// </summary>
    private static Predicate<VehicleInfo> hasAvailableSpecialAbility = delegate (VehicleInfo data) {
        return data.specialAbility != Vehicle.Ability.None && GameData.GetVehicleAvailable(data.index);
    };

}
