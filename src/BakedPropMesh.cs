/*
 * On Awake, runs every child rule prop's generation once, then replaces the child renderers of
 * each LOD (or all child MeshRenderers when there is no LODGroup) with one baked mesh per bake
 * group. Meshes come from bakeConfig's cache, keyed by theme name and base object name, when
 * present; otherwise they are combined and baked through VertexFilter with light parameters taken
 * from the theme or the scene's directional lights, then stored back in the cache. Source
 * renderers are destroyed and left-over empty objects pruned. New child renderers are then created
 * and the LODGroup's levels repointed at them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class BakedPropMesh : MonoBehaviour
{
    /// <summary>
    /// Supplies the bake groups, maps a renderer's material to a group and submesh, and caches
    /// baked meshes; BakeMesh dereferences it without a null check.
    /// </summary>
    public VertexBakeConfig bakeConfig;

    /// <summary>
    /// Guard flags so generation and baking each run at most once per instance.
    /// </summary>
    private bool rulePropsGenerated = false;
    private bool meshBaked = false;

    private void Awake()
    {
        BakeMesh();
    }

    /// <summary>
    /// Calls Generate on every RuleProp below this object, inactive ones included, and returns at
    /// once on any later call.
    /// </summary>
    private void GenerateRuleProps()
    {
        if (rulePropsGenerated)
        {
            return;
        }

        rulePropsGenerated = true;
        var children = GetComponentsInChildren<RuleProp>(true);
        foreach (var c in children)
        {
            c.Generate();
        }
    }

    /// <summary>
    /// Generation must precede everything else so that renderers created by rule props are found by
    /// the renderer gathering below.
    /// </summary>
    private void BakeMesh()
    {
        if (meshBaked)
        {
            return;
        }

        meshBaked = true;

        GenerateRuleProps();

        var root = transform;
        var baseName = name;
        // "(Clone)" is 7 characters, so "Rock(Clone)" becomes "Rock" and instances share cache
        // entries with the prefab's name.
        if (baseName.EndsWith("(Clone)"))
        {
            baseName = baseName.Substring(0, baseName.Length - 7);
        }

        Mesh[] existingMeshs;
        VertexFilteredMeshInfo[] filterInfo = null;
        // When the cache hit succeeds, all combining and baking is skipped and only the source
        // cleanup and renderer replacement run; cached meshes are expected at index lod *
        // groupCount + group.
        var hasExisting = bakeConfig.TryGetMeshes(ThemeInfo.current.name, baseName, out existingMeshs);

        // Mark all descendent rule props as baked
        var childrenProps = root.GetComponentsInChildren<RuleProp>(true);
        foreach (var g in childrenProps)
        {
            g.isBaked = true;
        }

        var lodGroup = GetComponent<LODGroup>();
        LOD[] lodlevels = null;
        Renderer[][] lodlists;

        // One renderer list per LOD level; without a LODGroup a single list of child MeshRenderers
        // is used, which excludes inactive ones.
        if (lodGroup != null)
        {
            lodlevels = lodGroup.GetLODs();
            lodlists = System.Array.ConvertAll(lodlevels, lod => lod.renderers);
        }
        else
        {
            lodlists = new[] { root.GetComponentsInChildren<MeshRenderer>() };
        }
        // Normal-keeping flags only matter when baking, so a cache hit passes 0.
        var keepNormals = hasExisting ? 0 : VertexFilter.GetFlags(ThemeInfo.current.stateFlags);

        var bakeParams = new LightBakeParams();
        bakeParams.UseCurrentAmbient();
        var ti = ThemeInfo.current;
        if (ti.overrideLighting)
        {
            // The theme's light direction is its rotation applied to Vector3.back.
            bakeParams.Set(Quaternion.Euler(ti.lightRotation) * Vector3.back,
                            ti.lightColor * ti.lightIntensity);
            bakeParams.ambientTop = ti.ambientSkyColor;
            bakeParams.ambientMid = ti.ambientEquatorColor;
            bakeParams.ambientBot = ti.ambientGroundColor;
        }
        else
        {
            var lightlist = Light.GetLights(LightType.Directional, 0);
            // Keys are negated brightness, so the ascending sort puts the brightest first: summed
            // colours of 3 and 1 give keys -3 and -1, placing the 3 light ahead.
            var rateList = System.Array.ConvertAll(lightlist, l =>
            {
                var color = (l.color * l.intensity).linear;
                // Negate this so we don't have to reverse loop below
                return -(color.r + color.g + color.b);
            });
            System.Array.Sort(rateList, lightlist);

            bakeParams.Set(lightlist);
        }

        for (int i = 0; i < lodlists.Length; ++i)
        {
            var renderers = lodlists[i];

            var worldToLocal = Matrix4x4.identity;
            System.Collections.Generic.List<CombineInstance>[] workingLists = null;
            // Working lists exist only when baking; worldToLocal is left as identity otherwise
            // because no CombineInstance is built.
            if (!hasExisting)
            {
                worldToLocal = transform.worldToLocalMatrix;
                // Use a list of lists to build the working lists for each bake group
                workingLists = new System.Collections.Generic.List<CombineInstance>[bakeConfig.bakeGroups.Length];
                for (int bi = 0; bi < workingLists.Length; ++bi)
                {
                    workingLists[bi] = new System.Collections.Generic.List<CombineInstance>();
                }
            }

            foreach (var r in renderers)
            {
                if (r == null)
                {
                    continue;
                }

                int bakeGroupIndex, meshIndex;
                bakeConfig.GetBakeSource(r.sharedMaterial, out bakeGroupIndex, out meshIndex);

                // A negative group index means the material takes no part in baking, so that
                // renderer is left untouched.
                if (bakeGroupIndex < 0)
                {
                    continue;
                }

                var meshFilter = r.GetComponent<MeshFilter>();
                if (!hasExisting)
                {
                    var ci = new CombineInstance();
                    ci.mesh = meshFilter.sharedMesh;
                    // Expresses each mesh in this object's local space: a child at world x=5 under
                    // a root at x=2 is combined at x=3.
                    ci.transform = worldToLocal * meshFilter.transform.localToWorldMatrix;
                    ci.subMeshIndex = meshIndex;
                    workingLists[bakeGroupIndex].Add(ci);
                }

                // Optimization to clean up the empty leftovers from the prop decomposition system
                Transform parent = r.transform;
                // An object with no children and exactly three components is removed whole;
                // anything else only loses its renderer.
                if (parent.childCount == 0 && parent.GetComponents<Component>().Length == 3)
                {
                    // Case 1:  Destroy our object, then any ancestors left empty
                    Transform gparent = parent.parent;
                    // Detaching first takes this object out of gparent's child count before the
                    // loop below tests it.
                    parent.SetParent(null, true);
                    DestroyImmediate(parent.gameObject);

                    // Walks upward removing each ancestor left with no children and only one
                    // component.
                    while (gparent.childCount == 0 && gparent.GetComponents<Component>().Length == 1)
                    {
                        Transform ggp = gparent.parent;
                        gparent.SetParent(null, true);
                        DestroyImmediate(gparent.gameObject);
                        gparent = ggp;
                    }
                }
                else
                {
                    // Case 2:  Destroy us and, if needed, our meshfilter
                    DestroyImmediate(r);
                    // The mesh filter is kept when a MeshCollider sits on the same object.
                    if (parent.GetComponent<MeshCollider>() == null)
                    {
                        DestroyImmediate(meshFilter);
                    }
                }
            }

            // Cache hit: the source cleanup above is all that is needed for this LOD.
            if (hasExisting)
            {
                continue;
            }

            for (int bi = 0; bi < bakeConfig.bakeGroups.Length; ++bi)
            {
                // Can't bake nothing
                if (workingLists[bi].Count <= 0)
                {
                    continue;
                }

                var group = bakeConfig.bakeGroups[bi];
                var outputChannels = group.GetOutputChannels();
                var info = VertexFilter.BakeMesh(
                    workingLists[bi].ToArray(),
                    group.sources,
                    outputChannels,
                    keepNormals,
                    bakeParams);

                // Can't do anything without a mesh
                if (info == null)
                {
                    continue;
                }

                // For example "Rock_Stone_LOD1" for base "Rock", material "Stone" at LOD 1.
                info.name = string.Format("{0}_{1}_LOD{2}", baseName, group.target.material.name, i);
                if (filterInfo == null)
                {
                    // Both arrays are created on the first successful bake, sized LOD count times
                    // group count; with 3 groups, LOD 1 and group 2 land in slot 5.
                    filterInfo = new VertexFilteredMeshInfo[lodlists.Length * bakeConfig.bakeGroups.Length];
                }
                if (existingMeshs == null)
                {
                    existingMeshs = new Mesh[lodlists.Length * bakeConfig.bakeGroups.Length];
                }

                var outIndex = i * bakeConfig.bakeGroups.Length + bi;
                filterInfo[outIndex] = info;
                existingMeshs[outIndex] = info.ToMesh(true);
            }
        }
        // Stores the freshly baked results in the cache; if nothing was baked both arrays are
        // still null here.
        if (!hasExisting)
        {
            bakeConfig.AddMeshes(ThemeInfo.current.name, baseName, filterInfo, existingMeshs);
        }

        // Neither cached nor newly baked meshes exist, so no renderers are created.
        if (existingMeshs == null)
        {
            return;
        }

        // Null slots remain wherever a group produced no mesh for a LOD.
        var rendList = new Renderer[lodlists.Length][];
        for (int i = 0; i < lodlists.Length; ++i)
        {
            rendList[i] = new Renderer[bakeConfig.bakeGroups.Length];
            for (int bi = 0; bi < bakeConfig.bakeGroups.Length; ++bi)
            {
                var outIndex = i * bakeConfig.bakeGroups.Length + bi;
                if (existingMeshs[outIndex] == null)
                {
                    continue;
                }

                var material = bakeConfig.bakeGroups[bi].target.material;
                var rendObjectName = material.name + "_LOD" + i;
                var renderer = SetupBakedMeshRenderer(
                    existingMeshs[outIndex],
                    material,
                    rendObjectName);
                rendList[i][bi] = renderer;
            }
        }
        if (lodGroup != null)
        {
            // The old renderers in each level were destroyed above, so each level is repointed at
            // the baked renderers.
            for (int i = 0; i < lodlevels.Length; ++i)
            {
                lodlevels[i].renderers = rendList[i];
            }
            lodGroup.SetLODs(lodlevels);
        }
    }

    /// <summary>
    /// Creates a child object at this object's origin that renders the baked mesh with shadow
    /// casting, light and reflection probes, and motion vectors all turned off.
    /// </summary>
    private MeshRenderer SetupBakedMeshRenderer(Mesh mesh, Material renderMaterial, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = Vector3.zero;
        var meshFilter = go.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;
        var meshRenderer = go.AddComponent<MeshRenderer>();
        meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        meshRenderer.lightProbeUsage = LightProbeUsage.Off;
        meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
        meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
        meshRenderer.sharedMaterial = renderMaterial;
        return meshRenderer;
    }
}
