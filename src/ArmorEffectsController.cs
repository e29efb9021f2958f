using UnityEngine;

/// <summary>
/// The armor plating fitted over a car body. In a run each plate stands for one armor point and
/// drops off as hits take the points away.
/// </summary>
public class ArmorEffectsController : MonoBehaviour
{
    [Tooltip("One plate per armor point, in the order they are lost from last to first.")]
    public GameObject[] plates;

    /// <summary>
    /// Fits the plating to a body mesh: the plating is modelled in the body's own space, so it
    /// takes the body's place, turn and scale by hanging under it at the origin.
    /// </summary>
    public void SetScale(Transform body)
    {
        transform.parent = body;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    void OnEnable()
    {
        VehicleAbilityManager.onPickupStatusChanged += ArmorChanged;
    }

    void OnDisable()
    {
        VehicleAbilityManager.onPickupStatusChanged -= ArmorChanged;
    }

    void Start()
    {
        // In a run the plating starts bare; elsewhere (the showroom) it is shown whole.
        if (GameManager.instance != null)
            ShowPoints(0);
    }

    void ArmorChanged(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.Armor || GameManager.instance == null || GameManager.instance.playerVehicle.abilityManager == null)
            return;

        ShowPoints(GameManager.instance.playerVehicle.abilityManager.GetCurrentArmorPoints());
    }

    void ShowPoints(int points)
    {
        if (plates == null)
            return;
        for (int i = 0; i < plates.Length; i++)
            plates[i].SetActive(i < points);
    }
}
