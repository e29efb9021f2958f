/*
 * Holds one replay's metadata parsed from a JSON dictionary and formats it for display, turning
 * stored ids into vehicle, costume and theme labels.
 */
using System;
using System.Collections.Generic;

public class ReplayMetaData
{
    public string id;
    public string dataURL;
    /// <summary>
    /// -1 means no rank; GetRank then returns an empty string.
    /// </summary>
    public int rank = -1;
    private int themeID;
    private int vehicleID;
    private int driverID;
    private int costumeID;
    public string name;
    public float distance;

    public void Parse(int r, Dictionary<string, object> scoreData)
    {
        rank = r;
        ParseMeta(scoreData);
    }

    public void ParseMeta(Dictionary<string, object> metaData)
    {
        // _id, data, score, theme, vehicle, driver and costume are required and throw
        // KeyNotFoundException when absent; user is optional.
        id = metaData["_id"] as string;
        dataURL = metaData["data"] as string;
        if (metaData.ContainsKey("user")) {
            name = (metaData["user"] as Dictionary<string, object>)["name"] as string;
        }
        // Score is divided by 1000 and truncated, e.g. 12345 gives 12.
        distance = (int)(Convert.ToInt32(metaData["score"]) / 1000f);
        
        themeID = Convert.ToInt32(metaData["theme"]);
        vehicleID = Convert.ToInt32(metaData["vehicle"]);
        driverID = Convert.ToInt32(metaData["driver"]);
        costumeID = Convert.ToInt32(metaData["costume"]);
    }

    public string GetName()
    {
        return name;
    }
    public string GetDistance()
    {
        return distance.ToString() + "m";
    }
    public string GetRank()
    {
        // Zero-based rank 0 shows as "1.".
        return (rank >= 0)? ((rank+1).ToString() +".") : string.Empty;
    }
    public string GetVehicle()
    {
        var v = VehicleInfoSet.instance.data[vehicleID];
        return v.label;
    }
    public string GetCostume()
    {
        var c = CostumeInfoSet.instance.data[costumeID];
        return c.label;
    }
    public int GetDriver()
    {
        return driverID;
    }
    public string GetTheme()
    {
        // -1 stands for a random theme and skips the lookup.
        if (themeID == -1) {
            return "Random";
        }
        var t = ThemeInfoSet.instance.data[themeID] as BrakesThemeInfo;
        return Translation.Get(t.themeUIname);
    }
}
