/*
 * Wraps an ObjectPool of pickup prefabs and publishes itself as the static instance that
 * PickupManager spawns through. It also routes released pickups back, so their kind can spawn
 * again. Awake may swap prefab 0, the coin, for a theme-specific one from Resources before the
 * pool is initialised.
 */
using UnityEngine;

public class PickupPool : MonoBehaviour {

	public GameObject[] objects;
	[HideInInspector]
	public static PickupPool instance;
	public const float pickupDespawnDistance = 25.0f;
	ObjectPool pickupPool;

	const string PATH_TO_PICKUP_REPLACEMENTS = "Common/Pickups/";

	// Use this for initialization
	void Awake () {
		instance = this;
		pickupPool = GetComponent<ObjectPool>();

		BrakesThemeInfo brakesThemeInfo = ThemeInfo.current as BrakesThemeInfo;
		// The swap has to happen before Init so that the pool is built from the override.
		if(!string.IsNullOrEmpty(brakesThemeInfo.overrideCoinFilename))
			objects[0] = Resources.Load<GameObject>(PATH_TO_PICKUP_REPLACEMENTS + brakesThemeInfo.overrideCoinFilename);

		pickupPool.objects = objects;
		pickupPool.Init(objects, false);
	}

	public int FindPickupIndex(string name) {
		return pickupPool.GetObjectIndex(name);
	}

	public void ReleasePickup(GameObject pickup) {
		// PickupManager is told first, using the index stored at spawn, so the kind is no longer
		// marked on the field.
		PickupManager.ReleasePickup(pickup.GetComponent<Pickup>().index);
		pickupPool.ReleaseObject(pickup);
	}

	public void SpawnPickup(Transform xForm, int index, bool parent = false) {
		GameObject pickup = pickupPool.GetObject(index);
		pickup.transform.position = xForm.position;

		if (parent) {
			pickup.transform.parent = xForm;
			pickup.transform.rotation = xForm.rotation;
		}
		
		// Stored so that ReleasePickup can report which kind came back.
		pickup.GetComponent<Pickup>().index = index;
		pickup.SetActive(true);
	}
}
