using System;
using UnityEngine;

/// <summary>
/// The launcher's missile. While the missile power-up is on it flies straight ahead from the
/// launcher, blows up on the first thing it meets (or at the end of its range), breaks every
/// destructible prop within explosionRadius, and reloads on the launcher.
/// </summary>
public class Missile : MonoBehaviour
{
    /// <summary>Blast reach and strength, also read by the props a blast throws about.</summary>
    public static float explosionRadius = 8f;
    public static float explosionForce = 15f;

    [NonSerialized] public Transform parentXForm;

    public float speed = 60f;
    public float maxFlightTime = 1.5f;
    public float reloadTime = 0.75f;

    Collider myCollider;
    bool armed;
    bool flying;
    float flightTime;
    float reloadAt;
    int vehicleLayer, driverLayer, projectileLayer;

    void Awake()
    {
        myCollider = GetComponent<Collider>();
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        driverLayer = LayerMask.NameToLayer("Driver");
        projectileLayer = LayerMask.NameToLayer("Projectile");
    }

    void OnEnable()
    {
        VehicleAbilityManager.onPickupStatusChanged += ToggleArmed;
    }

    void OnDisable()
    {
        VehicleAbilityManager.onPickupStatusChanged -= ToggleArmed;
    }

    void ToggleArmed(Vehicle.Ability type, bool isOn)
    {
        if (type == Vehicle.Ability.Missiles)
            armed = isOn;
    }

    void Update()
    {
        if (flying)
        {
            transform.position += transform.forward * speed * Time.deltaTime;
            flightTime += Time.deltaTime;
            if (flightTime >= maxFlightTime)
                Explode();
        }
        else if (armed && Time.time >= reloadAt && parentXForm != null && GameManager.gameStarted)
        {
            flying = true;
            flightTime = 0f;
            transform.parent = null;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        int layer = other.gameObject.layer;
        if (flying && layer != vehicleLayer && layer != driverLayer && layer != projectileLayer)
            Explode();
    }

    void Explode()
    {
        if (FXManager.instance != null)
            FXManager.instance.CreateFX(FXManager.FXType.Explosion, transform.position, Quaternion.identity);

        if (myCollider != null)
        {
            foreach (Collider c in Physics.OverlapSphere(transform.position, explosionRadius))
            {
                DestructibleProp prop = c.GetComponentInParent<DestructibleProp>();
                if (prop != null)
                    prop.Destruct(myCollider, true);
            }
        }

        // Back on the launcher, ready for the next shot.
        flying = false;
        reloadAt = Time.time + reloadTime;
        if (parentXForm != null)
        {
            transform.parent = parentXForm;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }
}
