/*
 * Editor-created asset grouping vehicles into sets, each with an ID, an icon and a list of
 * VehicleInfo items.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VehicleSets")]
public class VehicleSets : ScriptableObject {

   
    public Set[] sets;

    [System.Serializable]
    public class Set
    {
        public string ID;
        public Sprite icon;
        public VehicleInfo[] items;
    }
}
