/*
 * Holds a mesh's triangle indices and vertex channels apart from a Mesh, converts to and from Mesh
 * objects, and serialises one record to a binary stream. A record is a start marker, the name,
 * counts and a channel mask, 16-bit indices, the present channels, then a trailing check value
 * derived from the body's byte length. Read returns false on a wrong marker, count, size or check
 * value.
 */
using System;
using System.IO;
using UnityEngine;

public class VertexFilteredMeshInfo
{
	public string name;
	public int[] indicies;
	public Vector3[] positions;
	public Color32[] colors;
	public Vector3[] normals;
	public Vector2[] uvs;

	const uint MAGIC_NONCE0_OLD = 139917003;
	const uint MAGIC_NONCE0 = 4176253096;
	const uint MAGIC_NONCE1 = 3661162175;	// ^ EOF-BOF

	public VertexFilteredMeshInfo() {}

	public void Clear()
	{
		name = null;
		indicies = null;
		positions = null;
		colors = null;
		normals = null;
		uvs = null;
	}

	/// <summary>
	/// Optional channels left null are not assigned; by default UploadMeshData releases the
	/// CPU-side copy.
	/// </summary>
	public void Apply(Mesh mesh, bool markNoLogerReadable = true)
	{
		if(name != null)
			mesh.name = name;

		mesh.vertices = positions;

		if(colors != null) mesh.colors32 = colors;
		if(normals != null) mesh.normals = normals;
		if(uvs != null) mesh.uv = uvs;

		mesh.SetIndices(indicies, MeshTopology.Triangles, 0);

		mesh.RecalculateBounds();

		// For iOS platforms we should avoid forcing Unity to keep meshes in memory as it fudges iOS memory management.
		mesh.UploadMeshData(markNoLogerReadable);
	}

	public Mesh ToMesh(bool markNoLogerReadable = true)
	{
		var mesh = new Mesh();
		Apply(mesh, markNoLogerReadable);
		return mesh;
	}

	public static VertexFilteredMeshInfo FromMesh(Mesh mesh, VertexChannels channels = VertexChannels.All)
	{
		var info = new VertexFilteredMeshInfo();

		info.name = mesh.name;
		info.indicies = mesh.GetIndices(0);
		info.positions = mesh.vertices;
		info.colors = null;
		info.normals = null;
		info.uvs = null;

		// A requested channel that is empty on the mesh is stored as null, so GetChannels and
		// Write leave it out.
		if((channels & VertexChannels.Colors) != 0) {
			var v = mesh.colors32;
			info.colors = v == null || v.Length <= 0 ? null : v;
		}

		if((channels & VertexChannels.Normals) != 0) {
			var v = mesh.normals;
			info.normals = v == null || v.Length <= 0 ? null : v;
		}

		if((channels & VertexChannels.UV) != 0) {
			var v = mesh.uv;
			info.uvs = v == null || v.Length <= 0 ? null : v;
		}

		return info;
	}

	public VertexChannels GetChannels()
	{
		var channels = VertexChannels.None;
		if(colors != null) channels |= VertexChannels.Colors;
		if(normals != null) channels |= VertexChannels.Normals;
		if(uvs != null) channels |= VertexChannels.UV;
		return channels;
	}

	public void Write(BinaryWriter bin)
	{
		bin.Write(MAGIC_NONCE0);

		bin.Write(name);

		// Taken after the name, so the check covers counts, mask and arrays but not the marker or
		// name.
		uint BOF = (uint)bin.BaseStream.Position;

		var channels = GetChannels();

		bin.Write(indicies.Length);
		bin.Write(positions.Length);
		bin.Write((ushort)channels);

		foreach(var i in indicies) bin.Write((ushort)i);

		WriteVector3Array(bin, positions);
		if((channels & VertexChannels.Colors) != 0) WriteColor32Array(bin, colors);
		if((channels & VertexChannels.Normals) != 0) WriteVector3Array(bin, normals);
		if((channels & VertexChannels.UV) != 0) WriteVector2Array(bin, uvs);

		// verification count
		uint EOF = (uint)bin.BaseStream.Position;
		bin.Write(MAGIC_NONCE1 ^ (EOF - BOF));
	}

	public bool Read(BinaryReader bin)
	{
		Clear();

		uint MAGIC_0 = bin.ReadUInt32();

		if(MAGIC_0 == MAGIC_NONCE0_OLD)
		{
			// An older-format marker throws rather than returning false.
			throw new Exception("Old format mesh bake! Change your cache version!");
		}
		else if(MAGIC_0 != MAGIC_NONCE0)
		{
			return false;
		}

		name = bin.ReadString();

		uint BOF = (uint)bin.BaseStream.Position;

		int indexCount = bin.ReadInt32();
		int vertCount  = bin.ReadInt32();
		var channels   = (VertexChannels)bin.ReadUInt16();

		if(indexCount <= 0 || vertCount <= 0)
		{
			return false;
		}

		int bytesPerVert = 12;
		if((channels & VertexChannels.Colors) != 0) bytesPerVert += 3;
		if((channels & VertexChannels.Normals) != 0) bytesPerVert += 12;
		if((channels & VertexChannels.UV) != 0) bytesPerVert += 8;

		// The 14 extra bytes are the two Int32 counts, the UInt16 mask and the trailing UInt32.
		// With 3 indices and 3 vertices carrying colours and normals, bytesPerVert is 12 + 3 + 12
		// = 27 and the stream must hold BOF + 6 + 81 + 14 = BOF + 101 bytes.
		int totalBytes = (int)BOF + indexCount*2 + vertCount*bytesPerVert + 14;
		if(bin.BaseStream.Length < totalBytes)
		{
			return false;
		}

		indicies = new int[indexCount];
		for(int i = 0; i < indexCount; i++)
			indicies[i] = bin.ReadUInt16();
		
		positions = ReadVector3Array(bin, vertCount);
		if((channels & VertexChannels.Colors) != 0) colors = ReadColor32Array(bin, vertCount);
		if((channels & VertexChannels.Normals) != 0) normals = ReadVector3Array(bin, vertCount);
		if((channels & VertexChannels.UV) != 0) uvs = ReadVector2Array(bin, vertCount);

		// verification
		uint EOF = (uint)bin.BaseStream.Position;
		uint MAGIC_1 = bin.ReadUInt32();

		// Matches only when reading consumed exactly as many body bytes as Write produced, so a
		// mask or counts that disagree with the data are rejected.
		if(MAGIC_1 != (MAGIC_NONCE1 ^ (EOF - BOF)))
		{
			return false;
		}

		return true;
	}

	internal void WriteVector2Array(BinaryWriter bin, Vector2[] vecs)
	{
		foreach(var v in vecs)
		{
			bin.Write(v.x);
			bin.Write(v.y);
		}
	}

	internal Vector2[] ReadVector2Array(BinaryReader bin, int count)
	{
		var vecs = new Vector2[count];
		for(int i = 0; i < count; i++)
		{
			vecs[i].x = bin.ReadSingle();
			vecs[i].y = bin.ReadSingle();
		}
		return vecs;
	}

	internal void WriteVector3Array(BinaryWriter bin, Vector3[] vecs)
	{
		foreach(var v in vecs)
		{
			bin.Write(v.x);
			bin.Write(v.y);
			bin.Write(v.z);
		}
	}

	internal Vector3[] ReadVector3Array(BinaryReader bin, int count)
	{
		var vecs = new Vector3[count];
		for(int i = 0; i < count; i++)
		{
			vecs[i].x = bin.ReadSingle();
			vecs[i].y = bin.ReadSingle();
			vecs[i].z = bin.ReadSingle();
		}
		return vecs;
	}

	internal void WriteColor32Array(BinaryWriter bin, Color32[] cols)
	{
		foreach(var c in cols)
		{
			// Only RGB is stored; ReadColor32Array restores alpha as 255.
			bin.Write(c.r);
			bin.Write(c.g);
			bin.Write(c.b);
		}
	}

	internal Color32[] ReadColor32Array(BinaryReader bin, int count)
	{
		var cols = new Color32[count];
		for(int i = 0; i < count; i++)
		{
			cols[i].r = bin.ReadByte();
			cols[i].g = bin.ReadByte();
			cols[i].b = bin.ReadByte();
			cols[i].a = 255;
		}
		return cols;
	}
}
