/*
 * Fills a bundle tile: the bundle name, the ability icons of its vehicles and the press action.
 * Awake maps ability icons by enum value. Show looks up each vehicle id in VehicleInfoSet, turns
 * on the icon for each ability present and rebinds the button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PackOverviewItem : MonoBehaviour {
    Transform   xForm;
    GameObject[] abilityIcons;
    GameObject piggybankIcon;
    Text        label;
    Text        price;
    Image       icon;
    Button      button;
    VehicleInfo[] bundleVehicles;

    void Awake()
    {
        xForm = transform.Find("Root");
        Transform objectIcons    = xForm.Find("SpecialAbilities");
        // The money child is excluded from the count.
        abilityIcons             = new GameObject[objectIcons.childCount - 1]; //minus for money icon
        for (int i = 0; i < abilityIcons.Length; i++)
        {
            // Child names must match Vehicle.Ability names for values 0 to count-1, since each
            // icon is found by the enum name of its index.
            abilityIcons[i] = objectIcons.Find(((Vehicle.Ability)i).ToString()).gameObject;
        }
        piggybankIcon  = objectIcons.Find("Money").gameObject;
        label          = xForm.Find("Label").GetComponent<Text>();
        button         = xForm.GetComponentInChildren<Button>();
        price          = xForm.Find("Price").GetComponent<Text>();
    }

    public void Show(string[] itemIds, string name, UnityAction onPress)
    {
        bundleVehicles = new VehicleInfo[itemIds.Length];
        VehicleInfoSet set = VehicleInfoSet.instance;
        int index;
        for (int i = 0; i < bundleVehicles.Length; i++)
        {
            index              = set.GetIndex(itemIds[i]);
            bundleVehicles[i]  = set.data[index];
        }

        label.text           = name;
        // Every icon is hidden first, so a reused tile shows only this bundle's abilities.
        // Vehicles that share an ability turn on the same icon.
        for (int i = 0; i < abilityIcons.Length; i++)
        {
            abilityIcons[i].SetActive(false);
        }
        piggybankIcon.SetActive(false);
        for (int i = 0; i < bundleVehicles.Length; i++)
        {
            Vehicle.Ability ability  = bundleVehicles[i].specialAbility;
            if (ability == Vehicle.Ability.None)
            {
                continue;
            }

            if (bundleVehicles[i].index == 43) //Piggy Bank
            {
                piggybankIcon.SetActive(true);
                continue;
            }

            abilityIcons[(int)ability].SetActive(true);
            
        }
        // Clearing the listeners keeps repeated Show calls from stacking handlers, so one press
        // fires only the latest action.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onPress);
    }
}
