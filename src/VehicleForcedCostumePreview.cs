/*
 * Shows one of two driver dolls wearing a given costume for preview, where driver 0 selects the
 * male child doll and 1 the female. Clear restores the current driver's saved costume.
 */
using UnityEngine;

public class VehicleForcedCostumePreview : MonoBehaviour {

    private Costume[] driverDolls;

    void Awake () {
        driverDolls = new Costume[] {
            transform.Find("DollMale").GetComponent<Costume>(),
            transform.Find("DollFemale").GetComponent<Costume>()
        };
    }

    public void SetOverride(int driver, GameObject costume, bool clear = false) {
        for (int i = 0; i < 2; i++) driverDolls[i].gameObject.SetActive(i == driver);
        driverDolls[driver].SetCustomCostume(costume);
        // The clear path skips the new-costume animation trigger.
        if(!clear) driverDolls[driver].GetComponent<Animator>().SetTrigger("OnNewCostume");
    }

    public void Clear() {
        int driver = GameData.GetDriver();
        GameObject prefab = CostumeInfoSet.instance.data[GameData.GetCostume(driver)].LoadPrefab();
        SetOverride(driver, GameObject.Instantiate(prefab), true);
    }
    	
}
