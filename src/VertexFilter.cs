/*
 * Recolors mesh vertex colors with a chain of HSV filters and merges meshes into combined or
 * skinned meshes. A rule set is loaded once and holds static state. Given a mesh name and an
 * integer flag state, the rules yield symbols that name filters from a shared filter table.
 * ApplyColorFilters edits a color array in place and can whiten upward-facing vertices as snow.
 * RebakeMesh caches one recolored copy per mesh name. BakeMesh, CreateSkinnedMesh and
 * CombineSkinnedMeshes append each source's transformed, filtered vertex data and offset indices
 * at a running vertex offset. ApplyColorFilters and FilterNeedsNormals read the static state
 * without loading it, so LoadFilters must have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VertexFilter {
	/// <summary>
	/// Recolored meshes keyed by source mesh name plus "_rebake". Two different meshes with the
	/// same name share one entry.
	/// </summary>
	private static Dictionary<string,Mesh> rebakedMeshes;
	/// <summary>
	/// Filter assets keyed by asset name with a trailing "Filter" removed, so an asset named
	/// "GrassFilter" is found by the symbol "Grass".
	/// </summary>
	private static Dictionary<string,VertexFilterSettings> filters;
	private static GenerationRules rules;
	/// <summary>
	/// Logic state the rules give for the "snow" input; flags are tested against it bitwise.
	/// </summary>
	private static int snowState;
	
	/// <summary>
	/// Rules and snow state are built on the first call, and the filter table likewise. Add throws
	/// if two assets map to one key, such as "Grass" and "GrassFilter".
	/// </summary>
	private static void LoadFilters() {
		if (rules == null) {
			rules = GenerationRules.FromResource("Common/VertexFilters/filter_rules");
			snowState = rules.GetLogicState(new string[] { "snow" });
		}
		if (filters != null)
			return;
		
		filters = new Dictionary<string, VertexFilterSettings> ();
		VertexFilterSettings[] filtersRaw = Resources.LoadAll<VertexFilterSettings> ("Common/VertexFilters");
		foreach (VertexFilterSettings f in filtersRaw) {
			string fName = f.name;
			if (fName.EndsWith ("Filter"))
				fName = fName.Substring (0, fName.Length - "Filter".Length);
			filters.Add (fName, f);
		}
	}
	
	/// <summary>
	/// The returned state is the flags value the other methods take.
	/// </summary>
	public static int GetFlags(string[] inStrs) {
		LoadFilters();
		return rules.GetLogicState(inStrs);
	}
	
	/// <summary>
	/// True when flags shares any bit with the snow state; for example, snowState 4 and flags 6
	/// give true.
	/// </summary>
	public static bool FilterNeedsNormals(int flags) {
		return (flags & snowState) != 0;
	}
	
	/// <summary>
	/// Edits colors in place. When normals are given, they must line up index for index with
	/// colors. Null colors, or no chosen filter and no snow, leave colors untouched.
	/// </summary>
	public static void ApplyColorFilters (string name, int rulesState, Color[] colors, Vector3[] normals) {
		if (colors == null)
			return;

        ProductionRule rule;
        // Names without a rule of their own fall back to the "Default" rule.
        string ruleName = rules.TryGetRule(name, out rule) ? name : "Default";

        SequenceProducer filterProducer = new SequenceProducer(rules, ruleName, null, rulesState);
		List<VertexFilterSettings> appliedFilters = new List<VertexFilterSettings> ();
		bool applySnow = false;
		int hueWrap = 0;
		
		while (true) {
			// The producer yields symbols until it returns null, which ends the chain.
			string nextSymbol = filterProducer.GetNextSymbol();
			if (nextSymbol == null)
				break;
			// Snow is only applied when normals exist, because the whitening tests each normal.
			if (nextSymbol == "Snow")
				applySnow = normals == null ? false : true;
			else {
				// A leading '+' sets the bit for the position the next filter takes in
				// appliedFilters, so a vertex matching that filter goes on to later filters. For
				// example, "+Grass" as the second filter sets bit 1.
				if (nextSymbol[0] == '+') {
					hueWrap |= 1 << appliedFilters.Count;
					nextSymbol = nextSymbol.Substring(1);
				}
				VertexFilterSettings vfs;
				if (filters.TryGetValue(nextSymbol, out vfs))
					appliedFilters.Add(vfs);
			}
		}
		if (appliedFilters.Count == 0 && !applySnow)
			return;
		for (int i = 0; i < colors.Length; i++) {
			float hue, sat, val;
			Color.RGBToHSV (colors[i], out hue, out sat, out val);
			// Filters run in list order on one vertex's HSV values. After a match, the loop stops
			// unless that filter's '+' bit is set.
			for (int fi = 0; fi < appliedFilters.Count; fi++) {
				VertexFilterSettings vfs = appliedFilters[fi];
				if (vfs.Matches (hue, sat, val)) {
					vfs.ApplyHSV (ref hue, ref sat, ref val);
					if ((hueWrap & (1 << fi)) == 0)
						break;
				}
			}
			// The color is rebuilt from HSV, so its original alpha is not carried over.
			colors[i] = Color.HSVToRGB (hue, sat, val);

			if (applySnow) {
				// For unit normals, y above 0.5 means within 60 degrees of straight up.
				if (normals[i].y > 0.5f) {
					// Averages the channels in linear space, converts back to gamma and brightens
					// by 1.5, then blue gets 0.8 of that plus 0.2. Grey 0.5 becomes 0.75 for red
					// and green and 0.8 for blue.
					float colVal = Mathf.GammaToLinearSpace (colors[i].r)+Mathf.GammaToLinearSpace (colors[i].g)+Mathf.GammaToLinearSpace (colors[i].b);
					colVal = Mathf.LinearToGammaSpace (colVal/3)*1.5f;
					colors[i] = new Color (colVal, colVal, colVal*.8f+.2f);
				}
			}
		}
	}
	
	/// <summary>
	/// Swaps the filter's shared mesh for a recolored copy, reusing a cached copy by name. The copy
	/// keeps vertices, normals, colors and each submesh's indices with their topology; UVs and
	/// other channels are not set.
	/// </summary>
	public static void RebakeMesh (MeshFilter filter, int flags) {
		LoadFilters();
		string rebakeStr = "_rebake";
		if (rebakedMeshes == null) {
			rebakedMeshes = new Dictionary<string, Mesh>();
		} else if (rebakedMeshes.ContainsKey(filter.sharedMesh.name + rebakeStr)) {
			filter.sharedMesh = rebakedMeshes[filter.sharedMesh.name + rebakeStr];
			return;
		}
		
		Mesh oldMesh = filter.sharedMesh;
		
		Vector3[] normals = oldMesh.normals;
		Color[] colors = oldMesh.colors;
		
		ApplyColorFilters (oldMesh.name, flags, colors, normals);
		
		Mesh newMesh = new Mesh ();
		newMesh.name = oldMesh.name + rebakeStr;
		newMesh.vertices = oldMesh.vertices;
		newMesh.normals = normals;
		newMesh.colors = colors;
		
		for (int i = 0; i < oldMesh.subMeshCount; i++) {
			newMesh.SetIndices (oldMesh.GetIndices (i), oldMesh.GetTopology (i), i);
		}
		
		newMesh.UploadMeshData (false);	// false to keep data around in case it gets skinned at some point
		rebakedMeshes.Add (newMesh.name, newMesh);
		filter.sharedMesh = newMesh;
	}
	
	/// <summary>
	/// Merges instances into one vertex set in their transformed space and fills only the requested
	/// channels. It returns the raw arrays, not a Mesh, or null above 65000 total vertices. sources
	/// is indexed by each instance's subMeshIndex.
	/// </summary>
	public static VertexFilteredMeshInfo BakeMesh (
		CombineInstance[] instances,
		VertexBakeConfig.BakeSource[] sources,
		VertexChannels channels = VertexChannels.Colors,
		int flags = 0,
		LightBakeParams lightParams = null
	) {
		LoadFilters ();
		
		int numVertices = 0;
		uint numIndices = 0;
		
		foreach (CombineInstance i in instances) {
			numVertices += i.mesh.vertexCount;
			for (int j = 0; j < i.mesh.subMeshCount; j++)
				numIndices += i.mesh.GetIndexCount (j);
		}
		
		if (numVertices > 65000)
			return null;
		
		Vector3[] v = new Vector3[numVertices];
		Vector3[] n = (channels & VertexChannels.Normals) == 0 ? null : new Vector3[numVertices];
		Color[] c = (channels & VertexChannels.Colors) == 0 ? null : new Color[numVertices];
		Vector2[] uv = (channels & VertexChannels.UV) == 0 ? null : new Vector2[numVertices];
		int[] ind = new int[numIndices];
		
		int vStart = 0;
		int indStart = 0;
		
		foreach (CombineInstance instance in instances) {
			
			Matrix4x4 t = instance.transform;
			int vCount = instance.mesh.vertexCount;
			Vector3[] rawVertices = instance.mesh.vertices;
			Vector3[] rawNormals = instance.mesh.normals;
			
			for (int iVert = 0; iVert < vCount; iVert++) {
				v[vStart + iVert] = t.MultiplyPoint (rawVertices[iVert]);
			}
			
			// Normals are turned by the instance transform and renormalized, so scaling keeps them
			// unit length. Snow and lighting then use these turned normals.
			if (rawNormals != null) {
				for (int iNorm = 0; iNorm < rawNormals.Length; iNorm++)
					rawNormals[iNorm] = t.MultiplyVector (rawNormals[iNorm]).normalized;
			}
			
			if (n != null)
				rawNormals.CopyTo (n, vStart);
			
			if (uv != null) {
				Vector2[] rawUVs = instance.mesh.uv;
				// Bakes the material's texture scale, then offset, into the UVs. For example,
				// scale (2,2) and offset (0.5,0) turn (0.25,0.5) into (1,1).
				if (sources[instance.subMeshIndex].offsetUVs) {
					Material mat = sources[instance.subMeshIndex].material;
					Vector2 texOffset = mat.mainTextureOffset;
					Vector2 texScale = mat.mainTextureScale;
					for (int rawUVI = 0; rawUVI < rawUVs.Length; rawUVI++) {
						rawUVs[rawUVI].Scale (texScale);
						rawUVs[rawUVI] += texOffset;
					}
				}
				rawUVs.CopyTo (uv, vStart);
			}
			
			if (c != null) {
				Color[] rawColors = instance.mesh.colors;
				// Missing or mis-sized colors start as white, so tint and filters have a neutral
				// base.
				if (rawColors == null || rawColors.Length != vCount) {
					rawColors = new Color[vCount];
					for (int j = 0; j < vCount; j++)
						rawColors[j] = Color.white;
				}
				if (sources[instance.subMeshIndex].tint) {
					Color tint = sources[instance.subMeshIndex].material.color;
					for (int j = 0; j < vCount; j++)
						rawColors[j] *= tint;
				}
				// Filters see the tinted color, and lighting multiplies the filtered result.
				ApplyColorFilters (instance.mesh.name, flags, rawColors, rawNormals);
				if (lightParams != null && sources[instance.subMeshIndex].light) {
					for (int j = 0; j < vCount; j++)
						rawColors[j] *= lightParams.CalcLighting(rawNormals[j]);
				}
				rawColors.CopyTo (c, vStart);
			}
			
			// A negative determinant mirrors the geometry and reverses triangle winding. Swapping
			// the second and third index of each group of three restores the winding, so indices
			// are taken as triangle lists.
			bool flipIndex = 0 > t.determinant;
			
			// offset and copy indicies
			for (int i = 0; i < instance.mesh.subMeshCount; i++) {
				int[] rawIndicies = instance.mesh.GetIndices (i);
				
				// Shifts indices into the merged arrays; with 100 vertices already placed, index 0
				// becomes 100.
				for (int j = 0; j < rawIndicies.Length; j++)
					rawIndicies[j] += vStart;
				
				if (flipIndex) {
					for (int j = 0; j < rawIndicies.Length; j += 3) {
						int temp = rawIndicies[j+1];
						rawIndicies[j+1] = rawIndicies[j+2];
						rawIndicies[j+2] = temp;
					}
				}
				
				rawIndicies.CopyTo (ind, indStart);
				indStart += rawIndicies.Length;
			}
			
			vStart += vCount;
		}
		
		VertexFilteredMeshInfo fmi = new VertexFilteredMeshInfo ();
		fmi.positions = v;
		fmi.normals = n;
		// Converting to Color32 clamps each channel to 0..1, so snow values above 1 saturate.
		fmi.colors = c != null ?
			Array.ConvertAll (c, (Color col) => ((Color32)col)) :
			null;
		fmi.uvs = uv;
		fmi.indicies = ind;
		
		return fmi;
	}
	
	/// <summary>
	/// Merges instances into one skinned mesh with one bone per instance. Every vertex is weighted
	/// fully to the bone whose index is its instance's position. That bone's bind pose is the
	/// inverse of the instance transform, so posing the bone at the transform reproduces the baked
	/// layout.
	/// </summary>
	public static Mesh CreateSkinnedMesh (CombineInstance[] instances, int flags) {
		LoadFilters ();
		
		int numVertices = 0;
		
		foreach (CombineInstance i in instances) {
			numVertices += i.mesh.vertexCount;
		}
		
		Vector3[] v = new Vector3[numVertices];
		Vector3[] n = new Vector3[numVertices];
		Color[] c = new Color[numVertices];
		BoneWeight[] w = new BoneWeight[numVertices];
		
		List<int> ind = new List<int>();
		
		int vStart = 0;

		for (int instanceI = 0; instanceI < instances.Length; instanceI++) {
			CombineInstance instance = instances[instanceI];
			
			Matrix4x4 t = instance.transform;
			int vCount = instance.mesh.vertexCount;
			Vector3[] rawVertices = instance.mesh.vertices;
			Color[] rawColors = instance.mesh.colors;
			Vector3[] rawNormals = instance.mesh.normals;
			
			if (rawNormals != null) {
				for (int iNorm = 0; iNorm < rawNormals.Length; iNorm++)
					rawNormals[iNorm] = t.MultiplyVector (rawNormals[iNorm]).normalized;
			}

			// Filtering uses the transformed normals, so snow follows the merged placement's up
			// direction.
			ApplyColorFilters (instance.mesh.name, flags, rawColors, rawNormals);
			
			for (int iVert = 0; iVert < vCount; iVert++) {
				v[vStart + iVert] = t.MultiplyPoint (rawVertices[iVert]);
				n[vStart + iVert] = rawNormals[iVert];
				c[vStart + iVert] = rawColors[iVert];
				w[vStart + iVert].boneIndex0 = instanceI;
				w[vStart + iVert].weight0 = 1;
			}
			
			bool flipIndex = 0 > t.determinant;
			
			// offset and copy indicies
			for (int i = 0; i < instance.mesh.subMeshCount; i++) {
				int[] rawIndicies = instance.mesh.GetIndices(i);
				
				for (int j = 0; j < rawIndicies.Length; j++)
					rawIndicies[j] += vStart;
				
				if (flipIndex) {
					for (int j = 0; j < rawIndicies.Length; j += 3) {
						int temp = rawIndicies[j+1];
						rawIndicies[j+1] = rawIndicies[j+2];
						rawIndicies[j+2] = temp;
					}
				}
				
				ind.AddRange(rawIndicies);
			}
			
			vStart += vCount;
		}
		
		Mesh m = new Mesh ();
		m.vertices = v;
		m.normals = n;
		m.colors = c;
		m.boneWeights = w;
		m.bindposes = Array.ConvertAll (instances, (CombineInstance instance) => instance.transform.inverse);

		// Indices of every submesh end up in one triangle submesh.
		m.SetIndices (ind.ToArray(), MeshTopology.Triangles, 0);
		m.RecalculateBounds ();
		
		m.UploadMeshData (false);	// false to keep data around in case it gets skinned at some point
		
		return m;
	}
	
	/// <summary>
	/// Merges already skinned meshes and keeps their vertex space. Each mesh's bind poses are
	/// appended in order, and its bone indices are shifted past the bind poses before it. Winding
	/// is left as is, and snow never applies because no normals reach the filters.
	/// </summary>
	public static Mesh CombineSkinnedMeshes (Mesh[] meshes, int flags, VertexChannels channels = VertexChannels.Colors | VertexChannels.Normals) {
		LoadFilters();
		
		int numVertices = 0;
		
		foreach (Mesh mesh in meshes) {
			numVertices += mesh.vertexCount;
		}
		
		Matrix4x4[][] bindPoseArrays = Array.ConvertAll(meshes, (Mesh mesh) => mesh.bindposes);
		int[] bindPoseCounts = Array.ConvertAll(bindPoseArrays, (Matrix4x4[] bindPoseSet) => bindPoseSet.Length);
		
		int[] bindPoseOffsets = new int[bindPoseCounts.Length];

		// Running offsets: bind pose counts {3,2,4} give offsets {0,3,5} and a total of 9.
		bindPoseOffsets[0] = 0;
		for (int i = 1; i < bindPoseCounts.Length; i++)
			bindPoseOffsets[i] = bindPoseOffsets[i-1]+bindPoseCounts[i-1];
		
		int totalBindPoses = bindPoseOffsets[bindPoseCounts.Length-1] + bindPoseCounts[bindPoseCounts.Length-1];
		
		Matrix4x4[] bindPoses = new Matrix4x4[totalBindPoses];
		
		for (int i = 0; i < meshes.Length; i++) {
			for (int j = 0; j < bindPoseCounts[i]; j++) {
				bindPoses[bindPoseOffsets[i]+j] = bindPoseArrays[i][j];
			}
		}
		
		Vector3[] v = new Vector3[numVertices];
		Vector3[] n = (channels & VertexChannels.Normals) == 0 ? null : new Vector3[numVertices];
		Color[] c = (channels & VertexChannels.Colors) == 0 ? null : new Color[numVertices];
		Vector2[] uv = (channels & VertexChannels.UV) == 0 ? null : new Vector2[numVertices];
		
		BoneWeight[] w = new BoneWeight[numVertices];
		
		List<int> ind = new List<int>();
		
		int vStart = 0;
		
		for (int meshI = 0; meshI < meshes.Length; meshI++) {
			Mesh mesh = meshes[meshI];
			int vCount = mesh.vertexCount;
			
			mesh.vertices.CopyTo (v, vStart);
			if (n != null)
				mesh.normals.CopyTo (n, vStart);
			if (c != null) {
				Color[] rawColors = mesh.colors;
				ApplyColorFilters (mesh.name, flags, rawColors, null);
				rawColors.CopyTo (c, vStart);
			}
			if (uv != null)
				mesh.uv.CopyTo (uv, vStart);
			
			BoneWeight[] rawBoneWeights = mesh.boneWeights;
			for (int j = 0; j < vCount; j++) {
				// With offset 3, bone 1 of that mesh becomes bone 4; weights are copied unchanged.
				w[vStart+j].boneIndex0 = rawBoneWeights[j].boneIndex0 + bindPoseOffsets[meshI];
				w[vStart+j].boneIndex1 = rawBoneWeights[j].boneIndex1 + bindPoseOffsets[meshI];
				w[vStart+j].boneIndex2 = rawBoneWeights[j].boneIndex2 + bindPoseOffsets[meshI];
				w[vStart+j].boneIndex3 = rawBoneWeights[j].boneIndex3 + bindPoseOffsets[meshI];
				w[vStart+j].weight0    = rawBoneWeights[j].weight0;
				w[vStart+j].weight1    = rawBoneWeights[j].weight1;
				w[vStart+j].weight2    = rawBoneWeights[j].weight2;
				w[vStart+j].weight3    = rawBoneWeights[j].weight3;
			}
			
			for (int i = 0; i < mesh.subMeshCount; i++) {
				int[] rawIndicies = mesh.GetIndices(i);
				
				for (int j = 0; j < rawIndicies.Length; j++)
					rawIndicies[j] += vStart;
				
				ind.AddRange(rawIndicies);
			}
			
			vStart += vCount;
		}
		
		Mesh m = new Mesh ();
		m.vertices = v;
		if (n != null)
			m.normals = n;
		if (c != null)
			m.colors = c;
		if (uv != null)
			m.uv = uv;
		m.boneWeights = w;
		m.bindposes = bindPoses;
		
		m.SetIndices(ind.ToArray(), MeshTopology.Triangles, 0);
		m.RecalculateBounds ();
		
		m.UploadMeshData (false);	// false to keep data around in case it gets skinned at some point
		
		return m;
	}
}
