using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives a traffic car along a node path. Each node it heads for sets the speed to reach
/// (targetVelocity) and how fast to get there (motorTorque, in m/s per second). A car placed on a
/// free node mid-path holds that node until it drives on.
/// </summary>
public class VehicleTrafficPathController : MonoBehaviour
{
    [NonSerialized] public PathNode[] pathNodes;
    /// <summary>The node being driven to; the car starts at the one before it.</summary>
    [NonSerialized] public int currentNodeIndex;
    /// <summary>Set when currentNodeIndex was chosen for the next spawn (GetEmptyNode).</summary>
    [NonSerialized] public bool startNodePreset;

    public float arriveDistance = 1f;

    VehicleTraffic traffic;
    PathNode heldNode;
    float speed;

    void Awake()
    {
        traffic = GetComponent<VehicleTraffic>();
    }

    /// <summary>
    /// Picks a random free node that allows spawning, marks it taken, and returns the index of the
    /// node after it (the first one to drive to). With none free it starts at the path's start.
    /// </summary>
    public int GetEmptyNode(ref System.Random rng)
    {
        List<int> free = new List<int>();
        for (int i = 1; i < pathNodes.Length; i++)
        {
            if (!pathNodes[i - 1].disableSpawn && !pathNodes[i - 1].occupied)
                free.Add(i);
        }
        if (free.Count == 0)
            return 1;

        int next = free[rng.Next(0, free.Count)];
        heldNode = pathNodes[next - 1];
        heldNode.occupied = true;
        return next;
    }

    public void ReleaseNode()
    {
        if (heldNode != null)
            heldNode.occupied = false;
        heldNode = null;
    }

    void OnEnable()
    {
        // A spawn without a preset node starts at node 0.
        if (!startNodePreset)
            currentNodeIndex = 1;
        startNodePreset = false;
        speed = traffic != null ? traffic.startVelocity : 0f;
    }

    void FixedUpdate()
    {
        if (pathNodes == null || traffic == null || traffic.crashed)
            return;

        if (currentNodeIndex >= pathNodes.Length)
        {
            ReleaseNode();
            traffic.ReachedEnd();
            return;
        }

        PathNode node = pathNodes[currentNodeIndex];
        speed = Mathf.MoveTowards(speed, node.targetVelocity, node.motorTorque * Time.deltaTime);

        Vector3 pos = transform.position;
        Vector3 to = node.xForm.position - pos;
        transform.position = Vector3.MoveTowards(pos, node.xForm.position, speed * Time.deltaTime);
        if (to.sqrMagnitude > 0.0001f)
            transform.rotation = Quaternion.LookRotation(to);

        if (to.magnitude <= arriveDistance)
        {
            ReleaseNode();
            currentNodeIndex++;
        }
    }
}
