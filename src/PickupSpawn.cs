/*
 * Hidden marker that asks PickupManager for one pickup at its own transform, limited to
 * allowedSpawns, when its world section generates.
 */
using UnityEngine;

//*	Pickup:
//		Standard spawner object.

public class PickupSpawn : MonoBehaviour {	
	//*	Inspector vars
	[SerializeField]
	[EnumFlag("Constraints")]
	public PickupManager.PickupType allowedSpawns = (PickupManager.PickupType) ~ 0;

    WorldSection section;
    
	public bool parentToObject;


    // Use this for initialization
    void Awake () {
        GetComponent<MeshRenderer>().enabled = false;
    }

    void OnEnable () {
        // A pending registration is not repeated if the object is re-enabled before the section
        // generates.
        if (this.section != null) {
            return;
        }
		this.section = GetComponentInParent<WorldSection>();
        this.section.OnGenerate(this.Spawn);
    }

    void Spawn(System.Random rng) {
        // Cleared so the next OnEnable registers again; a mask with no bits set spawns nothing.
        this.section = null;
        if (allowedSpawns == 0) {
			return;
        }

		PickupManager.RequestSpawn(transform, parentToObject, allowedSpawns);
    }
}
