/*
 * Spawns a missile under missileRef and drives the launcher's Animator from pickup status. When
 * the Missiles ability turns on, the base is shown and Enable is triggered; turning it off or
 * onVehicleCliffed triggers Disable.
 */
using UnityEngine;

public class MissileLauncher : MonoBehaviour
{
    public GameObject missilePrefab;
    public Transform missileRef;

    GameObject baseObject;
    Animator animator;

    void Awake()
    {
        Missile missile = Instantiate<GameObject>(missilePrefab, missileRef.position, missileRef.rotation).GetComponent<Missile>();
        missile.transform.parent = missileRef;
        missile.parentXForm = missileRef;

        baseObject = transform.Find("Launcher_Base").gameObject;
        baseObject.SetActive(false);

        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// The handlers are subscribed only while enabled, so a disabled launcher ignores ability
    /// changes.
    /// </summary>
    void OnEnable()
    {
        VehicleAbilityManager.onPickupStatusChanged += ToggleLauncher;
        Vehicle.onVehicleCliffed += DisableLauncher;
    }

    void OnDisable()
    {
        VehicleAbilityManager.onPickupStatusChanged -= ToggleLauncher;
        Vehicle.onVehicleCliffed -= DisableLauncher;
    }

    void ToggleLauncher(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.Missiles)
        {
            return;
        }

        if (isOn)
        {
            // turn on base
            baseObject.SetActive(true);

            // state handles the rest
            animator.SetTrigger("Enable");
        }
        else
        {
            // do shutdown anim
            animator.SetTrigger("Disable");
        }
    }

    void DisableLauncher()
    {
        animator.SetTrigger("Disable");
    }

    /// <summary>
    /// The off path only triggers the animator, so the base stays active until this runs.
    /// </summary>
    void DisableBase()
    {
        baseObject.SetActive(false);
    }
}
