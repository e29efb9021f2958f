/*
 * Base class for collectable pickups. A trigger hit from a collider on one of collectLayers calls
 * the overridable OnCollected, which plays the sound, activates abilityType on the player vehicle,
 * records the claim when a replay is being recorded or challenged, and returns the object to
 * PickupPool. Update also returns to the pool any pickup the player car has left behind.
 */
using UnityEngine;

public class Pickup : MonoBehaviour
{
    public Vehicle.Ability abilityType;
    public AudioManager.SoundType soundEffect;
    public LayerMask collectLayers;

    protected int driverLayer;
    protected int hamsterLayer; // implying ball
    protected int vehicleLayer;

    [System.NonSerialized]
    public int index;

    public PickupManager.PickupType type
    {
        get
        {
            return PickupManager.IndexToPickupType(index);
        }
    }

    Transform xForm;
    Rigidbody carRB;

    void Awake()
    {
        driverLayer = LayerMask.NameToLayer("Driver");
        hamsterLayer = LayerMask.NameToLayer("HamsterBall");
        vehicleLayer = LayerMask.NameToLayer("Vehicle");

        xForm = transform;
        carRB = GameManager.instance.playerVehicle.rBody;
    }

    void OnTriggerEnter(Collider other)
    {
        var vehicle = other.GetComponentInParent<Vehicle>();
        // Ghost vehicles never collect while a replay is being challenged.
        if (vehicle != null &&
            vehicle.bGhost &&
            BrakesReplayManager.ChallengingReplay())
        {
            return;
        }

        // Layer 9, for example, tests bit 512 of the mask.
        if (((1 <<other.gameObject.layer) & collectLayers) != 0)
        {
            OnCollected(other);
        }
    }

    protected virtual void OnCollected(Collider other)
    {
        AudioManager.instance.PlaySoundEffect(soundEffect, true, false, transform);

        if (abilityType != Vehicle.Ability.None)
        {
            GameManager.instance.playerVehicle.abilityManager.ActivateAbility(abilityType);
        }

        if (BrakesReplayManager.RecordingReplay() ||
            BrakesReplayManager.ChallengingReplay())
        {
            // Pickups with no ability record a duration of 0.
            float abilityDuration = abilityType == Vehicle.Ability.None ? 0.0f : GameManager.instance.playerVehicle.abilityManager.GetAbilityDuration(abilityType);

            BrakesReplayManager.instance.AddClaimedPickupToCurrent(type, abilityDuration);
            Analytics.TrackPowerup(abilityType);
        }

        ReturnToPool();
    }

    void Update()
    {
        // The rigidbody is read again each frame until the player vehicle has one.
        if (carRB == null)
        {
            carRB = GameManager.instance.playerVehicle.rBody;
            return;
        }

        Vector3 currPosition = carRB.position;

        // With the car at z 130 and the pickup at z 100, the gap is 30, which is over 25, so the
        // pickup is pooled.
        if (currPosition.z - xForm.position.z > 25.0f)
        {
            ReturnToPool();
        }
    }

    void ReturnToPool()
    {
        PickupPool.instance.ReleasePickup(this.gameObject);
    }
}
