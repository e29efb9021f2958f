using System;
using UnityEngine;

/// <summary>
/// A traffic car sent across the track by a TrafficSpawner: either straight from a side start to
/// its end point, or along a node path (VehicleTrafficPathController). It drives itself
/// kinematically until hit; when the player rams through it (shield or armor) it is thrown aside,
/// otherwise it just stops where the player crashed into it.
/// </summary>
public class VehicleTraffic : MonoBehaviour
{
    [NonSerialized] public TrafficSpawner mySpawner;
    [NonSerialized] public bool usingPath;
    [NonSerialized] public VehicleTrafficPathController pathController;
    [NonSerialized] public Vector3 endPoint;
    [NonSerialized] public Transform endPointXForm;
    [NonSerialized] public bool crashed;

    [Tooltip("Speed in m/s; a path node's target velocity replaces it.")]
    public float startVelocity = 10f;
    [Tooltip("The colliders, switched off when the car blows up.")]
    public GameObject colliderRoot;
    public float knockForce = 15f;

    Rigidbody rBody;

    void Awake()
    {
        rBody = GetComponentInChildren<Rigidbody>();
    }

    void OnEnable()
    {
        crashed = false;
        if (colliderRoot != null)
            colliderRoot.SetActive(true);
        if (rBody != null)
        {
            rBody.isKinematic = true;
            rBody.velocity = Vector3.zero;
        }

        // The end trigger sits on the end point and frees this car's slot at the spawner.
        if (!usingPath && endPointXForm != null)
        {
            TrafficEndTrigger endTrigger = endPointXForm.GetComponent<TrafficEndTrigger>();
            if (endTrigger != null)
                endTrigger.mySpawner = mySpawner;
        }
    }

    void FixedUpdate()
    {
        if (crashed || usingPath)
            return;

        Vector3 pos = transform.position;
        if ((endPoint - pos).sqrMagnitude < 1f)
        {
            ReachedEnd();
            return;
        }

        transform.position = Vector3.MoveTowards(pos, endPoint, startVelocity * Time.deltaTime);
        if (rBody != null)
            rBody.velocity = (endPoint - pos).normalized * startVelocity;
    }

    /// <summary>
    /// The drive is over: the car leaves the road and its spawner slot is freed.
    /// </summary>
    public void ReachedEnd()
    {
        // The spawner switches off the parent of what it is given, which is this car.
        if (mySpawner != null && transform.childCount > 0)
            mySpawner.EndTriggerReached(transform.GetChild(0).gameObject);
        else
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Hit by the player. rammedThrough is true when the player survived the hit.
    /// </summary>
    public void Crash(bool rammedThrough)
    {
        if (crashed)
            return;
        crashed = true;

        if (pathController != null)
            pathController.ReleaseNode();

        if (rBody == null)
            return;

        rBody.isKinematic = false;
        if (rammedThrough)
        {
            Vector3 push = GameManager.instance != null ? GameManager.instance.playerVehicle.rBody.velocity.normalized : transform.forward;
            rBody.AddForce((push + Vector3.up) * knockForce, ForceMode.VelocityChange);
        }
        else
        {
            rBody.velocity = Vector3.zero;
        }
    }
}
