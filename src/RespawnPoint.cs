using UnityEngine;

/// <summary>
/// A checkpoint on a track section. The last one the player's car drove through is where a revived
/// run starts; before any, that is where the run itself started.
/// </summary>
public class RespawnPoint : MonoBehaviour
{
    static Vector3 lastPosition;
    static Quaternion lastRotation = Quaternion.identity;

    static int vehicleLayer = -1;

    void Awake()
    {
        if (vehicleLayer < 0)
            vehicleLayer = LayerMask.NameToLayer("Vehicle");
    }

    void OnTriggerEnter(Collider other)
    {
        if (!GameManager.gameStarted || other.gameObject.layer != vehicleLayer)
            return;

        Vehicle vehicle = other.GetComponentInParent<Vehicle>();
        if (vehicle == null || vehicle.bGhost || vehicle.crashed || vehicle.cliffed)
            return;

        lastPosition = transform.position;
        lastRotation = transform.rotation;
    }

    public static Vector3 GetLastPosition()
    {
        return lastPosition;
    }

    public static Quaternion GetLastRotation()
    {
        return lastRotation;
    }

    /// <summary>
    /// Sets the respawn to where the player's car starts this run. Only once the run has started
    /// is that pose final, so earlier calls are ignored.
    /// </summary>
    public static void ResetRespawn()
    {
        if (!GameManager.gameStarted || GameManager.instance == null)
            return;

        lastPosition = GameManager.instance.startPos;
        lastRotation = GameManager.instance.startRot;
    }
}
