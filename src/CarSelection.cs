/*
 * Shows one vehicle at a time on a selection stage. SetCar detaches and hides the shared launcher,
 * machine guns and armor effects, destroys the previous car, and spawns the chosen vehicle's
 * prefab at the spawn point. It then reattaches only the effect that the car's special ability
 * uses. The static instance is set in Awake and cleared in OnDestroy.
 */
using UnityEngine;

public class CarSelection : MonoBehaviour 
{
	public static CarSelection instance;
	public Transform spawnPoint;
	public GameObject powerupRoot;
	public GameObject launcher;
	public GameObject lmg_left;
	public GameObject lmg_right;
	public GameObject armorEffects;
	public Material secretCarMat;

	public float pushInForce;
	
	int vehicleLayerIndex;
	
	void Awake()
	{
		Time.timeScale = 1;
		Application.targetFrameRate = 60;
		QualitySettings.shadowDistance = 15;
		instance = this;
		vehicleLayerIndex = LayerMask.NameToLayer("Vehicle");
	}
	
	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// Starts at -1 so the first SetCar call with any valid index, including 0, is not skipped as a
	/// repeat.
	/// </summary>
	int carIndex = -1;

	public void SetFXActive(bool on)
	{
		if (powerupRoot != null)
			powerupRoot.SetActive(on);
	}
	
	GameObject currentCar;
	
	public void SetCar(int index)
	{
		if (carIndex==index) {
			return;
		}
		if (CustomizationManager.exiting) {
			return;
		}
		carIndex = index;
		
		// The shared effect objects are unparented before the old car is destroyed, so Destroy
		// does not take them with it and they can be reused on the next car.
		launcher.transform.parent = null;
		
		armorEffects.transform.parent = null;
		
		lmg_right.transform.parent = null;

		lmg_left.transform.parent = null;
		
		launcher.SetActive(false); 
		
		lmg_left.SetActive(false);
		
		lmg_right.SetActive(false);
		armorEffects.SetActive(false);
		
		if (currentCar!=null) {
			Destroy(currentCar);
		}
		currentCar = null;
		

		// An out-of-range index is still stored in carIndex but leaves the stage empty; calling
		// again with that same index returns early.
		if (carIndex<0 || carIndex>=VehicleInfoSet.instance.data.Length) {
			return;
		}
		VehicleInfo info = VehicleInfoSet.instance.data[carIndex];
		
		GameObject carPrefab = info.LoadPrefab();
		currentCar = (GameObject)Instantiate(carPrefab, spawnPoint.position, transform.rotation);
		
		var rb = currentCar.GetComponentInChildren<Rigidbody>();
		// Only vertical movement stays free, so the downward push settles the car onto the stage
		// without tipping, turning or sliding sideways.
		rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
		rb.AddForce(Vector3.down * pushInForce);
		currentCar.transform.parent = transform;
		
		// A secret car that is not yet available gets secretCarMat on every mesh renderer instead
		// of its own materials.
		bool isSecretCar = info.available_secret && !GameData.GetVehicleAvailable(index);
		
		foreach (var m in currentCar.GetComponentsInChildren<MeshRenderer>()) {
			m.gameObject.layer = vehicleLayerIndex;
			if (isSecretCar) {
				m.material = secretCarMat;
			}
		}
		
		// Each ability attaches its effect at a fixed child path inside the prefab; Shield turns
		// on the car's own FX children instead of a shared object.
		switch (info.specialAbility) {
		case Vehicle.Ability.Missiles:
			launcher.transform.parent = currentCar.transform.Find("Body/Weapons/Launcher_Ref");
			launcher.transform.localPosition = Vector3.zero;
			launcher.transform.localEulerAngles = Vector3.zero;
			launcher.SetActive(true);
			break;
		case Vehicle.Ability.LMG:
			lmg_left.transform.parent = currentCar.transform.Find("Body/Weapons/LMG_Ref/MachineGun_ref_L");
			lmg_left.transform.localPosition = Vector3.zero;
			lmg_left.transform.localEulerAngles = Vector3.zero;
			lmg_left.transform.localScale = Vector3.one;
			lmg_left.SetActive(true);
			
			lmg_right.transform.parent = currentCar.transform.Find("Body/Weapons/LMG_Ref/MachineGun_ref_R");
			lmg_right.transform.localPosition = Vector3.zero;
			lmg_right.transform.localEulerAngles = Vector3.zero;
			lmg_right.transform.localScale = Vector3.one;
			lmg_right.SetActive(true);
			
			break;
		case Vehicle.Ability.Shield:
			currentCar.transform.Find("Body/FX/ShieldFX/ShieldMesh").gameObject.SetActive(true);
			currentCar.transform.Find("Body/FX/ShieldFX/Particle System").GetComponent<ParticleSystem>().Play();
			break;
		case Vehicle.Ability.Armor:
			armorEffects.GetComponent<ArmorEffectsController>().SetScale(currentCar.transform.Find("Body/Mesh/Body"));
			armorEffects.transform.localEulerAngles = Vector3.zero;
			armorEffects.SetActive(true);
			break;
		}
	}
}
