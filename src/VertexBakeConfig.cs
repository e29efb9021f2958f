/*
 * Maps materials to bake groups and keeps baked meshes per theme, saving each theme's bakes as an
 * appended binary file in a FileCache. Load makes one theme current, stashing the previous one in
 * memory or reading the new one's file through LoadAllMeshes. AddMeshes appends through a writer
 * that is opened on demand and closed by Save. Every enabled config is in a static set so
 * SaveAllBakes and UnloadAllBakes reach all of them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "VertexBakeConfig")]
public class VertexBakeConfig : ScriptableObject
{
	[System.Serializable]
	public class BakeSource
	{
		public Material material;
		[Tooltip("Bake in lighting.")]
		public bool light;
		[Tooltip("Bake in material tint colour.")]
		public bool tint;
		[Tooltip("Bake in uv offset from material.")]
		public bool offsetUVs;
	}

	[System.Serializable]
	public class BakeTarget
	{
		public Material material;
		public bool outputColors;
		public bool outputNormals;
		public bool outputUVs;
	}

	[System.Serializable]
	public class BakeGroup
	{
		public BakeSource[] sources;
		public BakeTarget target;

		public VertexChannels GetOutputChannels()
		{
			var channels = VertexChannels.None;
			if(target.outputColors) channels |= VertexChannels.Colors;
			if(target.outputNormals) channels |= VertexChannels.Normals;
			if(target.outputUVs) channels |= VertexChannels.UV;
			return channels;
		}
	}


	const string CACHE_FORMAT = "a";

	[Tooltip("Changing this value will cause cached bakes to be rebuilt.")] public string cacheVersion;
	public BakeGroup[] bakeGroups;

	FileCache cache;
	string currentTheme;
	long endOfCache = -1;
	Dictionary<string, Mesh[]> bakedMeshes;
	BinaryWriter binWriter;
	Dictionary<string, Dictionary<string, Mesh[]>> themeStashes;
	Dictionary<Material, int> srcLookup;
	static HashSet<VertexBakeConfig> configs = new HashSet<VertexBakeConfig>();

	public static void SaveAllBakes()
	{
		foreach(var config in configs)
			if(!config.IsSaved())
				config.Save();
	}

	public static void UnloadAllBakes(string unlessTheme = null)
	{
		foreach(var config in configs)
			config.Unload(unlessTheme);
	}

	public string GetCurrentTheme() { return currentTheme; }
	public bool IsSaved() { return binWriter == null; }

	/// <summary>
	/// Unpacks the value built in OnEnable: group 2, source 5 is stored as (2 &lt;&lt; 16) + 5 =
	/// 131077 and comes back as 2 and 5; an unknown or null material gives -1, -1.
	/// </summary>
	public void GetBakeSource(Material mat, out int group, out int source)
	{
		int val;
		if(mat != null && srcLookup.TryGetValue(mat, out val))
		{
			group = val >> 16;
			source = val & 0xffff;
		}
		else
		{
			group = -1;
			source = -1;
		}
	}

	void OnEnable()
	{
		// A null bakedMeshes means no theme is loaded, so any open writer is closed and theme
		// state reset.
		if(bakedMeshes == null)
		{
			Save();
			currentTheme = null;
			endOfCache = -1;
		}

		// Without cacheVersion there is no cache, and Load reads nothing back.
		if(!string.IsNullOrEmpty(cacheVersion) && cache == null)
			cache = new FileCache(name, cacheVersion + CACHE_FORMAT);

		configs.Add(this);

		srcLookup = new Dictionary<Material, int>();

		if(bakeGroups != null)
			for(int i = 0; i < bakeGroups.Length; i++)
			{
				var group = bakeGroups[i];
				if(group.sources != null)
					for(int j = 0; j < group.sources.Length; j++)
						srcLookup.Add(group.sources[j].material, (i << 16) + j);
			}
	}

	void OnDestroy()
	{
		Unload(null);
		configs.Remove(this);
	}

	void StashTheme()
	{
		// nothing to stash
		if(currentTheme == null) return;

		Save();

		if(themeStashes == null) themeStashes = new Dictionary<string, Dictionary<string, Mesh[]>>();
		themeStashes.Add(currentTheme, bakedMeshes);
		currentTheme = null;
		bakedMeshes = null;
		endOfCache = -1;
	}

	bool TryUnstashTheme(string themeName)
	{
		if(themeStashes == null || themeName == null) return false;
		if(!themeStashes.TryGetValue(themeName, out bakedMeshes)) return false;

		themeStashes.Remove(themeName);
		currentTheme = themeName;
		endOfCache = -1;
		return true;
	}

	void SaveMeshes(string key, VertexFilteredMeshInfo[] meshes)
	{
		if(binWriter == null)
		{
			var fh = cache.OpenWrite(currentTheme + ".vfm", FileMode.OpenOrCreate);
			if(fh == null) return;
			// A non-negative endOfCache cuts off anything after the last complete entry, such as a
			// tail LoadAllMeshes could not parse; -1 keeps the whole file.
			if(endOfCache >= 0) fh.SetLength(endOfCache);
			fh.Seek(0, SeekOrigin.End);
			binWriter = new BinaryWriter(fh);
		}

		var bin = binWriter;

		// An entry is the key, a one-byte mesh count, then a record or a zero char per mesh; a
		// null array is written with count 0.
		bin.Write(key);

		if(meshes == null)
		{
			bin.Write((byte)0);
			return;
		}

		bin.Write((byte)meshes.Length);

		foreach(var info in meshes)
		{
			if(info != null)
			{
				info.Write(bin);
			}
			else
			{
				bin.Write('\0');
			}
		}

		endOfCache = binWriter.BaseStream.Position;
	}

	bool LoadAllMeshes(Stream input)
	{
		var bin = new BinaryReader(input);

		var info = new VertexFilteredMeshInfo();

		while(input.Position < input.Length)
		{
			var key = bin.ReadString();
			int len = bin.ReadByte();

			Mesh[] meshes = null;

			if(len > 0)
			{
				meshes = new Mesh[len];
				for(int i = 0; i < len; i++)
				{
					if(bin.PeekChar() == 0)
					{
						bin.ReadChar();
					}
					else
					{
						if(!info.Read(bin)) return false;
						meshes[i] = info.ToMesh();
					}
				}
			}

			bakedMeshes.Add(key, meshes);

			// Advanced only after a whole entry, so a failed read leaves it at the end of the last
			// good one.
			endOfCache = input.Position;
		}
		
		return true;
	}

	void UnloadCurrent()
	{
		Save();

		if(bakedMeshes != null)
			foreach(var entry in bakedMeshes)
			{
				if(entry.Value != null)
					foreach(var mesh in entry.Value)
						Destroy(mesh);
			}

		currentTheme = null;
		bakedMeshes = null;
		endOfCache = -1;
	}

	public void Unload(string unlessTheme = null)
	{
		// The kept theme is stashed so it survives; with nothing else stashed there is nothing to
		// free.
		if(currentTheme == unlessTheme)
		{
			if(themeStashes == null)  return;
			StashTheme();
		}

		UnloadCurrent();

		if(themeStashes != null)
		{
			var keys = themeStashes.Keys;
			// Keys are copied first because TryUnstashTheme removes from themeStashes during the
			// loop.
			var buffer = new string[keys.Count];
			keys.CopyTo(buffer, 0);
			foreach(var key in buffer)
			{
				if(key == unlessTheme) continue;
				TryUnstashTheme(key);
				UnloadCurrent();
			}
		}

		// Makes the kept theme current again; a null or unstashed name does nothing.
		TryUnstashTheme(unlessTheme);
	}

	public void Load(string themeName)
	{
		if(themeName == currentTheme) return;

		StashTheme();

		if(TryUnstashTheme(themeName)) return;

		currentTheme = themeName;
		bakedMeshes = new Dictionary<string, Mesh[]>();
		// Zero, so a missing or unreadable file is truncated to empty on the first write.
		endOfCache = 0;

		if(cache == null) return;
		cache.Load(themeName + ".vfm", LoadAllMeshes);
	}

	public void Save()
	{
		if(currentTheme == null || binWriter == null) return;

		binWriter.Flush();
		binWriter.Close();
		binWriter = null;
	}

	public void AddMeshes(string themeName, string bakeName, VertexFilteredMeshInfo[] infos, Mesh[] meshes)
	{
		// Write errors are swallowed and the meshes still join the current theme; Add throws if
		// bakeName already exists.
		try { SaveMeshes(bakeName, infos); } catch { }

		bakedMeshes.Add(bakeName, meshes);
	}

	public bool TryGetMeshes(string themeName, string bakeName, out Mesh[] meshes)
	{
		if(themeName != null && themeName != currentTheme)
			Load(themeName);

		return bakedMeshes.TryGetValue(bakeName, out meshes);
	}
}
