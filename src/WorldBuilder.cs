/*
 * Builds an endless track ahead of a moving target by chaining pooled section prefabs whose names
 * come from a rule-driven symbol sequence, and returns sections to the pool once the target is far
 * past them. Awake fixes the random seed, loads the layout and prop rules, fills a per-scene prop
 * pool and a section pool that survives scene loads and is tagged with the theme it was built for,
 * then creates the sequence producer. Start picks up the scene's start section, StartBuild fills
 * the first stretch, and Update then adds or removes at most one section per frame. Active
 * sections form a doubly linked list from firstSection to lastSection. WorldBuilderRecordingInfo
 * stores the seed and rule hashes in a versioned binary form and checks that matching rules can
 * still be found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

#pragma warning disable 0168

/// <summary>
/// Binary record of the seed and the two rules hashes needed to rebuild the same world.
/// </summary>
public class WorldBuilderRecordingInfo {
    // NOTE: make sure to update this for bidirectional read/writes.
    private const int SAVE_FILE_VERSION = 1;
    
    public int seed;
    public string rulesHash, propRulesHash;

    private void SetInfo(string rulesHash, string propRulesHash) {
        this.rulesHash = rulesHash;
        this.propRulesHash = propRulesHash;
    }

    public void Read(BinaryReader bin) {
        // The version is stored as an unsigned 16-bit value; any version other than 1 is skipped
        // and the fields keep their current values.
        int v = bin.ReadUInt16();

        if (v == 1) ReadV1(bin);
    }

    private void ReadV1(BinaryReader bin) {
        seed = bin.ReadInt32();
        rulesHash = bin.ReadString();
        propRulesHash = bin.ReadString();
    }
    
    public void Write(BinaryWriter bin) {
        // Field order must match ReadV1 exactly: version, seed, rules hash, prop rules hash.
        bin.Write((ushort)SAVE_FILE_VERSION);
        bin.Write(seed);
        bin.Write(rulesHash);
        bin.Write(propRulesHash);
    }

    private bool GetHashValid(string path, string hash) {
        // Valid when the hash of the file now on disk equals the stored one, or otherwise when
        // cached rules with the stored hash exist.
        GenerationRules.GetContentsAndHashOfFile(path, out string _, out string found);

        if (!DraranorString.Compare(hash, found)) {
            if (GenerationRules.GetContentsOfCachedRules(out string _, hash)) {
                return true;
            }
            return false;
        }

        return true;
    }

    public bool VerifyRulesCanLoad() {
        // Both files must pass, and the prop rules are not checked at all if the main rules fail.
        return GetHashValid(Global.ResourceRoot + "/rules", rulesHash)
            && GetHashValid(Global.ResourceRoot + "/prop_rules", propRulesHash);
    }
}

public class WorldBuilder : MonoBehaviour {

    /// <summary>
    /// Set by Awake and cleared in OnDestroy only while it still points at that same instance.
    /// </summary>
    public static WorldBuilder instance;

    /// <summary>
    /// Raised in AddSection after a section is taken from the pool and before it is positioned or
    /// generated.
    /// </summary>
    public static event Action<WorldSection> onWorldSectionAdded;

    /// <summary>
    /// Subtracted along forward from the previous section's end, so a positive value pulls each new
    /// section back to overlap its predecessor.
    /// </summary>
    public float sectionZOffset;
    public static string axiom = "Level";

    /// <summary>
    /// Sections keep being added while the last section's end is less than this many units ahead of
    /// the target.
    /// </summary>
    public int minDistanceFromEnd = 140;
    /// <summary>
    /// The first section is released once its end lies more than this many units behind the target.
    /// </summary>
    public int minDistanceFromStart = 120;

    private Transform target;
    public int stepCount;

    public VertexBakeConfig bakeConfig;
    public Light bakeLight;

    /// <summary>
    /// Static so the pool outlives the scene; sectionsPoolTheme records the theme index its
    /// sections were built for, with -1 meaning torn down or unset.
    /// </summary>
    private static ObjectPool sectionsPool;
    private static int sectionsPoolTheme = -1;

    private WorldSection firstSection;
    private WorldSection lastSection;

    private static GenerationRules rules, prop_rules;
    private static int rulesState;

    private SequenceProducer sequence;
    private System.Random rng;

    public static string rulesHash, propRulesHash;
    /// <summary>
    /// Reset to -1 in Awake; a GetRNGSeed handler may set it to replay a seed, otherwise Awake
    /// picks a fresh one.
    /// </summary>
    public static int rngSeed = -1;

    public static Action GetRNGSeed;
    /// <summary>
    /// Extra state names whose logic state is OR-ed into the sequence state on top of the theme's
    /// flags.
    /// </summary>
    public static string[] additionalState;

    public ObjectPool propsPool;



    public GameObject GetPrefab(string propName) {
        return propsPool.GetPrefab(propName);
    }

    public GameObject GetProp(string propName) {
        return propsPool.GetObject(propName);
    }

    /// <summary>
    /// Without a prop pool the prop is destroyed instead of recycled.
    /// </summary>
    public void DespawnProp(GameObject prop) {
        if (propsPool != null) {
            propsPool.ReleaseObject(prop);
        }
        else {
            Destroy(prop);
        }
    }

    
    
    public static void UnloadSectionMeshes(int exceptTheme=-1) {
        // A negative index passes null; otherwise the name of the theme whose bakes are to be
        // kept.
        string exceptName = (exceptTheme<0) ? null : ThemeInfoSet.instance.data[exceptTheme].name;
        VertexBakeConfig.UnloadAllBakes(exceptName);
    }

    public void CleanUpScene() {
        // Nothing was built if the section pool was never created.
        if (sectionsPool == null) return;
        
        // HACK: return start section to pool first because CleanupScene may be called 2+ times and don't want to NPE
        GameObject startSection = GameObject.Find("StartSection");
        WorldSection startSectionScript = (startSection != null) ? startSection.GetComponent<WorldSection>() : null;
        
        // The start section belongs to the scene, so it is torn down and hidden but never released
        // into the pool.
        if (startSectionScript != null) {
            startSectionScript.next = null;
            startSection.SetActive(false);
            startSectionScript.TearDown();
        }
        
        WorldSection ws = firstSection;

        while (ws != null) {
            // Next is saved before the links are cleared, because clearing them first would end
            // the walk.
            WorldSection tempNext = ws.next;
            
            ws.previous = null;
            ws.next = null;
            
            ws.gameObject.SetActive(false);
            ws.TearDown();
            sectionsPool.ReleaseObject(ws.gameObject);
            
            ws = tempNext;
        }

        firstSection = null;
        lastSection = null;
        // Clearing target stops Update from calling UpdateSections on the emptied list.
        target = null;
    }

    public static void ThemeTearDown() {
        // Acts only after the current theme index has moved away from the one the pool was built
        // for.
        if (sectionsPool != null && sectionsPoolTheme != ThemeInfo.currentIndex) {
            
            // Despawn from sections pool everything that matches theme index
            // This is bad, but we have to do it.
            // Sections will try to do regenerateThematicStuffOperations when the themeIndex of the sectionspool mismatches
            // and one of the pooled sections is despawned.
            Transform sp = sectionsPool.transform;
            for(int i=0;i<sp.childCount;i++) {
                WorldSection ws = sp.GetChild(i).GetComponent<WorldSection>();
                if (ws != null) ws.ThemeTearDown();
            }

            // -1 never matches a theme index, so the next Awake takes the regeneration path for
            // the pool.
            sectionsPoolTheme = -1;
        }
    }


    public static IEnumerator PreloadAsync() {
        // Loading prefabs from the resources folder means we defer actual loading of the prefabs
        // until they are instantiated in the pool.
        // Hence we pay the load cost up front during the splashscreen's show expense.

        HashSet<string> assetPaths = new HashSet<string>();
        // Names go into a set so a prop that appears twice is loaded only once.
        foreach (GameObject prefab in Resources.LoadAll<GameObject>("Common/Props")) {
            assetPaths.Add("Common/Props/" + prefab.name);
        }

        foreach(var path in assetPaths) {

            // Loads run one at a time, polling once per frame until each request reports full
            // progress.
            ResourceRequest res = Resources.LoadAsync<GameObject>(path);

            while(res.progress < 1) yield return null;

            // We don't need the actual assets, we loaded 'em to get 'em loaded.
        }
    }

    private void Awake() {
        instance = this;
        bakeConfig.Load(ThemeInfoSet.instance.data[ThemeInfo.currentIndex].name);

        // Handlers of GetRNGSeed run synchronously and may write rngSeed; a value still negative
        // afterwards means none was supplied.
        rngSeed = -1;
        GetRNGSeed?.Invoke();

        if (rngSeed < 0) {
            rng = new System.Random();
            // System.Random.Next never returns a negative value, so the chosen seed passes the
            // same check and can be recorded for replay.
            rngSeed = rng.Next();
        }
        // The generator is always rebuilt from rngSeed, so the whole layout can be reproduced from
        // that one number.
        rng = new System.Random(rngSeed);

        // Load RULES
        LoadRules();
        LoadPropRules();
        
        // Generate Sections Pool
        var commonProps = Resources.LoadAll<GameObject>("Common/Props");
        var specialisedProps = Resources.LoadAll<GameObject>(Global.ResourceRoot + "/Props");

        var propSets = new[] { commonProps, specialisedProps };
        
        var poolGo = new GameObject();
        poolGo.name = "Prop_Pool";
        propsPool = poolGo.AddComponent<ObjectPool>();
        // The prop pool is rebuilt in every scene and holds prefabs from both the common and the
        // theme-specific folders.
        propsPool.Init(propSets, true);
        
        // (If the pool is prepopulated, but scene has unloaded, regen sections)
        if (sectionsPool != null && sectionsPoolTheme != ThemeInfo.currentIndex) {
            Transform sp = sectionsPool.transform;
            for(int i=0;i<sp.childCount;i++) {

                WorldSection ws = sp.GetChild(i).GetComponent<WorldSection>();

                // If we cannot safely eradicate a sectionpool preload in advance attempt to reduce lag spikes:
                if (ws == null || !ws.TryRegenerate()) {
                    // One pooled section that cannot be rebuilt from cached bakes for the new
                    // theme discards the whole pool, which is then recreated below from the
                    // theme's section prefabs.
                    Destroy(sectionsPool.gameObject);
                    sectionsPool = null;
                    break;
                }
            }

            // Also set after the pool was discarded; the branch below sets it again when it builds
            // the new pool.
            sectionsPoolTheme = ThemeInfo.currentIndex;
        }

        // Re-use persisting pool not present in the scene.
        if (sectionsPool == null) {
            GameObject[] sectionSet = Resources.LoadAll<GameObject>(Global.ResourceRoot + "/Sections");
            var go = new GameObject();
            // Kept across scene loads so later scenes with the same theme can reuse the pooled
            // sections.
            DontDestroyOnLoad(go);
            go.name = "Section_Pool";
            sectionsPool = go.AddComponent<ObjectPool>();
            sectionsPool.Init(sectionSet, true);
            sectionsPoolTheme = ThemeInfo.currentIndex;
        }
        
        // Logic states are bit sets, so OR-ing merges the theme flags with any additional state.
        int state = rules.GetLogicState(ThemeInfo.current.stateFlags);
        if (additionalState != null) {
            state |= rules.GetLogicState(additionalState);
        }

        sequence = new SequenceProducer(rules, axiom, rng, state);
        VertexBakeConfig.SaveAllBakes();
    }

    private void OnDestroy() {
        // Bit hacky, EX pool stays alive, but EX section pools don't, seems inconsistent
        CleanUpScene();

        if (this == instance) {
            instance = null;
        }
    }

    private void Start() {
        // HACK: Assumes startsection is present in scene
        var startSection = GameObject.Find("StartSection");
        WorldSection startSectionScript = (startSection != null) ? startSection.GetComponent<WorldSection>() : null;

        // Without a start section lastSection stays null, and StartBuild depends on it.
        if (startSectionScript == null) return;

        lastSection = startSectionScript;
    }
    
    public void StartBuild(Transform target) {
        this.target = target;

        WorldSection ws = lastSection;
        // The start section is generated here rather than in AddSection because it never came from
        // the pool.
        ws.Generate(rng.Next());
        
        float z = target.position.z;
        
        // The counter advances only while the distance test passes, so at most 40 sections are
        // added; with the target at z 0, minDistanceFromEnd 140, a start section ending at z 50
        // and 50-unit sections, two are added, ending at 100 and then 150.
        for (int i = 0; (int)(lastSection.endPoint.position.z - z) < minDistanceFromEnd && i++ < 40;) {
            AddSection();
        }

        // The start section is left out of the list, so UpdateSections never pools it and
        // CleanUpScene handles it on its own.
        firstSection = ws.next;
    }

    private void AddSection() {
        string ok = sequence.GetNextSymbol(out var flags);

        bool reversed = false;

        // A leading '-' marks a section placed backwards; the name without it is the pool key.
        if (ok[0] == '-') {
            ok = ok.Substring(1);
            reversed = true;
        }

        GameObject segment = sectionsPool.GetObject(ok);

        // An unknown name skips this step: the symbol is consumed but no section is linked.
        if (segment == null) return;

        WorldSection wSec = segment.GetComponent<WorldSection>();
        wSec.modeFlags = flags;

        // stepCount sums sectionSteps of every section added so far and is never reduced here.
        stepCount += wSec.sectionSteps;
        onWorldSectionAdded?.Invoke(wSec);

        Vector3 newPos = lastSection.GetEndPoint().position - Vector3.forward * sectionZOffset;

        if (reversed) {
            var lp = wSec.endPoint.localPosition;
            // Under the 180-degree Y rotation a local point (x, y, z) lands at (-x, y, -z), so
            // this puts the section's EndPoint on newPos and travel enters the section there.
            wSec.xForm.position = newPos - new Vector3(-lp.x, lp.y, -lp.z);
            wSec.xForm.localRotation = Quaternion.Euler(0, 180f, 0f);
        }
        else {
            // Without rotation, subtracting StartPoint's local offset puts StartPoint exactly on
            // newPos.
            wSec.xForm.position = newPos - wSec.startPoint.localPosition;
            wSec.xForm.localRotation = Quaternion.identity;
        }

        wSec.reversed = reversed;
        wSec.previous = lastSection;
        lastSection.next = wSec;
        lastSection = wSec;

        segment.SetActive(true);
        // Generated after activation, so any OnGenerate callbacks queued while enabling run with
        // this seed.
        wSec.Generate(rng.Next());
    }

    public void UpdateSections() {
        float z = target.position.z;

        // GetEndPoint accounts for reversed sections.
        float biggestZ = lastSection.GetEndPoint().position.z;
        int dis = (int) (biggestZ - z);

        // Only one section is added per call even if the gap is larger; later frames close the
        // rest.
        if (dis < minDistanceFromEnd) AddSection();

        var pos = firstSection.GetEndPoint().position;
        float lowestZ = pos.z;

        // Example: with the first section ending at z 100 and minDistanceFromStart 120, it is
        // released once the target passes z 220.
        if (z - lowestZ > minDistanceFromStart) {
            WorldSection tempNext = firstSection.next;
            
            firstSection.gameObject.SetActive(false);
            firstSection.TearDown();
            
            firstSection.next = null;
            // Both links are cut before release so the pooled object keeps no reference into the
            // live list; firstSection must have a successor here.
            tempNext.previous = null;
            
            sectionsPool.ReleaseObject(firstSection.gameObject);

            firstSection = tempNext;
        }
    }

    private void Update() {
        if (target == null) return;

        UpdateSections();
    }

    public WorldSection GetFirstSection() {
        return firstSection;
    }

    public WorldSection GetLastSection() {
        return lastSection;
    }

    /// <summary>
    /// Includes lastSection; the start section is not visited once StartBuild has run.
    /// </summary>
    public void ForEachActiveSection(Action<WorldSection> action) {
        for (WorldSection ws = firstSection; ws != null; ws = ws.next) {
            action(ws);
        }
    }

    public void LogCounts() {
        sectionsPool.LogCounts("sectionsPoolCounts");
        propsPool.LogCounts("propsPoolCounts");
    }

    private static void LoadRules() {
        rules = GenerationRules.FromResource(Global.ResourceRoot + "/rules", rulesHash);
    }

    private static void LoadPropRules() {
        prop_rules = GenerationRules.FromResource(Global.ResourceRoot + "/prop_rules", propRulesHash);
        // The prop rules' logic state for the current theme is computed once here and returned
        // later by GetPropRulesStateForTheme.
        rulesState = prop_rules.GetLogicState(ThemeInfo.current.stateFlags);
    }

    public static GenerationRules GetRules() {
        return rules;
    }

    public static GenerationRules GetPropRules() {
        return prop_rules;
    }

    public static int GetPropRulesStateForTheme() {
        return rulesState;
    }

    /// <summary>
    /// Walks the list up to but not including lastSection and returns the first section whose
    /// EndPoint transform lies beyond z; lastSection is the fallback even when z lies past it.
    /// </summary>
    public WorldSection GetSectionAtWorldZ(float z) {
        for (WorldSection ws = firstSection; ws != lastSection; ws = ws.next) {
            if (ws.endPoint.position.z > z) return ws;
        }
        return lastSection;
    }
}
