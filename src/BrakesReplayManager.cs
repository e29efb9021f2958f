using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records every run as a BrakesReplay, plays one back in place of the player (watching), or races
/// the player against one as a ghost car (challenging). The next run's mode is queued between
/// runs: ViewThisReplayNext, ChallengeThisReplayNext or DisableRecordingNextRun, and taken up by
/// StartRun. The queued replay also fixes the next scene's theme, world seed, rules and traffic.
/// </summary>
public class BrakesReplayManager : MonoBehaviour
{
    const float SAMPLE_INTERVAL = 0.1f;

    public static BrakesReplayManager instance;

    /// <summary>The run being recorded, or the one being watched.</summary>
    public static BrakesReplay currentReplay;
    /// <summary>The run raced as a ghost while challenging.</summary>
    public static BrakesReplay ghostReplay;
    /// <summary>The next run plays currentReplay back instead of taking input.</summary>
    public static bool bReplayNext;

    public static event Action<string> onDisplayFeedbackText;

    [NonSerialized] public bool revived;

    static bool challengeNext;
    static bool skipRecordingNextRun;
    static bool recording;
    static bool playing;
    static bool challenging;

    // The replay the current scene's world was built for, and the traffic seeds handed out since
    // it loaded, kept until a new recording takes them.
    static BrakesReplay sceneReplay;
    static readonly List<int> sceneTrafficSeeds = new List<int>();
    static int trafficSeedIndex;

    float runTime;
    float nextSample;
    int nextPickup;
    bool ghostPassed;
    Vehicle ghost;

    void Awake()
    {
        instance = this;
        WorldBuilder.GetRNGSeed += SupplyWorldSeed;
        TrafficSpawner.onGetSeed = GetTrafficSeed;
        TrafficSpawner.onSetSeed = SetTrafficSeed;
        Vehicle.onVehicleCrashed += OnPlayerCrashed;
    }

    void OnDestroy()
    {
        WorldBuilder.GetRNGSeed -= SupplyWorldSeed;
        Vehicle.onVehicleCrashed -= OnPlayerCrashed;
        if (instance == this)
            instance = null;
    }

    public static bool RecordingReplay()
    {
        return recording;
    }

    public static bool PlayingReplay()
    {
        return playing;
    }

    public static bool ChallengingReplay()
    {
        return challenging;
    }

    public static void ViewThisReplayNext(BrakesReplay r)
    {
        currentReplay = r;
        bReplayNext = r != null;
        challengeNext = false;
    }

    public static void ChallengeThisReplayNext(BrakesReplay r)
    {
        ghostReplay = r;
        challengeNext = r != null;
        bReplayNext = false;
    }

    public static void DisableRecordingNextRun()
    {
        skipRecordingNextRun = true;
    }

    /// <summary>
    /// The replay the next scene is built for, if one is queued.
    /// </summary>
    static BrakesReplay QueuedReplay()
    {
        if (bReplayNext)
            return currentReplay;
        return challengeNext ? ghostReplay : null;
    }

    /// <summary>
    /// Theme of the queued replay, or -1 to keep the player's choice.
    /// </summary>
    public static int GetThemeForGhost()
    {
        BrakesReplay r = QueuedReplay();
        return r != null ? r.themeID : -1;
    }

    /// <summary>
    /// Takes up the queued mode when a run starts. A replay that is watched is not recorded again;
    /// a challenged or normal run is recorded unless DisableRecordingNextRun asked otherwise.
    /// </summary>
    public static void StartRun()
    {
        playing = bReplayNext && currentReplay != null;
        challenging = !playing && challengeNext && ghostReplay != null;
        recording = !playing && !skipRecordingNextRun;
        bReplayNext = challengeNext = skipRecordingNextRun = false;

        if (recording)
        {
            BrakesReplay r = new BrakesReplay();
            r.vehicleID = GameData.GetVehicle();
            r.driverID = GameData.GetDriver();
            r.costumeID = GameData.GetCostume(r.driverID);
            r.themeID = ThemeInfo.currentIndex;
            r.world.seed = WorldBuilder.rngSeed;
            r.world.rulesHash = WorldBuilder.GetRules() != null ? WorldBuilder.GetRules().hash : null;
            r.world.propRulesHash = WorldBuilder.GetPropRules() != null ? WorldBuilder.GetPropRules().hash : null;
            r.trafficSeeds.AddRange(sceneTrafficSeeds);
            currentReplay = r;
        }

        if (instance != null)
            instance.BeginRun();
    }

    /// <summary>
    /// Ends recording and watching; the finished replay stays as currentReplay, and the challenge
    /// flag stays up until the next run so the end screens can read it. Safe to call more than
    /// once.
    /// </summary>
    public static void NotifyOnGameEnd()
    {
        if (recording)
            currentReplay.distance = Mathf.Max(currentReplay.distance, GameData.travelledDistance);
        recording = false;
        playing = false;
    }

    /// <summary>
    /// Notes a power-up claimed this run so a playback can grant it at the same moment.
    /// </summary>
    public void AddClaimedPickupToCurrent(PickupManager.PickupType type, float duration)
    {
        if (!recording)
            return;
        currentReplay.pickups.Add(new BrakesReplay.ClaimedPickup { time = runTime, type = type, duration = duration });
    }

    void BeginRun()
    {
        runTime = 0f;
        nextSample = 0f;
        nextPickup = 0;
        ghostPassed = false;

        if (playing)
            GameManager.instance.playerVehicle.rBody.isKinematic = true;

        if (challenging)
            SpawnGhost();
    }

    void SpawnGhost()
    {
        VehicleInfo[] vehicles = VehicleInfoSet.instance.data;
        int id = ghostReplay.vehicleID >= 0 && ghostReplay.vehicleID < vehicles.Length ? ghostReplay.vehicleID : 0;
        ghost = GameManager.instance.CreateGhost(vehicles[id].LoadGhostPrefab()).GetComponent<Vehicle>();
        ghost.bGhost = true;
        // The power-up manager woke before the ghost flag was set, so it is removed here.
        if (ghost.abilityManager != null)
            Destroy(ghost.abilityManager);
        ghost.abilityManager = null;
        ghost.rBody.isKinematic = true;
        ghost.vehicleInfo = vehicles[id];
        ghost.SetDriverIndex(ghostReplay.driverID);
        ghost.GameStarted();
    }

    void Update()
    {
        if (!GameManager.gameStarted || GameManager.instance == null || GameManager.instance.paused)
            return;

        runTime += Time.deltaTime;
        Vehicle player = GameManager.instance.playerVehicle;

        if (recording && player != null)
        {
            if (!player.crashed && runTime >= nextSample)
            {
                currentReplay.AddFrame(runTime, player.transform);
                nextSample += SAMPLE_INTERVAL;
            }
            currentReplay.distance = Mathf.Max(currentReplay.distance, GameData.travelledDistance);
        }

        if (playing && player != null)
        {
            Drive(player, currentReplay);
            while (nextPickup < currentReplay.pickups.Count && currentReplay.pickups[nextPickup].time <= runTime)
            {
                PickupManager.ApplyPickup(currentReplay.pickups[nextPickup].type, currentReplay.pickups[nextPickup].duration);
                nextPickup++;
            }
        }

        if (challenging)
        {
            if (ghost != null)
                Drive(ghost, ghostReplay);

            if (!ghostPassed && GameData.travelledDistance > ghostReplay.distance)
            {
                ghostPassed = true;
                if (onDisplayFeedbackText != null)
                    onDisplayFeedbackText(Translation.Format("ghosts.ahead", (GameData.travelledDistance - ghostReplay.distance).ToString("F0")));
            }
        }
    }

    /// <summary>
    /// Moves a car along a replay's path and crashes it where the recording crashed.
    /// </summary>
    void Drive(Vehicle v, BrakesReplay r)
    {
        if (v.crashed)
            return;

        Vector3 pos;
        Quaternion rot;
        if (!r.Sample(runTime, out pos, out rot))
            return;

        if (Time.deltaTime > 0f)
            v.rBody.velocity = (pos - v.transform.position) / Time.deltaTime;
        v.transform.position = pos;
        v.transform.rotation = rot;

        if (r.crashTime >= 0f && runTime >= r.crashTime)
            v.Crash(pos, rot, false, false);
    }

    void OnPlayerCrashed()
    {
        if (!recording)
            return;
        currentReplay.AddFrame(runTime, GameManager.instance.playerVehicle.transform);
        currentReplay.crashTime = runTime;
    }

    /// <summary>
    /// Runs as a scene's WorldBuilder wakes: a queued replay's seed and rules rebuild its world.
    /// </summary>
    static void SupplyWorldSeed()
    {
        sceneTrafficSeeds.Clear();
        trafficSeedIndex = 0;

        BrakesReplay r = sceneReplay = QueuedReplay();
        WorldBuilder.rulesHash = r != null ? r.world.rulesHash : null;
        WorldBuilder.propRulesHash = r != null ? r.world.propRulesHash : null;
        if (r != null)
            WorldBuilder.rngSeed = r.world.seed;
    }

    /// <summary>
    /// The replay the scene was built for hands its traffic seeds out in the order they were drawn; -1
    /// lets the spawner draw a fresh one. Every seed handed out is also kept for the recording.
    /// </summary>
    static int GetTrafficSeed()
    {
        BrakesReplay r = sceneReplay;
        if (r == null || trafficSeedIndex >= r.trafficSeeds.Count)
            return -1;
        int seed = r.trafficSeeds[trafficSeedIndex];
        SetTrafficSeed(seed);
        return seed;
    }

    static void SetTrafficSeed(int seed)
    {
        trafficSeedIndex++;
        if (recording)
            currentReplay.trafficSeeds.Add(seed);
        else
            sceneTrafficSeeds.Add(seed);
    }
}
