/*
 * On start, deactivates every brakes object and then activates every bikes object, so an object in
 * both lists ends up active.
 */
using UnityEngine;

public class ProjectObjectEnabler : MonoBehaviour {
    public GameObject[] bikesObjects;
    public GameObject[] brakesObjects;

	// Use this for initialization
	void Start () {
        foreach (GameObject go in brakesObjects)
            go.SetActive(false);

        foreach (GameObject go in bikesObjects)
            go.SetActive(true);
    }
}
