/*
 * Detaches each child's rigidbody and launches it with the given velocity plus random sideways and
 * upward scatter and a fixed upward kick, all scaled by ejectForce.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PropEjector : MonoBehaviour
{
    Transform[] propRoots;
    Rigidbody[] propRBs;
    public float ejectForce = 1;
    public float scatterForce = 5;

    void Awake()
    {
        this.propRoots = new Transform[this.transform.childCount];
        this.propRBs = new Rigidbody[this.transform.childCount];

        for (int i = 0; i < this.transform.childCount; ++i) {
            this.propRoots[i] = this.transform.GetChild(i);
            // The rigidbody may sit anywhere under the child and may start inactive; passing true
            // finds it anyway.
            this.propRBs[i] = this.propRoots[i].GetComponentInChildren<Rigidbody>(true);
        }
    }

    public void Eject (Vector3 velocity)
    {
        for (int i = 0; i < this.propRBs.Length; ++i) {
            // Unparenting lets the props move freely, independent of this object.
            this.propRBs[i].transform.parent = null;
            this.propRBs[i].gameObject.SetActive(true);
            this.propRBs[i].isKinematic = false;

            Vector3 scatter = new Vector3(UnityEngine.Random.Range(-this.scatterForce, this.scatterForce), this.scatterForce * UnityEngine.Random.value, 0);
            // Example: with velocity (10,0,0), scatterForce 5 and ejectForce 1, x lands between 5
            // and 15 and y between 2 and 7.
            this.propRBs[i].velocity = (velocity + scatter + Vector3.up * 2) * ejectForce;
        }
    }
}
