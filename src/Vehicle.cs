using System;
using UnityEngine;

/// <summary>
/// The car a rider sits in: steers from InputManager, carries the rider (Driver) and its power-ups
/// (VehicleAbilityManager), and ends the run by crashing or going off a cliff. Ghost copies
/// (bGhost) raise no events and take no input.
/// </summary>
public class Vehicle : MonoBehaviour
{
    /// <summary>
    /// Power-ups. Missiles..Hourglass index VehicleAbilityManager's arrays, so they must stay
    /// 0..4 in this order; None is negative; Money (double coins) is a vehicle's special ability
    /// only.
    /// </summary>
    public enum Ability
    {
        None = -1,
        Missiles = 0,
        Shield = 1,
        Armor = 2,
        LMG = 3,
        Hourglass = 4,
        Money = 5
    }

    public static event Action onVehicleCrashed;
    public static event Action onVehicleCliffed;

    public Rigidbody rBody;
    public bool isBike;
    public bool bGhost;
    public float startVelocity = 24f;
    public Vector3 flipTorquesPerAxis = Vector3.one;

    [Header("Steering")]
    public float steerForce = 20f;
    public float groundCheckDistance = 1.5f;

    [Header("Parts (found by name when left empty)")]
    public Transform driverPosition;
    public Transform comXForm;
    public GameObject windscreen;
    public GameObject windscreenCollider;

    [Header("Engine")]
    public AudioSource engineSoundSource;
    public AudioClip runningClip;
    public float runningVolume = 1f;
    public float explodeForce = 12f;

    [NonSerialized] public Driver myDriver;
    [NonSerialized] public VehicleAbilityManager abilityManager;
    [NonSerialized] public VehicleInfo vehicleInfo;
    [NonSerialized] public Transform camTarget;
    [NonSerialized] public bool crashed;
    [NonSerialized] public bool cliffed;
    [NonSerialized] public bool airborne;
    [NonSerialized] public bool attractMode;
    [NonSerialized] public Vector3 lastVelocity;
    [NonSerialized] public float lastInputvalue;

    void Awake()
    {
        if (rBody == null)
            rBody = GetComponentInChildren<Rigidbody>();
        if (comXForm == null)
            comXForm = transform.Find("Body/COM");
        if (driverPosition == null)
            driverPosition = transform.Find("Body/DriverPosition");
        if (engineSoundSource == null)
            engineSoundSource = GetComponent<AudioSource>();

        abilityManager = GetComponent<VehicleAbilityManager>();
        myDriver = GetComponentInChildren<Driver>();
    }

    /// <summary>
    /// Seats a new rider of the given DriverInfoSet entry, replacing the one already seated. The
    /// rider is created under the seat so its Awake finds this vehicle.
    /// </summary>
    public void SetDriverIndex(int driver)
    {
        if (myDriver != null)
        {
            myDriver.gameObject.SetActive(false);
            Destroy(myDriver.gameObject);
        }

        Transform seat = driverPosition != null ? driverPosition : rBody.transform;
        GameObject rider = Instantiate(DriverInfoSet.instance.data[driver].prefab, seat.position, seat.rotation, seat);
        myDriver = rider.GetComponent<Driver>();
        myDriver.myVehicle = this;
        myDriver.isGhost = bGhost;
    }

    /// <summary>
    /// The run begins: input takes over from the intro and the engine starts.
    /// </summary>
    public void GameStarted()
    {
        attractMode = false;
        crashed = cliffed = false;

        if (engineSoundSource != null)
        {
            if (runningClip != null)
                engineSoundSource.clip = runningClip;
            engineSoundSource.volume = runningVolume;
            engineSoundSource.loop = true;
            engineSoundSource.Play();
        }
    }

    /// <summary>
    /// Teleports the vehicle, rider included, and stops it turning.
    /// </summary>
    public void MoveVehicle(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
        rBody.angularVelocity = Vector3.zero;
        lastVelocity = rBody.velocity;
    }

    void FixedUpdate()
    {
        airborne = !Physics.Raycast(comXForm != null ? comXForm.position : rBody.position, Vector3.down, groundCheckDistance);

        // Before the crash this is the speed the rider is thrown with, and CollisionManager
        // compares it with the speed after an impact.
        if (!crashed)
            lastVelocity = rBody.velocity;

        if (bGhost || attractMode || crashed || cliffed || !GameManager.gameStarted || BrakesReplayManager.PlayingReplay())
        {
            lastInputvalue = 0f;
            return;
        }

        // Steering only pushes sideways while the wheels touch the ground; the brakes have failed,
        // so there is nothing to slow down with.
        lastInputvalue = InputManager.tiltInput;
        if (!airborne && lastInputvalue != 0f)
            rBody.AddForce(rBody.transform.right * lastInputvalue * steerForce, ForceMode.Acceleration);
    }

    void Update()
    {
        // Engine pitch follows speed: standing still is 1, and 24 m/s (the launch speed) is 1.5.
        if (engineSoundSource != null && !crashed)
            engineSoundSource.pitch = 1f + rBody.velocity.magnitude / (2f * startVelocity);
    }

    /// <summary>
    /// True when a shield or any armor point would take the hit instead of the car.
    /// </summary>
    public bool CouldSurviveHit()
    {
        if (crashed || abilityManager == null || !abilityManager.enabled)
            return false;

        return abilityManager.IsAbilityActive(Ability.Shield) || abilityManager.GetCurrentArmorPoints() > 0;
    }

    public void TakeHit()
    {
        TakeHit(comXForm != null ? comXForm.position : rBody.position);
    }

    /// <summary>
    /// A shield shrugs the hit off; otherwise one armor point breaks off at the hit point.
    /// </summary>
    public void TakeHit(Vector3 hitPoint)
    {
        if (!CouldSurviveHit() || abilityManager.IsAbilityActive(Ability.Shield))
            return;

        abilityManager.DeactivateAbility(Ability.Armor);
        if (FXManager.instance != null)
            FXManager.instance.CreateFX(FXManager.FXType.ArmorBreak, hitPoint, Quaternion.identity);
    }

    /// <summary>
    /// Ends the drive: the rider is thrown out and, for the player's car, onVehicleCrashed is
    /// raised. softCrash drops the rider at the car's speed instead of launching him; noEffects
    /// skips the impact sparks.
    /// </summary>
    public void Crash(Vector3 point, Quaternion rotation, bool softCrash, bool noEffects)
    {
        if (crashed)
            return;

        crashed = true;
        lastInputvalue = 0f;

        if (!noEffects && FXManager.instance != null)
            FXManager.instance.CreateFX(FXManager.FXType.Spark, point, rotation);

        if (engineSoundSource != null)
            engineSoundSource.Stop();

        if (myDriver != null)
            myDriver.Eject(!softCrash);

        if (!bGhost && onVehicleCrashed != null)
            onVehicleCrashed();
    }

    /// <summary>
    /// The car has left the track over a cliff; the rider stays on board until it lands.
    /// </summary>
    public void Cliffed()
    {
        if (cliffed || crashed)
            return;

        cliffed = true;

        if (!bGhost && onVehicleCliffed != null)
            onVehicleCliffed();
    }

    /// <summary>
    /// Blows the car up in place: an explosion and a kick upwards, without ending the run.
    /// </summary>
    public void Explode()
    {
        Vector3 centre = comXForm != null ? comXForm.position : rBody.position;
        if (FXManager.instance != null)
            FXManager.instance.CreateFX(FXManager.FXType.Explosion, centre, Quaternion.identity);
        rBody.AddForce(Vector3.up * explodeForce, ForceMode.VelocityChange);
    }

    /// <summary>
    /// For show copies (prize crates, gifts): silent, no particles and no power-ups.
    /// </summary>
    public void DisableEffects()
    {
        if (engineSoundSource != null)
        {
            engineSoundSource.Stop();
            engineSoundSource.enabled = false;
        }

        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            ps.gameObject.SetActive(false);

        if (abilityManager != null)
            abilityManager.enabled = false;
    }

    /// <summary>
    /// Hidden from the cockpit camera, shown from every other view.
    /// </summary>
    public void ShowWindScreen(bool show)
    {
        if (windscreen != null)
            windscreen.SetActive(show);
    }

    /// <summary>
    /// Paints the car's own meshes, not the rider's, with one material (the shop's silhouette).
    /// </summary>
    public void ChangeMaterial(Material m)
    {
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            if (mr.GetComponentInParent<Driver>() == null)
                mr.sharedMaterial = m;
        }
    }

    /// <summary>
    /// Moves every rendered part, rider included, to one layer so a preview camera can cull by it.
    /// </summary>
    public void ChangeMeshLayer(int layer)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            r.gameObject.layer = layer;
    }
}
