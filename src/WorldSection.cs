/*
 * A track segment built from a prefab: it finds its StartPoint and EndPoint children, derives its
 * length and step count, and flattens its static child meshes into a few combined, vertex-lit
 * meshes for each bake group of the builder's VertexBakeConfig. Baked results are looked up by
 * section name, material and theme in that config's cache and computed only when missing or when a
 * rebake is forced, then shown through child objects named Bake_0, Bake_1 and so on. Other
 * components register generation callbacks that wait until Generate supplies a seeded random
 * generator, and teardown callbacks that TearDown runs before the section goes back to the pool.
 * WorldBuilder links sections through previous and next and reads the start and end transforms to
 * place them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0168

public class WorldSection : MonoBehaviour {

    /// <summary>
    /// Length along z, in the section's local units, of each chunk the baked meshes are split into.
    /// </summary>
    public static float zSplitDistance = 150f;
    
    [NonSerialized]
    public Transform xForm;

    [NonSerialized]
    public Transform startPoint, endPoint;
    [NonSerialized]
    public float sectionLength;
    [NonSerialized]
    public int sectionSteps;
    [NonSerialized]
    public bool reversed;

    /// <summary>
    /// Set by WorldBuilder from the sequence symbol's flags before Generate.
    /// </summary>
    [NonSerialized]
    public int modeFlags;

    [NonSerialized]
    public WorldSection previous;
    [NonSerialized]
    public WorldSection next;

    /// <summary>
    /// Non-null only between Generate and TearDown; OnGenerate uses it to choose between running a
    /// callback now and queueing it.
    /// </summary>
    private System.Random rng;

    private bool rulePropsGenerated;
    private bool lightingBaked;


    private Queue<Action<System.Random>> generateQueue = new Queue<Action<System.Random>>();
    private Queue<Action> teardownQueue = new Queue<Action>();

    public static Action<WorldSection> AddScoreMarker;

    public Transform GetStartPoint() {
        // A reversed section is turned 180 degrees, so its EndPoint transform is where travel
        // enters it.
        return !reversed ? startPoint : endPoint;
    }

    public Transform GetEndPoint() {
        return !reversed ? endPoint : startPoint;
    }
    
    private void Reskin() {
        // Zero flags means the theme needs no vertex changes, so no mesh is touched.
        int flags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);
        
        if (flags == 0) return;
        
        for (int i = 0; i < xForm.childCount; i++) {
            Transform child = xForm.GetChild(i);
            string childName = child.name;
        
            if (DraranorString.StartsWith(childName, "Meshes") || DraranorString.StartsWith(childName, "Bumps") || DraranorString.StartsWith(childName, "Road")) {
                MeshFilter[] mfs = child.GetComponentsInChildren<MeshFilter>();
                foreach (MeshFilter m in mfs) VertexFilter.RebakeMesh(m, flags);
            }
        }
    }
    
    protected virtual void Setup() {

        // Awake and OnEnable both call Setup; the cached transform makes every later call a no-op,
        // including when a pooled section is re-enabled.
        if (xForm != null) return;

        xForm = transform;
        startPoint = xForm.Find("StartPoint");
        endPoint = xForm.Find("EndPoint");

        // World-space distance between the two markers, so any scale is included.
        sectionLength = (endPoint.position - startPoint.position).magnitude;
        // Integer division after rounding: a local z span of 51 rounds to 51 and gives 25 steps.
        sectionSteps = Mathf.RoundToInt(endPoint.localPosition.z - startPoint.localPosition.z) / 2;

        GenerateRuleProps();

        BakeLighting();
    }

    private void GenerateRuleProps() {
        if (rulePropsGenerated) return;
        // The flag is set before generating, so the props are generated only once per instance.
        rulePropsGenerated = true;

        var rulePropObjs = GetComponentsInChildren<RuleProp>(true);

        foreach(var rp in rulePropObjs) {
            rp.Generate();
        }
    }

    public void BakeLighting(bool forceRebake=false) {
        // Without a builder there is no bake config; a section already baked is skipped unless
        // forceRebake is set.
        if (WorldBuilder.instance == null || (lightingBaked && !forceRebake)) return;
        lightingBaked = true;

        GenerateRuleProps();


        VertexBakeConfig cfg = WorldBuilder.instance.bakeConfig;

        Mesh[][] bakedMeshes = new Mesh[cfg.bakeGroups.Length][];
        Matrix4x4 localMatrix = Matrix4x4.identity;

        // Only create these lists when needed.
        List<float>[] zMap = null;
        List<CombineInstance>[] combineMap = null;
        string prefix = gameObject.name;

        // Pooled copies carry the 7-character (Clone) suffix, so Ramp(Clone) yields the same key
        // prefix as the prefab Ramp.
        if (DraranorString.EndsWith(prefix, "(Clone)")) prefix = prefix.Substring(0, prefix.Length-7);
        
        bool canLoadBake = true;

        for (int i = 0; i < cfg.bakeGroups.Length; ++i) {
            // The cache key is the section prefix, a dot and the group's target material name,
            // looked up under the current theme.
            string lookup = prefix + "." + cfg.bakeGroups[i].target.material.name;
            bool encacheOk = cfg.TryGetMeshes(ThemeInfo.current.name, lookup, out bakedMeshes[i]);
            // Cached bakes are used only if every group is found; one miss rebuilds all groups.
            canLoadBake = canLoadBake && encacheOk;
        }

        // Fall back to recalculating all lighting info.
        bool loadBake = canLoadBake && !forceRebake;

        if (!loadBake) {
            // Source meshes are combined relative to the section's own transform, so the baked
            // meshes can sit under it at local origin.
            localMatrix = transform.worldToLocalMatrix;
            zMap = new List<float>[cfg.bakeGroups.Length];
            combineMap = new List<CombineInstance>[cfg.bakeGroups.Length];

            for (int i = 0; i < combineMap.Length; ++i) {
                zMap[i] = new List<float>();
                combineMap[i] = new List<CombineInstance>();
            }
        }


        for (int i = 0; i < xForm.childCount; i++) {
            Transform child = xForm.GetChild(i);
            string childName = child.name;

            // Only children whose names start with these prefixes are flattened; Reskin leaves out
            // Animated.
            if (DraranorString.StartsWith(childName, "Meshes") || DraranorString.StartsWith(childName, "Bumps")
                || DraranorString.StartsWith(childName, "Road") || DraranorString.StartsWith(childName, "Animated")) {

                // Baked components are elements that can be flattened into a common mesh.
                // Certain vertex attributes may be deleted to squeeze more triangles in.
                foreach (RuleProp p in child.GetComponentsInChildren<RuleProp>(true)) {
                    // Marks props under baked children so TryRegenerate knows to hide their
                    // renderers again after rebuilding them.
                    p.isBaked = true;
                }

                // Find runtime baked meshes.
                var meshRenderers = child.GetComponentsInChildren<MeshRenderer>(forceRebake);
                foreach (MeshRenderer m in meshRenderers) {
                    if (m == null) continue;

                    // skip any meshes that we specifically won't batch
                    cfg.GetBakeSource(m.sharedMaterial, out var match, out var subMeshIndex);
                    // A negative match means the material belongs to no bake group, and that
                    // renderer stays visible.
                    if (match < 0) continue;
                    
                    // Hidden even when loading from cache, because the baked copy replaces it.
                    m.enabled = false;

                    if (loadBake) continue;

                    // Cache this bakeable mesh.
                    MeshFilter filter = m.GetComponent<MeshFilter>();
                    CombineInstance ins = new CombineInstance {
                        mesh = filter.sharedMesh,
                        transform = localMatrix * filter.transform.localToWorldMatrix,
                        subMeshIndex = subMeshIndex
                    };

                    // The bounds extents are turned into section space and the absolute z
                    // half-depth is added to the centre, so each instance is keyed by its far z
                    // edge; despite the name worldZ, the value is in the section's local space.
                    float z = ins.transform.MultiplyVector(ins.mesh.bounds.extents).z;
                    z = Mathf.Abs(z);
                    
                    float worldZ = ins.transform.MultiplyPoint3x4(ins.mesh.bounds.center).z + z;

                    zMap[match].Add(worldZ);
                    combineMap[match].Add(ins);
                }
            }
        }

        if (!loadBake) {
            LightBakeParams bakeParams = new LightBakeParams();
            bakeParams.UseCurrentAmbient();

            ThemeInfo ti = ThemeInfo.current;

            // A theme can supply its own light rotation, colour and intensity; otherwise the
            // builder's bake light direction is used with a near-white colour.
            if (ti.overrideLighting) {
                bakeParams.lightDir = Quaternion.Euler(ti.lightRotation) * -Vector3.forward;
                bakeParams.lightColor = ti.lightColor * ti.lightIntensity;
            }
            else {
                bakeParams.lightDir = -WorldBuilder.instance.bakeLight.transform.forward;
                bakeParams.lightColor = Color.white * 1.03f; // magic scalar that unity studio sets for some reason
            }


            int flags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);
            
            for (int i = 0; i < cfg.bakeGroups.Length; ++i) {
                VertexBakeConfig.BakeGroup grp = cfg.bakeGroups[i];
                string lookupName = prefix + "." + grp.target.material.name;

                // Nothing to combine for this group.
                if (combineMap[i].Count == 0) {
                    // Empty groups are still registered under their key, with null meshes.
                    cfg.AddMeshes(ThemeInfo.current.name, lookupName, null, null);
                    continue;
                }

                // We take the vertex channels to be what the source meshes had.
                VertexChannels sourceToBakeChannels = grp.GetOutputChannels();

                // add clippings to bakegroups (not sorted by default)
                // This is so we can split them up in 150 meter chunks.
                // Each split section gets its own VBO; it might not need all attrs
                float[] zs = zMap[i].ToArray();
                CombineInstance[] ins = combineMap[i].ToArray();

                // Sorting the z keys reorders the instances with them, so each chunk below takes a
                // run of neighbouring geometry.
                Array.Sort(zs, ins);
                float minZ = zs[0];
                float maxZ = zs[zs.Length-1];

                // The tiny epsilon makes a zero span give one chunk instead of zero; a span of 320
                // gives ceil(2.13) = 3 chunks.
                int chunkCount = Mathf.CeilToInt(Mathf.Epsilon + (maxZ - minZ)/zSplitDistance);
                // Integer ceiling of count over chunks: 10 instances in 3 chunks gives size 4,
                // split 4, 4 and 2, so chunks are balanced by count rather than by exact z.
                int idealChunkSize = (combineMap[i].Count + chunkCount - 1) / chunkCount;

                // Arrays found in the cache keep their Mesh objects, which are cleared and
                // refilled in place below.
                if (bakedMeshes[i] == null) bakedMeshes[i] = new Mesh[chunkCount];
                VertexFilteredMeshInfo[] mis = (chunkCount <= 0) ? null : new VertexFilteredMeshInfo[chunkCount];


                for (int j = 0; j < chunkCount; j++) {
                    
                    int start = j*idealChunkSize;
                    int count = Mathf.Min((j + 1) * idealChunkSize, combineMap[i].Count) - start;

                    CombineInstance[] splits = new CombineInstance[count];
                    Array.Copy(ins, start, splits, 0, count);
                    
                    mis[j] = VertexFilter.BakeMesh(splits, grp.sources, sourceToBakeChannels, flags, bakeParams);

                    // Each chunk is named with the group key, an underscore and its chunk index.
                    string lookup = lookupName + "_" + j;
                    
                    // register baked mesh and name it appropriately
                    if (mis[j] != null) {
                        mis[j].name = lookup;

                        if (bakedMeshes[i][j] != null) {
                            bakedMeshes[i][j].Clear(false);
                            mis[j].Apply(bakedMeshes[i][j], true);
                        }
                        else {
                            bakedMeshes[i][j] = mis[j].ToMesh(true);
                        }
                    }
                }
                
                // update cache if we found an uninitialised bake and we still have the data it needs
                // initialised to load next time.
                if (!canLoadBake) {
                    // A forced rebake over a complete cache has already refilled the cached meshes
                    // in place, so only a cache miss adds new entries.
                    cfg.AddMeshes(ThemeInfo.current.name, lookupName, mis, bakedMeshes[i]);
                }
            }
        }


        // Existing bake children mean this is a rebake whose meshes were updated in place, so no
        // new children are created.
        if (transform.Find("Bake_0")) return;

        // k runs across all groups so names stay contiguous from Bake_0; ThemeTearDown and
        // TryRegenerate stop at the first missing index.
        for (int i = 0, k = 0; i < cfg.bakeGroups.Length; ++i) {

            Material sharedMaterial = cfg.bakeGroups[i].target.material;
            if (bakedMeshes[i] == null) continue;
            
            for (int j = 0; j < bakedMeshes[i].Length; ++j) {
                SetupBakedMeshRenderer(bakedMeshes[i][j], sharedMaterial, "Bake_" + (k++));
            }
        }
    }
    
    private GameObject SetupBakedMeshRenderer(Mesh mesh, Material renderMaterial, string name) {
        GameObject go = new GameObject(name);
        // Parented without keeping world position and placed at local origin, matching the
        // section-relative space the meshes were combined in.
        go.transform.SetParent(transform, false);
        go.transform.localPosition = Vector3.zero;

        MeshFilter filter = go.AddComponent<MeshFilter>();
        filter.mesh = mesh;

        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        // Lighting is already baked into the vertices, so shadows and probes are turned off.
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        renderer.sharedMaterial = renderMaterial;

        return go;
    }

    public void ThemeTearDown() {
        var props = GetComponentsInChildren<RuleProp>(true);
        foreach(RuleProp p in props) p.TearDown();

        // Stops at the first missing Bake_ index, relying on the contiguous names.
        for (int i = 0; ; ++i) {
            var child = transform.Find("Bake_" + (i));
            if (child == null) break;
            Destroy(child.gameObject);
        }
    }
    
    public bool TryRegenerate() {
        // Regenerate requires that the cache has all the section data for the current theme
        // to replace this current theme with the new theme. Otherwise it returns false, and the section cannot
        // be regenerated.

        VertexBakeConfig cfg = WorldBuilder.instance.bakeConfig;

        // Nothing is changed unless every group's bake for the current theme is cached; a single
        // miss returns false, and WorldBuilder then discards the pool.
        Mesh[][] bakedMeshes = new Mesh[cfg.bakeGroups.Length][];
        string prefix = gameObject.name;

        if (DraranorString.EndsWith(prefix, "(Clone)")) prefix = prefix.Substring(0, prefix.Length-7);

        for (int i = 0; i < cfg.bakeGroups.Length; ++i) {
            string lookup = prefix + "." + cfg.bakeGroups[i].target.material.name;
            bool encacheOk = cfg.TryGetMeshes(ThemeInfo.current.name, lookup, out bakedMeshes[i]);

            // Fallback on fullfat generation
            if (!encacheOk) return false;
        }

        // Regenerate current variant / theme level
        var props = GetComponentsInChildren<RuleProp>(true);
        foreach(var p in props) {
            p.TearDown();
            // Each prop is rebuilt for the current theme; only props marked as baked during
            // BakeLighting get their renderers hidden again.
            p.Generate();
            if (!p.isBaked) continue;


            // Find runtime baked meshes.
            var meshRenderers = p.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer m in meshRenderers) {
                if (m == null) continue;

                // skip any meshes that we specifically won't batch
                cfg.GetBakeSource(m.sharedMaterial, out var match, out var subMeshIndex);
                if (match < 0) continue;

                m.enabled = false;
            }
        }

        {
            for (int i = 0; ; ++i) {
                var child = transform.Find("Bake_" + (i));
                if (child == null) break;
                Destroy(child.gameObject);
            }

            // Same naming as BakeLighting, so later teardowns find every child.
            for(int i=0, k=0;i<cfg.bakeGroups.Length;i++) {
                Material sharedMaterial = cfg.bakeGroups[i].target.material;
                if (bakedMeshes[i] == null) continue;
                for(int j=0;j<bakedMeshes[i].Length;j++) {
                    SetupBakedMeshRenderer(bakedMeshes[i][j], sharedMaterial, "Bake_" + (k++));
                }
            }
        }

        return true;
    }

    private void Awake() {
        Setup();
    }

    private void OnEnable() {
        // Runs again each time a pooled section is activated, where the guard makes it cheap.
        Setup();
    }

    private void Start() {
        // Usually a no-op, since Setup already baked unless WorldBuilder.instance was missing at
        // that time.
        BakeLighting();
    }

    public void OnGenerate(Action<System.Random> callback) {
        // After Generate the callback runs at once with the same generator, so it continues that
        // section's random sequence.
        if (rng != null) {
            callback(rng);
            return;
        }

        generateQueue.Enqueue(callback);
    }

    public virtual void OnTearDown(Action callback) {
        teardownQueue.Enqueue(callback);
    }

    public virtual void Generate(int seed) {
        System.Random rng = new System.Random(seed);

        // Callbacks run in registration order from one generator seeded by seed, so the same seed
        // and order reproduce the same results.
        while (generateQueue.Count > 0)
            generateQueue.Dequeue()(rng);

        // Stored only after the queue drains; callbacks registered during the drain are queued and
        // still run in this loop.
        this.rng = rng;

        AddScoreMarker?.Invoke(this);
    }

    public virtual void TearDown() {
        // Callbacks run once in registration order and are removed, so components must register
        // again for the next use.
        while (teardownQueue.Count > 0)
            teardownQueue.Dequeue()();

        // Clearing rng makes later OnGenerate calls queue until the next Generate.
        rng = null;
    }
}
