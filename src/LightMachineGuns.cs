using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The car's machine guns. Each mount gets a gun; the guns show and fire while the LMG power-up is
/// on, shooting down the destructible props in line ahead of them.
/// </summary>
public class LightMachineGuns : MonoBehaviour
{
    public GameObject gunPrefab;
    public float range = 40f;
    public float fireInterval = 0.1f;
    public float shotForce = 10f;

    readonly List<Transform> guns = new List<Transform>();
    bool firing;
    float nextShot;

    /// <summary>
    /// Puts a gun on the mount, hidden until the power-up turns on.
    /// </summary>
    public void AttachGunToMount(Transform mount)
    {
        if (gunPrefab == null)
        {
            guns.Add(mount);
            return;
        }

        GameObject gun = Instantiate(gunPrefab, mount.position, mount.rotation, mount);
        gun.SetActive(firing);
        guns.Add(gun.transform);
    }

    void OnEnable()
    {
        VehicleAbilityManager.onPickupStatusChanged += ToggleGuns;
    }

    void OnDisable()
    {
        VehicleAbilityManager.onPickupStatusChanged -= ToggleGuns;
    }

    void ToggleGuns(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.LMG)
            return;

        firing = isOn;
        if (gunPrefab != null)
        {
            foreach (Transform gun in guns)
                gun.gameObject.SetActive(isOn);
        }
    }

    void Update()
    {
        if (!firing || Time.time < nextShot || GameManager.instance == null || GameManager.instance.playerVehicle.crashed)
            return;

        nextShot = Time.time + fireInterval;
        foreach (Transform gun in guns)
        {
            RaycastHit hit;
            if (!Physics.Raycast(gun.position, gun.forward, out hit, range))
                continue;

            DestructibleProp prop = hit.collider.GetComponentInParent<DestructibleProp>();
            if (prop != null)
                prop.Shot(gun.forward, shotForce);
        }
    }
}
