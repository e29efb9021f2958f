/*
 * Chooses which pickup to place at a spawn point and keeps per-kind spawn state in static tables
 * shared by every PickupManager. RequestSpawn filters the seven kinds by the caller's mask and by
 * PickupInfo.isEligible. It then makes a weighted random pick over spawnChances and hands the
 * winner's index to PickupPool. Spawning marks the kind as on the field and pushes a shared
 * travel-distance gate forward, and PickupPool.ReleasePickup clears the on-field flag again. Start
 * must run before RequestSpawn, because it builds the static table after loading cloud-tuned
 * chances and range limits.
 */
using UnityEngine;
using System;
using System.Linq;


public class PickupManager : MonoBehaviour
{
	//*	Tweakables:
	private static float[] spawnChances = new float[]{
		1f,
		0.05f,
		0.1f,
		0.1f,
		0.1f,
		0,
		0.1f
	};

	/// <summary>
	/// Travel distance for which a non-coin spawn holds back further non-coin spawns, in the same
	/// index order. Entry 0 is never read, because coins do not set the gate.
	/// </summary>
	private static float[] rangeLimits = new float[]{
		0,
		1000f,
		500f,
		1000f,
		750f,
		750f,
		500f
	};

	
	//*	Internal stuff.
	public class PickupInfo {
		public int index;
		public float chance;
		public bool onField;
		/// <summary>
		/// Copied from rangeLimits when the table is built, so later cloud refreshes do not change
		/// it for an existing table.
		/// </summary>
		float rangeLimit;

		//*	Class Methods:
		public PickupInfo(int i, float c, float r) {
			index		= i;
			chance		= c;
			rangeLimit	= r;
		}

		public PickupType type {
			get {
				// Index 3 gives 1 << 3 = 8, which is ShieldPickup, so the array order must match
				// the enum's bit order.
				return (PickupType) (1 << index);
			}
		}

		/// <summary>
		/// Static, so one gate is shared by every kind. A shield spawned at distance 2000 with
		/// limit 1000 holds back all non-coin kinds until distance 3000. Zero means no gate is set.
		/// </summary>
		static float nextDistanceAllowed = 0;


		/// <summary>
		/// Clears the shared gate as well as this kind's on-field flag; Start calls it on every
		/// entry when the table already exists.
		/// </summary>
		public void Reset() {
			nextDistanceAllowed = 0;
			onField = false;
		}


		/// <summary>
		/// Any failing check rejects the kind. Coins pass at once, so a request whose mask includes
		/// the coin bit always has at least one candidate.
		/// </summary>
		public bool isEligible() {
			//	Can always spawn coins.
			if (type == PickupType.CoinPickup) {
				return true;
			}

			//	This power has already spawned and hasn't reached the player yet:
			if (lastSpawnType == type || onField) {
				return false;
			}

			//	We haven't reached the point where we can spawn another pickup
			if (nextDistanceAllowed != 0 && GameData.travelledDistance < nextDistanceAllowed) {
				return false;
			}

			//	Sometimes, not all powers are eligible
			switch(type) {
			case PickupType.CrashEffectPickup:
				// An active crash effect blocks another crash-effect pickup, and full armor at 3
				// points blocks armor.
				if (GameManager.instance.currentCrashEffect != CrashEffect.Effect.None) {
					return false;
				}
				break;

			case PickupType.ArmorPickup:
				if (GameManager.instance.playerVehicle.abilityManager.GetCurrentArmorPoints() == 3) {
					return false;
				}
				break;
			}


			//	Hide existing power-up pickups from appearing 
			//	if that power-up already exists.
			//	It's okay to grab them but pickup doesn't actually do anything
			Vehicle.Ability ability = PickupManager.VehicleAbilityByPickupType(type);
			// Coin and crash-effect map to Ability.None and skip this check.
			if (ability != Vehicle.Ability.None && GameManager.instance.playerVehicle.abilityManager.HasStoredAbility((int) ability)) {
				return false;
			}
	     		
			return true;
		}

		/// <summary>
		/// Places the object through the pool, advances the shared distance gate, and marks the
		/// kind on the field until PickupPool.ReleasePickup clears it.
		/// </summary>
		public void Spawn(Transform location, bool parentTo) {
			PickupPool.instance.SpawnPickup(location, index, parentTo);
			SetNextSpawnDistance();
			onField = true;
		}

		public void SetNextSpawnDistance() {
			// Coins never move the gate, so they never hold back power-ups.
			if (type != PickupType.CoinPickup) {
				nextDistanceAllowed = GameData.travelledDistance + rangeLimit;
			}
		}
	}
    
	public enum PickupType {
		CoinPickup			= (1 << 0),
		CrashEffectPickup	= (1 << 1),
		ArmorPickup			= (1 << 2),
		ShieldPickup		= (1 << 3),
		LMGPickup			= (1 << 4),
		LauncherPickup		= (1 << 5),
		HourglassPickup		= (1 << 6)
	}

	/// <summary>
	/// Coin and crash-effect have no stored ability and fall to None.
	/// </summary>
	public static Vehicle.Ability VehicleAbilityByPickupType(PickupType type) {
		switch(type) {
		case PickupType.ArmorPickup:
			return Vehicle.Ability.Armor;

		case PickupType.ShieldPickup:
			return Vehicle.Ability.Shield;

		case PickupType.LMGPickup:
			return Vehicle.Ability.LMG;

		case PickupType.LauncherPickup:
			return Vehicle.Ability.Missiles;

		case PickupType.HourglassPickup:
			return Vehicle.Ability.Hourglass;

		default:
			return Vehicle.Ability.None;
		}
	}


	/// <summary>
	/// Any ability without a matching pickup falls back to CoinPickup.
	/// </summary>
	public static PickupType PickupTypebyVehicleAbility(Vehicle.Ability ability) {
		switch(ability) {
		case Vehicle.Ability.Armor:
			return PickupType.ArmorPickup;

		case Vehicle.Ability.Shield:
			return PickupType.ShieldPickup;

		case Vehicle.Ability.LMG:
			return PickupType.LMGPickup;

		case Vehicle.Ability.Missiles:
			return PickupType.LauncherPickup;

		case Vehicle.Ability.Hourglass:
			return PickupType.HourglassPickup;

		default:
			return PickupType.CoinPickup;
		}
	}

	/// <summary>
	/// Static, so the table survives between scenes; it stays null until the first Start.
	/// </summary>
	static PickupInfo[] pickups;
	/// <summary>
	/// Starts as coin so that no power-up is blocked on the first roll.
	/// </summary>
	private static PickupType lastSpawnType = PickupType.CoinPickup;

	public static PickupType IndexToPickupType(int index) {
		return pickups[index].type;
	}

	/// <summary>
	/// Clearing onField lets the kind pass isEligible again, subject to the distance gate.
	/// </summary>
	public static void ReleasePickup(int index) {
		pickups[index].onField = false;
	}

	private static bool bPowerupsDisabled = false;


	/// <summary>
	/// Settings are refreshed before the table is built, so new PickupInfo objects copy the
	/// cloud-tuned range limits. On later starts the existing table is only reset.
	/// </summary>
	void Start() {
		CloudSettings.onRefresh += RefreshCloudSettings;

		RefreshCloudSettings();

		if (pickups == null) {
			pickups = new PickupInfo[spawnChances.Length];
			for (int i = 0; i < pickups.Length; i++) {
				pickups[i] = new PickupInfo(i, spawnChances[i], rangeLimits[i]);
			}	
		} else {
			for (int i = 0; i < pickups.Length; i++) {
				pickups[i].Reset();
			}	
			lastSpawnType = PickupType.CoinPickup;
		}
	}

	void OnDestroy() {
		CloudSettings.onRefresh -= RefreshCloudSettings;
	}

	/// <summary>
	/// Each value is scaled. For example, with powerups-distance-scaler 2 and no armor override,
	/// armor's limit becomes 500 × 2 = 1000.
	/// </summary>
	private static void RefreshCloudSettings() {		
		int iCrash = 1, iArmor = 2, iShield = 3, iLMG = 4, iMissiles = 5, iSlow = 6;

		bPowerupsDisabled = CloudSettings.GetBoolean("powerups-disabled", false);

		float rangeScaler = CloudSettings.GetFloat("powerups-distance-scaler", 1.0f);
		rangeLimits[iCrash]   = CloudSettings.GetFloat("powerups-distance-crash-effect",  1000f) * rangeScaler;
		rangeLimits[iArmor]   = CloudSettings.GetFloat("powerups-distance-armor",          500f) * rangeScaler;
		rangeLimits[iShield]  = CloudSettings.GetFloat("powerups-distance-shield",        1000f) * rangeScaler;
		rangeLimits[iLMG]     = CloudSettings.GetFloat("powerups-distance-lmg",            750f) * rangeScaler;
		rangeLimits[iMissiles]= CloudSettings.GetFloat("powerups-distance-missiles",       750f) * rangeScaler;
		rangeLimits[iSlow]    = CloudSettings.GetFloat("powerups-distance-slow-time",      500f) * rangeScaler;

        float[] defaultChances = {
			1f,
            0.05f,
            0.1f,
            0.1f,
            0.1f,
            0.0f,
            0.1f
        };
		// Coin weight is pinned at 1, so the scaler only shifts power-ups against coins. With
		// scaler 2 and every kind eligible, shield's share moves from 0.1/1.45 to 0.2/1.9.
		float chanceScaler = CloudSettings.GetFloat("powerups-chance-scaler", 1.0f);
		spawnChances[0] = 1f;
		spawnChances[iCrash]  = CloudSettings.GetFloat("powerups-chance-crash-effect" , defaultChances[iCrash]) * chanceScaler;
		spawnChances[iArmor]  = CloudSettings.GetFloat("powerups-chance-armor"        , defaultChances[iArmor]) * chanceScaler;
		spawnChances[iShield] = CloudSettings.GetFloat("powerups-chance-shield"       , defaultChances[iShield]) * chanceScaler;
		spawnChances[iLMG]    = CloudSettings.GetFloat("powerups-chance-lmg"          , defaultChances[iLMG]) * chanceScaler;
		spawnChances[iMissiles]=CloudSettings.GetFloat("powerups-chance-missiles"     , defaultChances[iMissiles]) * chanceScaler;
		spawnChances[iSlow]   = CloudSettings.GetFloat("powerups-chance-slow-time"    , defaultChances[iSlow]) * chanceScaler;
	}


	/// <summary>
	/// A handler can force a pickup by returning a PickupType bit value, for example 8 for shield,
	/// which skips the roll; returning -1 lets the roll go ahead.
	/// </summary>
	public delegate int HandlePercentilesBefore();
	public static HandlePercentilesBefore onHandlePercentilesBefore;

	/// <summary>
	/// Receives the chosen kind's bit value, not its array index, and only after a rolled spawn.
	/// </summary>
	public delegate void HandlePercentilesAfter(int id);
	public static HandlePercentilesAfter onHandlePercentilesAfter;


	public static void RequestSpawn(Transform location, bool parentTo, PickupType pickupMask) {
		if (PickupPool.instance == null) {
			return;
		}

		if (onHandlePercentilesBefore != null) {
			int idx = onHandlePercentilesBefore();
			if (idx > -1) {
				// Matches on the bit value rather than the index and bypasses the mask and
				// eligibility checks. An id matching no kind, such as 0, spawns nothing but still
				// ends the request, and this path leaves lastSpawnType unchanged.
				PickupInfo hack = System.Array.Find(pickups, (info) => {
					return (int) info.type == idx;
				});
				if (hack != null) {
					hack.Spawn(location, parentTo);
				}
				return;
			}
		}


		int result = -1;

		//*	Disabled?
		if (bPowerupsDisabled) {
			// With power-ups disabled, index 0 (the coin) is chosen regardless of the mask.
			result = 0;
		} else {
			//	Step 1: Get a list of pickups that are eligible to spawn.
			bool[] eligible = new bool[pickups.Length];
			for (int i=0; i < pickups.Length; i++) {
				PickupType type = (PickupType) (1 << i);
				bool maskContinue = ((pickupMask & type) != 0);
				bool eligibleContinue = pickups[i].isEligible();

				eligible[i] = (eligibleContinue == false) ? false : maskContinue;
			}

			//	Step 2: Sum the chances of the eligible pickups and roll.
			float sum = 0f;
			for (int i=0; i < pickups.Length; i++) {
				if (eligible[i]) {
					sum += spawnChances[i];
				}
			}

			// Example: with only coin (1) and shield (0.1) eligible, the sum is 1.1. A roll of
			// 1.05 leaves 0.05 after coin and falls to -0.05 at shield, picking index 3, while a
			// roll of 0.7 stops at coin. A zero-chance kind subtracts nothing, so it wins only
			// when the roll is exactly 0 and it is the first candidate.
			float roller = UnityEngine.Random.Range(0, sum);
			for (result = 0; result < pickups.Length; result++) {
				if (!eligible[result]) {
					continue;
				}
				roller -= spawnChances[result];
				if (roller <= 0f) {
					break;
				}
			}
		}

		// Recorded before spawning so that the next roll excludes this kind.
		lastSpawnType = pickups[result].type;
		pickups[result].Spawn(location, parentTo);

		if (onHandlePercentilesAfter != null) {
			onHandlePercentilesAfter((int) lastSpawnType);
		}
	}

	/// <summary>
	/// Advances the gate from the first kind mapped to the ability. Passing None matches the coin
	/// at index 0, which leaves the gate alone.
	/// </summary>
	public static void SetNextPickupDistance(Vehicle.Ability type) {
		for (int i=0; i < pickups.Length; i++) {
			if (type == VehicleAbilityByPickupType(pickups[i].type)) {
				pickups[i].SetNextSpawnDistance();
				return;
			}
		}
	}


	/// <summary>
	/// Coin pickups map to no ability, so nothing happens for them here.
	/// </summary>
	public static void ApplyPickup(PickupManager.PickupType type, float duration = 0) {
		Vehicle.Ability ability = PickupManager.VehicleAbilityByPickupType(type);

		//* Pickup power-up or refill
		if (ability != Vehicle.Ability.None) {
			GameManager.instance.playerVehicle.abilityManager.ActivateAbilityForReplay(ability, duration);
		}
	}
}
