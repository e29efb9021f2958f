/*
 * On each enable, activates one randomly chosen object from the list and deactivates the rest.
 */
using UnityEngine;

public class RandomObjectOnEnable : MonoBehaviour {
    public GameObject[] objects;
    System.Random rng;
    void Awake()
    {
        // Seeded from WorldBuilder.rngSeed, so the same seed gives the same sequence of choices.
        this.rng = new System.Random(WorldBuilder.rngSeed);
    }

    // Use this for initialization
    void OnEnable () {
        int index = this.rng.Next(this.objects.Length);
        for (int i = 0; i < this.objects.Length; i++) {
            this.objects[i].SetActive(i == index);
        }

    }
}
