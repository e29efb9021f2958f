/*
 * Loads game prefabs and sprites from asset bundles held in a static BundleCache, so InitAsync
 * must finish as a coroutine before any Load call. InitAsync builds the cache, gives it a config
 * read from Resources, and scans local storage, refilling from a packed resource and rescanning
 * until the cache reports ready. The prefab loaders load "common.base" on first use, then the
 * requested bundle, which they keep in a dictionary per kind so later calls reuse it. Editor-only
 * helpers rebind shaders by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BrakesBundleManager
{
	private const string BUNDLE_CACHE_NAME = "gamedata";
	private const string BUNDLE_RES_CONFIG_PATH = "{0}/gamedataConfig";
	private const string BUNDLE_RES_PACK_PATH = "{0}/gamedata";	
	
	private static string currentTheme = null;
	/// <summary>
	/// Stays null until InitAsync runs, so IsReady returns false before then.
	/// </summary>
	public static BundleCache bundleCache = null;
	
	private static AssetBundle commonAB = null;
	private static Dictionary<string, AssetBundle> vehicleBundles = new Dictionary<string, AssetBundle>();
	private static Dictionary<string, AssetBundle> costumeBundles = new Dictionary<string, AssetBundle>();

	/// <summary>
	/// Calls to this method are compiled out wherever UNITY_EDITOR is not defined; each renderer's
	/// shared material gets the shader found under its own name.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void PatchShaders( GameObject prefab ) {
		foreach (var cur in prefab.GetComponentsInChildren<Renderer>()) {
			if (cur.sharedMaterial != null) {
				cur.sharedMaterial.shader = Shader.Find(cur.sharedMaterial.shader.name);
			}
		}
	}
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void PatchShaders( AssetBundle bundle ) {
		var materials = bundle.LoadAllAssets<Material>();
		foreach (var cur in materials) {
			cur.shader = Shader.Find(cur.shader.name);
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void PatchSkyboxShader() {
		// Unity editor seems unwilling to load the skybox shader correctly from the bundle.
		RenderSettings.skybox.shader = Shader.Find(RenderSettings.skybox.shader.name);
	}
	
	public static bool IsReady() { return bundleCache != null && bundleCache.IsReady(); }
	public static IEnumerator InitAsync()
	{
		bundleCache = new BundleCache(BUNDLE_CACHE_NAME);
		
		// load the config file
		ResourceRequest configReq = Resources.LoadAsync<TextAsset>(string.Format(BUNDLE_RES_CONFIG_PATH, Global.ResourceRoot));
		// Yielding the request makes the coroutine resume only after the config asset has loaded.
		yield return configReq;
		
		// The raw config text goes through DraranorKey.GetVerifiedString before the cache receives
		// it.
		string cfg = DraranorKey.GetVerifiedString(((TextAsset)configReq.asset).text);
		// The text has already been read out, so the asset can be unloaded before the config is
		// applied.
		Resources.UnloadAsset(configReq.asset);
		bundleCache.SetConfig(cfg, null);
		
		// try to scan from the packed local bundle on disk
		bundleCache.Scan();
		
		// if necessary, scan from the packaged gamedata fss in the APK
		while (!IsReady())
		{
			// Each pass populates storage from the packed resource, running the inner loader step
			// by step and passing on whatever it yields, then rescans; this repeats until IsReady
			// is true.
			IEnumerator fssLoader = bundleCache.PopulateFromResources(string.Format(BUNDLE_RES_PACK_PATH, Global.ResourceRoot));
			while (fssLoader.MoveNext()) yield return fssLoader.Current;
			
			// scan from local storage (now up-to-date)
			bundleCache.Scan();
		}
	}
	
	public static GameObject LoadVehiclePrefabSync( VehicleInfo vehicle ) {
		return LoadPrefabFromAssetBundleSync("vehicles." + GetBundleFromSet(vehicle.set), vehicleBundles, Global.ResourceRoot + "/Vehicles/" + vehicle.prefabName);
	}
	public static GameObject LoadVehicleGhostPrefabSync( VehicleInfo vehicle ) {
		return LoadPrefabFromAssetBundleSync("vehicles.ghosts", vehicleBundles, Global.ResourceRoot + "/Ghosts/" + vehicle.prefabNameGhost);
	}
	public static GameObject LoadCostumePrefabSync( CostumeItemInfo costume ) {
		string driverFirstName = DriverInfoSet.instance.data[costume.driver].driverFirstName;
		// The themed path is tried before the Common one, and the first path that yields a prefab
		// wins.
		string[] paths = { Global.ResourceRoot + "/Costumes/" + driverFirstName + "/" + costume.fbxName, "Common/Costumes/" + driverFirstName + "/" + costume.fbxName };
		return LoadPrefabFromAssetBundleSync("costumes." + GetBundleFromSet(costume.set), costumeBundles, paths);
	}
	public static GameObject LoadCostumeGhostPrefabSync() {
		return LoadPrefabFromAssetBundleSync("vehicles.ghosts", vehicleBundles, Global.ResourceRoot + "/Ghosts/GhostBlue_M");
	}

	/// <summary>
	/// The set is ignored, so vehicles always come from "vehicles.extra" and costumes from
	/// "costumes.extra".
	/// </summary>
	private static string GetBundleFromSet(int set) {
		return "extra";
	}
	private static GameObject LoadPrefabFromAssetBundleSync( string bundleName, Dictionary<string, AssetBundle> bundles, string prefabPath ) {
		return LoadPrefabFromAssetBundleSync( bundleName, bundles, new string[] { prefabPath } );
	}
	private static GameObject LoadPrefabFromAssetBundleSync( string bundleName, Dictionary<string, AssetBundle> bundles, string[] prefabPaths ) {
		// Loaded once, on the first prefab request, before the named bundle.
		if (commonAB == null)
			commonAB = bundleCache.LoadBundleSync("common.base");
		
		string bundleId = bundleName;

		AssetBundle bundle;
		// A bundle is loaded only the first time its name is requested; later calls reuse the
		// dictionary entry.
		if (!bundles.TryGetValue(bundleId, out bundle)) {
			bundle = bundleCache.LoadBundleSync( bundleName );
			bundles.Add( bundleId, bundle );
		}

		GameObject res = null;
		for( int i = 0; i < prefabPaths.Length; ++i ) {
			// With ResourceRoot "R" and vehicle prefab "Car", this looks up
			// "Assets/Resources/R/Vehicles/Car.prefab"; if no path matches, the method returns
			// null.
			res = bundle.LoadAsset<GameObject>( "Assets/Resources/" + prefabPaths[i] + ".prefab" );
			if( res != null ) {
				break;
			}
		}
		return res;
	}
		
	private static AssetBundleCreateRequest commonShadersReq = null;
	
	static AssetBundle logoBundle;
	public static Sprite LoadTitleLogo ( string name ) {
		// A name of "Night" gives ".../Logos/TitleLogoNight.png"; a null or empty name gives
		// ".../Logos/TitleLogo.png".
		string logoName = "Assets/Resources/" + Global.ResourceRoot + "/Logos/TitleLogo";
		if (!String.IsNullOrEmpty(name))
			logoName += name;
		logoName += ".png";
		if (logoBundle == null)
			logoBundle = bundleCache.LoadBundleSync("common.logos");
		return logoBundle.LoadAsset<Sprite>(logoName);
	}
}
