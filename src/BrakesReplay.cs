using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One recorded run: who rode what on which theme, the world seed and rules, the traffic seeds in
/// the order spawners asked for them, the car's path sampled over run time, the pickups claimed
/// and when the car crashed. It can be written to bytes for sharing and read back.
/// </summary>
public class BrakesReplay
{
    const ushort SAVE_FILE_VERSION = 1;

    public struct Frame
    {
        public float time;
        public Vector3 position;
        public Quaternion rotation;
    }

    public struct ClaimedPickup
    {
        public float time;
        public PickupManager.PickupType type;
        public float duration;
    }

    public int vehicleID;
    public int driverID;
    public int costumeID;
    public int themeID = -1;
    public float distance;
    /// <summary>Run time of the crash, or -1 when the recording ended without one.</summary>
    public float crashTime = -1f;
    public WorldBuilderRecordingInfo world = new WorldBuilderRecordingInfo();
    public readonly List<int> trafficSeeds = new List<int>();
    public readonly List<Frame> frames = new List<Frame>();
    public readonly List<ClaimedPickup> pickups = new List<ClaimedPickup>();

    /// <summary>
    /// True for a replay that came from a shared link rather than from this device.
    /// </summary>
    public bool WasDownloaded { get; private set; }

    public void AddFrame(float time, Transform t)
    {
        frames.Add(new Frame { time = time, position = t.position, rotation = t.rotation });
    }

    /// <summary>
    /// The recorded pose at a run time, blended between the two nearest samples and held at the
    /// last one. False when nothing was recorded.
    /// </summary>
    public bool Sample(float time, out Vector3 position, out Quaternion rotation)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;
        if (frames.Count == 0)
            return false;

        int hi = frames.FindIndex(f => f.time > time);
        if (hi < 0)
            hi = frames.Count - 1;
        int lo = Mathf.Max(0, hi - 1);

        Frame a = frames[lo], b = frames[hi];
        float span = b.time - a.time;
        float k = span > 0f ? Mathf.Clamp01((time - a.time) / span) : 1f;
        position = Vector3.Lerp(a.position, b.position, k);
        rotation = Quaternion.Slerp(a.rotation, b.rotation, k);
        return true;
    }

    public byte[] SaveDataToMemory()
    {
        using (MemoryStream ms = new MemoryStream())
        using (BinaryWriter bin = new BinaryWriter(ms))
        {
            bin.Write(SAVE_FILE_VERSION);
            bin.Write(vehicleID);
            bin.Write(driverID);
            bin.Write(costumeID);
            bin.Write(themeID);
            bin.Write(distance);
            bin.Write(crashTime);

            // BinaryWriter refuses null strings, and an empty hash means "the rules on disk".
            world.rulesHash = world.rulesHash ?? string.Empty;
            world.propRulesHash = world.propRulesHash ?? string.Empty;
            world.Write(bin);

            bin.Write(trafficSeeds.Count);
            foreach (int seed in trafficSeeds)
                bin.Write(seed);

            bin.Write(frames.Count);
            foreach (Frame f in frames)
            {
                bin.Write(f.time);
                bin.Write(f.position.x); bin.Write(f.position.y); bin.Write(f.position.z);
                bin.Write(f.rotation.x); bin.Write(f.rotation.y); bin.Write(f.rotation.z); bin.Write(f.rotation.w);
            }

            bin.Write(pickups.Count);
            foreach (ClaimedPickup p in pickups)
            {
                bin.Write(p.time);
                bin.Write((int)p.type);
                bin.Write(p.duration);
            }

            bin.Flush();
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Reads what SaveDataToMemory wrote; null for another version or damaged bytes.
    /// </summary>
    public static BrakesReplay LoadDataFromMemory(byte[] data, bool downloaded)
    {
        try
        {
            using (BinaryReader bin = new BinaryReader(new MemoryStream(data)))
            {
                if (bin.ReadUInt16() != SAVE_FILE_VERSION)
                    return null;

                BrakesReplay r = new BrakesReplay();
                r.WasDownloaded = downloaded;
                r.vehicleID = bin.ReadInt32();
                r.driverID = bin.ReadInt32();
                r.costumeID = bin.ReadInt32();
                r.themeID = bin.ReadInt32();
                r.distance = bin.ReadSingle();
                r.crashTime = bin.ReadSingle();
                r.world.Read(bin);

                int n = bin.ReadInt32();
                for (int i = 0; i < n; i++)
                    r.trafficSeeds.Add(bin.ReadInt32());

                n = bin.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    Frame f = new Frame();
                    f.time = bin.ReadSingle();
                    f.position = new Vector3(bin.ReadSingle(), bin.ReadSingle(), bin.ReadSingle());
                    f.rotation = new Quaternion(bin.ReadSingle(), bin.ReadSingle(), bin.ReadSingle(), bin.ReadSingle());
                    r.frames.Add(f);
                }

                n = bin.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    ClaimedPickup p = new ClaimedPickup();
                    p.time = bin.ReadSingle();
                    p.type = (PickupManager.PickupType)bin.ReadInt32();
                    p.duration = bin.ReadSingle();
                    r.pickups.Add(p);
                }
                return r;
            }
        }
        catch (Exception e) when (e is EndOfStreamException || e is IOException || e is ArgumentException)
        {
            return null;
        }
    }
}
