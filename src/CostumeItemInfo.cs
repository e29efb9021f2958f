/*
 * Describes one costume asset: its store id, pricing, driver, crash effects, props, and the paths
 * used to build it on a doll. The serialization callbacks keep isCockup in step with
 * CostumeInfoSet.cockupArray. GetId turns the raw id into the prefixed key that CostumeInfoSet
 * indexes by. Cost and coin-purchase rules defer to a bundled vehicle when one is set, and that
 * vehicle is found lazily through VehicleInfoSet. label passes the translated name through a fixed
 * table of name replacements.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
[CreateAssetMenu(fileName="NewCostumeItemInfo")]
public class CostumeItemInfo : ScriptableObject, ISerializationCallbackReceiver
{
	/// <summary>
	/// Position in CostumeInfoSet.data, assigned by CostumeInfoSet.OnEnable and not saved with the
	/// asset.
	/// </summary>
	[NonSerialized]
	public int index;
	
	[TooltipAttribute("The product_id, as used by the App Store and Google Play.")]
	[SerializeField]
	string id;
	
	/// <summary>
	/// Set number that CostumeInfoSet.GetThemeLocationCostumes compares against a theme location.
	/// It defaults to -1.
	/// </summary>
	public int set = -1;
	
	[TooltipAttribute("The tier of product pricing")]
	public bool premium;
	
	[TooltipAttribute("The type of object trail to spawn in on crash, if any.")]
	public ObjectTrail.Trail objectTrail = ObjectTrail.Trail.None;
	
	[TooltipAttribute("The type of special effect system to spawn in on crash, if any.")]
	public CrashEffect.Effect specialAbility;
	
	[TooltipAttribute("If any of the suits have irregular backs, these values need to be tuned to make the jetpack sit nicely on them.")]
	public float jetpackYOffset;
	public float jetpackXRotation;
	
	[TooltipAttribute("The bonus coins the player gets when purchasing this costume")]
	public int bonusCoins;
	
	[TooltipAttribute("Which driver this costume is for (0=Phil, 1=Anita).")]
	public int driver;
	
	[TooltipAttribute("The name of the FBX it's referring to")]
	public string fbxName;
	
	[TooltipAttribute("The name of the animation controller to use")]
	public string animName;
	
	[TooltipAttribute("Should this be available in the store?")]
	public bool available_store = true;
	
	[TooltipAttribute("Should this be available in the prize pool?")]
	public bool available_prizepool = true;
	
	[TooltipAttribute("Set this to be greater than -1 to override the coin cost set by the category to be unique for this costume")]
	public int overrideCoinCost = -1;
	
	[TooltipAttribute("Set this to be greater than -1 to override if you can purchase this costume with coins (0=false, 1=true)")]
	public int overrideCanPurchaseCoins = -1;

	[SerializeField]
	private string bundledVehicleID;
	/// <summary>
	/// Cache for bundledVehicle, filled on first read. As a private field without SerializeField,
	/// Unity does not save it.
	/// </summary>
	VehicleInfo _bundledVehicle;
	
	public VehicleInfo bundledVehicle
	{
		get
		{
			if (string.IsNullOrEmpty (bundledVehicleID))
			{
				return null;
			}
			// Once the lookup returns a non-null vehicle, it is reused. A null result is looked up
			// again on the next read.
			if (_bundledVehicle == null)
			{
				_bundledVehicle = VehicleInfoSet.instance.GetData (bundledVehicleID);
			}
			return _bundledVehicle;
		}
	}
	
	public string label {
		get
		{
			return Chineization(Translation.Get (id));
		}
	}
	
	public bool active
	{
		get
		{
			// A costume counts as active if it can appear in the store or in the prize pool.
			return available_store || available_prizepool;
		}
	}
	
	[Serializable]
	public struct Prop
	{
		public GameObject item;
		public Costume.Limb location;
		public Vector3 localPosition;
		public Vector3 localRotation;
	}
	
	public Prop[] props;


	
	[SerializeField]
	private bool isCockup;
	
	/// <summary>
	/// Builds the key that CostumeInfoSet uses: "bk." plus the id, with ".cu" added when isCockup
	/// is set. Id "x" gives "bk.x" or "bk.x.cu". A null id is returned as null.
	/// </summary>
	public string GetId ()
	{
		if (id != null)
		{
			if (isCockup)
			{
				return "bk." + id + ".cu";
			}
			return "bk." + id;
		}
		
		return id;
	}

	/// <summary>
	/// isCockup is recomputed on both save and load, so it follows the current cockupArray even if
	/// that array changed after the asset was saved.
	/// </summary>
	public void OnBeforeSerialize ()
	{
		CheckCockup();
	}

	public void OnAfterDeserialize ()
	{
		CheckCockup();
	}
	
	public void CheckCockup()
	{	
		if (id == null){ isCockup = false; return;}
		// Matches the prefixed id, without the ".cu" suffix, against cockupArray. A null id gives
		// false.
		isCockup = Array.IndexOf(CostumeInfoSet.cockupArray, "bk." + id) >= 0;
	}
	
	public GameObject LoadPrefab ()
	{
		return BrakesBundleManager.LoadCostumePrefabSync (this);
	}
	
	/// <summary>
	/// Copies meshes from a fresh instance of the costume prefab onto the doll, pairing them by
	/// order. The doll's MeshFilters whose parent is not named Head are taken in hierarchy order,
	/// and the i-th prefab mesh goes onto the i-th of them. The temporary instance is then
	/// destroyed, and the same doll object is returned.
	/// </summary>
	public GameObject ApplyCostume (GameObject doll)
	{
		MeshFilter[] meshes = doll.GetComponentsInChildren<MeshFilter>();
		GameObject asset = (GameObject)UnityEngine.Object.Instantiate(LoadPrefab ());
		MeshFilter[] meshes2 = asset.GetComponentsInChildren<MeshFilter>();
		List<MeshFilter> tempMesh=new List<MeshFilter>();
		for(int i=0; i<meshes.Length; i++)
		{
			if(meshes[i].transform.parent.name!="Head"){
				tempMesh.Add(meshes[i]);
			}
		}
		for(int i=0;i<meshes2.Length;i++){
			tempMesh[i].sharedMesh=meshes2[i].mesh;
			
		}
		UnityEngine.Object.Destroy (asset);
		return doll;
	}
	
	public string GetAnimationPath ()
	{
		return "Common/Costumes/Animations/" + animName;
	}
	
	public string GetDollPath()
	{
		// Driver 0 selects the male doll path, and any other value selects the female one.
		return "Common/Costumes/Doll" + (driver == 0 ? "Male" : "Female");
	}
	
	public int GetCoinsCost ()
	{
		// Cost is chosen in this order: the bundled vehicle's cost, then overrideCoinCost when it
		// is 0 or more, then 400 if premium, otherwise 200. With no vehicle, an override of -1 and
		// premium set, the cost is 400.
		if (bundledVehicle != null)
		{
			return bundledVehicle.GetCoinsCost ();
		}
		
		if (overrideCoinCost > -1){ return overrideCoinCost; }
		
		if (premium){ return 400; }
		return 200;
	}
	
	public bool GetCanPurchaseWithCoins ()
	{
		if (bundledVehicle != null)
		{
			return bundledVehicle.GetCanPurchaseWithCoins ();
		}
		
		// With no bundled vehicle, coin purchase is off unless overrideCanPurchaseCoins is exactly
		// 1. The values -1 and 0, and any other value, all give false.
		if (overrideCanPurchaseCoins == -1)
		{
			return false;
		}
		return overrideCanPurchaseCoins == 1;
	}
	
	public Prop GetPropForLocation (Costume.Limb location)
	{
		// Returns the first prop at that limb. If there is none, Array.Find gives a default Prop
		// whose item is null.
		return Array.Find(props, (Prop prop)=>
		{ 
			return prop.location == location;
		});
	}
	
	public string GetCostumeID ()
	{
		return id;
	}
	
	public string GetBundledVehicleID ()
	{
		return bundledVehicleID;
	}
	/// <summary>
	/// Replaces known English names from Translation.Get with fixed Chinese ones, and any name
	/// containing "Helper" with a single shared name. The first match wins, and a string that
	/// matches nothing is returned unchanged.
	/// </summary>
	private string Chineization(string str = null){
		if(str.Equals("The Miller")){str="米勒";}
		else if(str.Equals("The Sprint")){str="全迈";}
		else if(str.Equals("The Crowbar")){str="库巴";}
		else if(str.Equals("The Graverobber")){str="快德利";}
		else if(str.Equals("The Megola")){str="迈格拉";}
		else if(str.Equals("The Hog")){str="奥格";}
		else if(str.Equals("The Reynolds")){str="雷诺";}
		else if(str.Equals("The Striker")){str="前锋";}
		else if(str.Equals("The Roczen")){str="洛肯";}
		else if(str.Equals("The Tribe")){str="贝克";}
		else if(str.Equals("The Mecha")){str="机甲";}
		else if(str.Equals("The Senpai")){str="森派";}
		else if(str.Equals("The Shotgun")){str="猎枪";}
		else if(str.Equals("The Brando")){str="布兰多";}
		else if(str.Equals("The Stallion")){str="牧马";}
		else if(str.Equals("The River")){str="里佛";}
		else if(str.Equals("The Monster")){str="巨人";}
		else if(str.Equals("The Sparkle")){str="耀莱";}
		else if(str.Equals("The Audrey")){str="奥德利";}
		else if(str.Equals("The Haruko")){str="神威";}
		else if(str.Equals("The Knight")){str="爵威";}
		else if(str.Equals("The Knight")){str="青锋";}
		else if(str.Equals("The Gremling")){str="小精灵";}
		else if(str.Equals("The Carrasco")){str="卡拉索";}
		else if(str.Equals("The Rossi")){str="罗西";}
		else if(str.Equals("The Ray")){str="雷蒙德";}
		else if(str.Equals("The Real OJ")){str="奥基瓦";}
		else if(str.Equals("The McCarthy")){str="麦卡锡";}
		else if(str.Equals("The Mario")){str="马力";}
		else if(str.Equals("The Green Machine")){str="绿机";}
		else if(str.Equals("The Drifter")){str="飘逸";}
		else if(str.Equals("The Oceana")){str="奥希";}
		else if(str.Equals("The Infiltrator")){str="渗透者";}
		else if(str.Equals("The Canary")){str="卡纳里";}
		else if(str.Equals("The Alfie")){str="阿尔菲";}
		else if(str.Equals("The Mcgregor")){str="麦格雷";}
		else if(str.Equals("The Bloom")){str="布鲁姆";}
		else if(str.Equals("The Reed")){str="列德";}
		else if(str.Equals("The Chili")){str="智利";}
		else if(str.Equals("The Barcia")){str="巴尔恰";}
		else if(str.Equals("The Sheen")){str="查理";}
		else if(str.Equals("The Falcon")){str="猎鹰";}
		else if(str.Equals("The Lorenzo")){str="劳伦斯";}
		else if(str.Equals("The Scorpian")){str="蝎子";}
		else if(str.Equals("The Reign")){str="主宰";}
		else if(str.Equals("The Pursuer")){str="地狱";}
		else if(str.Equals("The Ghost")){str="幽灵";}
		else if(str.Equals("The Captain")){str="首领";}
		else if(str.Equals("The Venom")){str="毒液";}
		else if(str.Equals("The Swoop")){str="猛力";}
		else if(str.Equals("The Shatter")){str="破坏王";}
		else if(str.Equals("The Speeder")){str="变速精灵";}
		else if(str.Equals("The Infinity")){str="飞燕";}
		else if(str.Equals("The Steampunk")){str="蒸汽朋克";}
		else if(str.Equals("The Ridley")){str="雷德利";}
		else if(str.Equals("The Growler")){str="咆哮者";}
		else if(str.Equals("The Wild")){str="狂野";}
		else if(str.Equals("The Sleigher")){str="飞驰";}
		else if(str.Equals("The Sinner")){str="救赎";}
		else if(str.Equals("The Beat")){str="贝特";}
		else if(str.Equals("The Breeze")){str="布雷兹";}
		else if(str.Contains("Helper")){str="卡麦";}
		return str;
	}

}
