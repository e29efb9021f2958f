/*
 * Sets up and runs one play session in a scene: Awake places the player vehicle with its driver,
 * armor effect, missile launcher and machine guns, and reads spawn points from the scene or from
 * the last respawn point on a revive. StartGameIntro builds the world and either fires the
 * cut-scene event or calls StartGame directly. StartGame then creates the camera and launches the
 * vehicle. Static flags and counters outlive scene loads, so they carry the revive state, the
 * prop-collision disable count and the interstitial-ad timing from one run to the next. GoToScene
 * fades out, tears down the world and loads the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BrakesUnlocks;

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake only after the save data is loaded, so it still points at the previous
    /// scene's manager during the early return that reloads scene 0.
    /// </summary>
    public static GameManager instance;
    public static int[] popupTracker;

    public static event System.Action onGameStarted;
    public static event System.Action onBeforeWorldBuilder;
    public static event System.Action onAfterWorldBuilder;
	public static event System.Action onPaused;
	public static event System.Action onUnPaused;
    public static event System.Action onScreenShotToggled;
    public static event System.Action onOrientationChanged;
    public static event System.Action onStartCutScene;

    /// <summary>
    /// Static so it survives the scene reload. Awake reads it to choose respawn-point placement,
    /// and StartGame clears it after use.
    /// </summary>
    public static bool reviving = false;
    public GameObject worldBuilder;
    [System.NonSerialized] public Transform worldRoot;

    [System.NonSerialized] public Vehicle playerVehicle;

    public GameObject armorEffectsPrefab;
    public GameObject missileLauncherPrefab;
    public GameObject LMGPrefab;
    public GameObject cameraManagerPrefab;
    public GameObject UIVehiclePrefab;

    private GameObject currentUICar;
    public GameObject currentUIVehicleRoot;

    private IntroController intro;

    [System.NonSerialized] public bool vrMode = false;
    [System.NonSerialized] public bool paused = false;
    [System.NonSerialized] public bool screenshotMode = false;

    /// <summary>
    /// Set once by LoadSaveGame and never cleared, so the save is loaded and startup analytics are
    /// logged once per process however many scenes load.
    /// </summary>
    private static bool gameLoaded = false;
    public static bool gameStarted = false;
	public static bool gameOver = false;
    public static bool introMode = false;
    public static bool muted = false;
    static int unmutedFrameRate;

    private Vector3 cameraSpawnPos;
    private Quaternion cameraSpawnRot;

    public Vector3 spawnPos;

    public Vector3 startPos;
    public Quaternion startRot;

    Vector2 screenResolution;

    /// <summary>
    /// Captured in Awake before the run starts, so it keeps the previous best even after this run
    /// raises the stored maximum.
    /// </summary>
    [System.NonSerialized] public float bestDistanceAtStart;

    // physics things
    private static int vehicleLayer;
    private static int hamsterLayer;
    private static int destructibleLayer;

    public Light mainLight;
    public static System.Action<bool> onApplicationPause;

    private const int MAIN_SCENE = 1;
    private const int BRIDGE_SCENE = 2;
    private const int SELECTION_SCENE = 3;
    private const int SHOP_SCENE = 4;

    public Canvas mainCanvas;
    public float steeringSensitivity = 3f;


    #region Interstitial Trigger Management
    private static bool delayInterstitial = false;
    private static int gamesSinceAd = 0;
    private static bool firstAd = true;
    private static bool firstTimePlayerAds = false; // a flag to see if player is new from us
    /// <summary>
    /// Latched by ProcessInterstitial with |=, so once set it stays true until an ad is actually
    /// shown or a purchase clears it.
    /// </summary>
    private static bool bAdNext = false;
    /// <summary>
    /// Counts only foreground time: OnApplicationPause adds elapsed time on going to background and
    /// restarts the clock on resume, and ProcessInterstitial adds the time since the last check.
    /// </summary>
    static System.TimeSpan timeSinceAd = System.TimeSpan.Zero;
    static System.DateTime lastAdTime = System.DateTime.UtcNow;

    /// <summary>
    /// Counts ended runs that were not revives since the save was first loaded in this process.
    /// </summary>
    public static int totalRuns { get; private set; }
    #endregion

    public static bool gameVersionLocked = false;

    /// <summary>
    /// Called from Awake when the save is not loaded yet. The gameLoaded guard turns any later call
    /// into a no-op.
    /// </summary>
    public static void LoadSaveGame()
    {
        if (!gameLoaded)
        {
            totalRuns = 0;

            GameData.Load();
            if (GameData.IsNewSaveGame())
            {
                firstTimePlayerAds = true;
            }
            gameLoaded = true;

            // Ownership shares are multiplied by 100 and truncated, so a share of 0.375 is logged
            // as 37.
            Analytics.LogStartup(
                GameData.GetCreationDate(),
                (int)GameData.GetTravelledDistanceTotal(),
                GameData.GetTotalCoinCount(),
                (int)(GameData.CostumesOwned(true) * 100f),
                (int)(GameData.VehiclesOwned(true) * 100f)
            );
        }
    }

	/// <summary>
	/// Order matters: layers and the collision counter are reset first, then the vehicle and its
	/// attachments are built, and the spawn data is filled in before StartGame reads it.
	/// </summary>
	void Awake()
    {
        // initialize some physics stuff
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        hamsterLayer = LayerMask.NameToLayer("HamsterBall");
        destructibleLayer = LayerMask.NameToLayer("Destructible");

        // The counter and the ignore flag are static physics state that outlives the scene, so
        // both are reset here to give each scene a clean start with props colliding.
        collisionDisableCount = 0;
        Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, false);

        // With no save loaded, the save is loaded and scene 0 is loaded in place of finishing
        // set-up, so none of the fields below are filled in for this instance.
        if (!GameData.IsLoaded())
        {
            LoadSaveGame();
            SceneManager.LoadScene(0);
            return;
        }

        gameStarted = false;
		gameOver = false;
        introMode = true;

        instance = this;

        Application.targetFrameRate = 60;
        QualitySettings.shadowDistance = 20.0f;

        SkyboxRenderer.ApplySkybox(-1);
        var theme = ThemeInfo.current;
        theme.ApplyFogSettings();
        theme.ApplyAmbientLightSettings();

        Transform mainLightTransform = transform.parent.Find("MainLight");
        mainLight = mainLightTransform.GetComponent<Light>();

        if (theme.overrideLighting)
        {
            mainLightTransform.localEulerAngles = theme.lightRotation;
            mainLight.color = theme.lightColor;
            mainLight.intensity = theme.lightIntensity;
        }

        Shader.SetGlobalColor("globalColor", Color.white);

        worldRoot = GameObject.Find("WorldRoot").transform;

        // A normal start reads fixed scene markers. A revive starts at the last respawn point,
        // with the camera placed by the rider camera marker's local offset and rotation applied to
        // that point.
        if(!reviving)
        {
            spawnPos = GameObject.Find("CarSpawnPoint").transform.position;
            var startPosObj = GameObject.Find("StartPositionRider").transform;
            var cameraSpawnPosObj = GameObject.Find("CameraSpawnPositionRider").transform;
            startPos = startPosObj.position;
            startRot = startPosObj.rotation;
            cameraSpawnPos = cameraSpawnPosObj.position;
            cameraSpawnRot = cameraSpawnPosObj.rotation;
        }
        else
        {
            spawnPos = startPos = RespawnPoint.GetLastPosition();
            startRot = RespawnPoint.GetLastRotation();
            var cameraSpawnPosObj = GameObject.Find("CameraSpawnPositionRider").transform;
            cameraSpawnPos = startPos + cameraSpawnPosObj.localPosition;
            cameraSpawnRot = startRot * cameraSpawnPosObj.localRotation;
        }

        // A queued replay dictates the vehicle, driver and costume so playback matches the
        // recording; otherwise the saved choices are used.
        int vehicle = BrakesReplayManager.bReplayNext ? BrakesReplayManager.currentReplay.vehicleID : GameData.GetVehicle();

        // Any out-of-range index falls back to entry 0, so a stale saved index of, say, 12 with 10
        // entries still spawns a valid vehicle.
        if (vehicle < 0 || vehicle >= VehicleInfoSet.instance.data.Length)
            vehicle = 0;

        GameObject carPrefab = VehicleInfoSet.instance.data[vehicle].LoadPrefab();

        // Spawned one unit ahead of spawnPos; StartGame later moves it to startPos and sets its
        // launch velocity.
        GameObject carObject = Instantiate(
            carPrefab,
            spawnPos + new Vector3(0,0,1.0f),
            Quaternion.identity);

        playerVehicle = carObject.GetComponent<Vehicle>();
        playerVehicle.vehicleInfo = VehicleInfoSet.instance.data[vehicle];

        int driver = BrakesReplayManager.bReplayNext ? BrakesReplayManager.currentReplay.driverID : GameData.GetDriver();

        if (driver < 0 || driver >= DriverInfoSet.instance.data.Length)
            driver = 0;

        playerVehicle.SetDriverIndex(driver);
        playerVehicle.rBody.isKinematic = false;

        Transform armorPoint = playerVehicle.transform.Find("Body/Mesh/Body");
        GameObject armorEffectObject = Instantiate(
            armorEffectsPrefab,
            armorPoint.position,
            armorPoint.rotation);

        armorEffectObject.GetComponent<ArmorEffectsController>().SetScale(armorPoint);

        Transform launcherAttach = playerVehicle.transform.Find("Body/Weapons/Launcher_Ref");
        GameObject launcher = Instantiate(
            missileLauncherPrefab,
            launcherAttach.position,
            launcherAttach.rotation);

        launcher.transform.parent = launcherAttach;

        Transform lmgMountReferencePoint = playerVehicle.transform.Find("Body/Weapons/LMG_Ref");
        GameObject lmgContainer = Instantiate(
            LMGPrefab,
            lmgMountReferencePoint.transform.position,
            lmgMountReferencePoint.transform.rotation);

        {
            // GetComponentsInChildren includes the reference point itself, so it is skipped and
            // every descendant transform becomes a gun mount.
            var lmgMounts = lmgMountReferencePoint.GetComponentsInChildren<Transform>();
            foreach (var lmgMount in lmgMounts)
            {
                if (lmgMount == lmgMountReferencePoint)
                    continue;
                lmgContainer.GetComponent<LightMachineGuns>().AttachGunToMount(lmgMount);
            }
        }

        lmgContainer.transform.parent = lmgMountReferencePoint.transform;

        // On a revive no intro object is created, so intro stays null and the later null checks
        // skip hiding it.
        if(!reviving)
        {
	        GameObject go = Resources.Load<GameObject>(Global.ResourceRoot + "/Intro");
	        intro = Instantiate(go, spawnPos, Quaternion.identity).GetComponent<IntroController>();
	        intro.transform.parent = worldRoot;
	        intro.vehicle = playerVehicle;
        }

        // Seeds the stored resolution, and the forced check fires onOrientationChanged once so
        // listeners get the starting orientation.
        screenResolution = new Vector2(Screen.width, Screen.height);
        CheckOrientation(true);

        bestDistanceAtStart = GameData.GetTravelledDistanceMax();

        CrashEffect.LoadInstances();

        // Records the set-up this scene was built for. TriggerGameStart compares it with the
        // current choices to decide whether the scene must be rebuilt.
        currentConfig.costumeIdx = BrakesReplayManager.bReplayNext ? BrakesReplayManager.currentReplay.costumeID : GameData.GetCostume(driver);
        currentConfig.vehicleIdx = vehicle;
        currentConfig.themeIdx = ThemeInfo.currentIndex;
    }

    /// <summary>
    /// StartGame runs when a cut-scene ends, and OnReviveCompleted runs when the revive screen
    /// finishes. Both are removed in OnDisable so handlers from an unloaded scene are not called.
    /// </summary>
    void OnEnable()
    {
        Cutscene.onCutSceneEnded += StartGame;
    
        ReviveStartScreen.onCompleted += OnReviveCompleted;
    }

    public CrashEffect.Effect currentCrashEffect
    {
        get { return playerVehicle.myDriver.crashEffect; }
    }

    /// <summary>
    /// Snapshot of the costume, vehicle and theme indices a scene was set up with, compared field
    /// by field.
    /// </summary>
    struct GameConfig
    {
        public int costumeIdx;
        public int vehicleIdx;
        public int themeIdx;

        public GameConfig(int costume, int vehicle, int theme)
        {
            this.costumeIdx = costume;
            this.vehicleIdx = vehicle;
            this.themeIdx = theme;
        }

        /// <summary>
        /// Sets all three indices to -1 so, after the intro has started, any later choice with a
        /// non-negative index compares unequal and forces a scene restart.
        /// </summary>
        public void Consume()
        {
            this.costumeIdx = this.vehicleIdx = this.themeIdx = -1;
        }

        public static bool operator ==(GameConfig x, GameConfig y)
        {
            return x.costumeIdx == y.costumeIdx && x.vehicleIdx == y.vehicleIdx && x.themeIdx == y.themeIdx;
        }

        public static bool operator !=(GameConfig x, GameConfig y)
        {
            return !(x == y);
        }
    };

    /// <summary>
    /// Filled at the end of Awake and consumed by StartGameIntro.
    /// </summary>
    GameConfig currentConfig;

    /// <summary>
    /// Time scale is reset because an earlier scene may have left it paused or slowed.
    /// </summary>
    void Start()
    {
        // okay, now is the best time to kick off the interstitial ad
        Time.timeScale = 1f;

        if (!GameData.HasInAppPurchasedAnything())
            InterstitialAd.LoadAd();

        // Saves only when ProcessSetsUnlocked reports a change, and only once the save has been
        // loaded.
        if (gameLoaded && GameData.ProcessSetsUnlocked())
        {
            GameData.Save(false);
        }
    }

    void OnDisable()
    {
        Cutscene.onCutSceneEnded -= StartGame;
        ReviveStartScreen.onCompleted -= OnReviveCompleted;
    }

    /// <summary>
    /// Unlocked sets are processed only if the save was loaded, but the save is written in either
    /// case.
    /// </summary>
    void OnApplicationQuit()
    {
        InterstitialAd.CleanUp();

        if (gameLoaded)
            GameData.ProcessSetsUnlocked();

        GameData.Save(false);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Going to background: the foreground time since the last mark is added. Example: 30 s of
        // play, then 10 min in background, adds only the 30 s.
        if (pauseStatus)
        {
            var time = System.DateTime.UtcNow;
            timeSinceAd += time.Subtract(lastAdTime);
            lastAdTime = time;
        }
        else
        {
            // On resume only the mark moves, so time spent in background never counts toward the
            // ad timer.
            lastAdTime = System.DateTime.UtcNow;
        }

        // While a replay is starting, the game is not paused and listeners are not told.
        if (ReplayManager.IsStarting())
            return;

		if (pauseStatus && HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.Game)
			Pause();

        if(onApplicationPause != null)
		    onApplicationPause(pauseStatus);
    }

    /// <summary>
    /// Hides the vehicle and the ambience object together, and ShowVehicle restores both; either
    /// may be missing, so each is checked.
    /// </summary>
    public void HideVehicle()
    {
        if (playerVehicle != null)
            playerVehicle.gameObject.SetActive(false);

        if (AudioManager.instance.ambience != null)
            AudioManager.instance.ambience.SetActive(false);
    }

    public void ShowVehicle()
    {
        if (playerVehicle != null)
            playerVehicle.gameObject.SetActive(true);

        if (AudioManager.instance.ambience != null)
            AudioManager.instance.ambience.SetActive(true);
    }

    /// <summary>
    /// Nesting counter for prop collisions: zero means vehicle and hamster-ball layers collide with
    /// destructibles.
    /// </summary>
    static int collisionDisableCount = 0;

    public static bool GetPropCollisionsEnabled()
    {
        return collisionDisableCount == 0;
    }

    /// <summary>
    /// Each disable call must be matched by one enable call. The ignore flags change only on the 0
    /// to 1 and 1 to 0 transitions, so two disables followed by one enable still leave props
    /// non-colliding.
    /// </summary>
    public static void SetPropCollisionsEnabled(bool enable)
    {
        if (enable)
        {
            collisionDisableCount--;
            if (collisionDisableCount == 0)
            {
                Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, false);
                Physics.IgnoreLayerCollision(hamsterLayer, destructibleLayer, false);
            }
        }
        else
        {
            collisionDisableCount++;
            if (collisionDisableCount == 1)
            {
                Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, true);
                Physics.IgnoreLayerCollision(hamsterLayer, destructibleLayer, true);
            }
        }
    }

    /// <summary>
    /// Builds a display-only copy of a vehicle under the UI vehicle root. With showCrate, the crate
    /// object under the spawn point is also shown.
    /// </summary>
    public void CreatUIVehicle(int carIndex, bool showCrate = false)
    {
        currentUIVehicleRoot = Instantiate(
                        UIVehiclePrefab,
                        transform.position,
                        transform.rotation);


        var spawnPoint = currentUIVehicleRoot.transform.Find("VehicleRoot");
        GameObject carPrefab = VehicleInfoSet.instance.data[carIndex].LoadPrefab();
        currentUICar = Instantiate(
            carPrefab,
            spawnPoint.position,
            spawnPoint.rotation);

        currentUICar.transform.parent = spawnPoint;
        var meshes = currentUICar.GetComponentsInChildren<MeshRenderer>();

        // Every mesh of the copy is moved to the UI layer, so it is drawn wherever that layer is
        // rendered rather than with the world layers.
        int newLayer = LayerMask.NameToLayer("UI");
        for (var i = 0; i < meshes.Length; i++)
            meshes[i].gameObject.layer = newLayer;

        // Kinematic so physics does not drop or push the display copy.
        currentUICar.GetComponent<Vehicle>().rBody.isKinematic = true;

        if (showCrate)
            spawnPoint.Find("CarCrate").gameObject.SetActive(true);

        currentUICar.transform.localScale = Vector3.one * 1.25f;

    }

    public void HideUIVehicle()
    {
        if (currentUIVehicleRoot)
            currentUIVehicleRoot.SetActive(false);
    }

    /// <summary>
    /// Builds the world around the driver's body before starting. The before and after events
    /// bracket the build so listeners can prepare and then react.
    /// </summary>
    public void StartGameIntro()
    {
        Transform driverRenderRoot = playerVehicle.myDriver.mainBody.transform;

        BrakesReplayManager.instance.revived = reviving;
        BrakesReplayManager.StartRun();
        if (onBeforeWorldBuilder != null)
            onBeforeWorldBuilder();

        worldBuilder.GetComponent<WorldBuilder>().StartBuild(driverRenderRoot);
        if (onAfterWorldBuilder != null)
            onAfterWorldBuilder();

        // A cut-scene plays only when it is not a quick start and something listens to
        // onStartCutScene. Its end then calls StartGame through the handler registered in
        // OnEnable.
        if(!StartScreen.quickStart && null != onStartCutScene)
        {
            CommonScreen.instance.HideUI();
            GameScreen.instance.HideUI();

            onStartCutScene();
        }
        else
        {
            AudioManager.instance.StartMusic(0.0f);
            StartGame();
        }

        // Consumed after starting, so a later TriggerGameStart in this scene takes the restart
        // path.
        instance.currentConfig.Consume();
    }

    /// <summary>
    /// Creates the camera, moves the vehicle from its spawn spot to the start pose and launches it,
    /// then marks the game as started and notifies listeners.
    /// </summary>
    public void StartGame()
    {
        CommonScreen.instance.ShowUI();

		if(!BrakesReplayManager.PlayingReplay())
            GameScreen.instance.ShowUI();

        // Child paths are fixed: the vehicle prefab needs Body/CamTarget and
        // Body/CockpitCameraPosition.
        Transform camTarget = playerVehicle.transform.Find("Body/CamTarget");
        playerVehicle.camTarget = camTarget;
        Transform cockPit = playerVehicle.transform.Find("Body/CockpitCameraPosition");

        //create camera manager
        CameraManager camManager = Instantiate(
            cameraManagerPrefab,
            cameraSpawnPos,
            cameraSpawnRot).GetComponent<CameraManager>();
        {
            camManager.myVehicle = playerVehicle;
            camManager.target = camTarget;
	        camManager.cockpitPosition = cockPit;

	        camManager.transform.position = cameraSpawnPos;
	        camManager.transform.rotation = cameraSpawnRot;

	        if(intro != null)
	        	intro.gameObject.SetActive(false);
        }

        playerVehicle.GameStarted();
        // The vehicle is reset to spawnPos before MoveVehicle places it at the start pose,
        // removing any drift from the one-unit spawn offset or the intro.
        playerVehicle.transform.position = spawnPos;
        playerVehicle.MoveVehicle(startPos, startRot);
        // Launches the vehicle at 24 units per second along its facing, with no spin.
        playerVehicle.rBody.velocity = playerVehicle.rBody.transform.forward * 24.0f;
        playerVehicle.rBody.angularVelocity = Vector3.zero;


        introMode = false;
        gameStarted = true;
        RespawnPoint.ResetRespawn(); // needs to be called **after** gameStarted = true

        if(reviving)
            HUDManager.instance.GoToScreen(HUDManager.Screen.ReviveStart);

        if(PlayerPrefs.GetInt("RecordReplay", 0) != 0)
            ReplayManager.StartRecording(false);

        // On a revive this event is held back, and the revive screen opened above triggers it
        // later.
        if(!reviving && onGameStarted != null)
            onGameStarted();

        playerVehicle.abilityManager.SetupAbilities();

		if (!reviving && !BrakesReplayManager.PlayingReplay() && MissionsSystem.Allowed())
            MissionsSystem.StartRound();

        // On a revive, onGameStarted fires from OnReviveCompleted once the revive screen finishes.
        reviving = false;
    }

    /// <summary>
    /// Raised when the revive screen finishes, giving revived runs the game-start event that
    /// StartGame held back.
    /// </summary>
    void OnReviveCompleted()
    {
        if (onGameStarted != null)
            onGameStarted();
    }

    /// <summary>
    /// A negative themeOverride means the vehicle has no forced theme, and -1 is returned.
    /// </summary>
    public static int GetThemeOverrideForVehicle(int vehicleID)
    {
        var vehicleInfo = VehicleInfoSet.instance.data[vehicleID];
        if (vehicleInfo.themeOverride >= 0)
            return vehicleInfo.themeOverride;

        return -1;
    }

    /// <summary>
    /// A ghost replay's theme takes priority over everything else. Otherwise a brand-new save with
    /// no theme preference gets theme 0, but only before the save has been loaded.
    /// </summary>
    public static void ConfigureNextScene(bool asNewLevel)
    {
        if(asNewLevel)
            SeasonsBase.Update();

        if(BrakesReplayManager.GetThemeForGhost() >= 0)
        {
            ThemeInfo.SetTheme(BrakesReplayManager.GetThemeForGhost());
            return;
        }

        if(asNewLevel && ThemeInfo.GetThemePreference() == -1 && !gameLoaded && GameData.IsNewSaveGame())
        {
            ThemeInfo.SetTheme(0);
        }
    }

    /// <summary>
    /// Session stats and the run count are updated only for runs that were not revives. Time scale
    /// is reset and the replays are told the run ended before ad eligibility is checked.
    /// </summary>
    public void GameEndProcess()
    {
        if(!reviving)
        {
            GameData.ResetSessionStats();
            ++totalRuns;
        }

        paused = false;
		gameStarted = false;

		Time.timeScale = 1.0f;
        BrakesReplayManager.NotifyOnGameEnd();
		ReplayManager.Discard();

        ProcessInterstitial();
    }

    /// <summary>
    /// Decides whether the next TryShowInterstitial may show an ad, using run counts and foreground
    /// time. Pass false to update the timer without counting a run.
    /// </summary>
    public static void ProcessInterstitial(bool bCompletedRun = true)
    {
        if (bCompletedRun)
            ++gamesSinceAd;

        var time = System.DateTime.UtcNow;
        timeSinceAd += time.Subtract(lastAdTime);
        lastAdTime = time;

        // First-time players use their own limits. A returning player who has not yet seen an ad
        // gets limits of 0, so only the minimum checks below apply.
        int threshold = firstTimePlayerAds ? AdConfiguration.maximumGamesFirstTime :
                        (!firstAd ? AdConfiguration.maximumGames : 0);
        int timeToWait = firstTimePlayerAds ? AdConfiguration.maximumSecondsFirstTime :
                         (!firstAd ? AdConfiguration.maximumSeconds : 0);

        if (!GameData.HasInAppPurchasedAnything())
        {
            // Either limit reached is enough (runs or seconds), but never during a revive.
            var wantsToShow = (gamesSinceAd >= threshold ||
                               timeSinceAd.TotalSeconds >= timeToWait) && !reviving;

            // Both minimums must be strictly exceeded. For example, a minimum of 1 game needs
            // gamesSinceAd of at least 2.
            bAdNext |= wantsToShow
                      &&
                      (timeSinceAd.TotalSeconds > AdConfiguration.minimumSeconds)
                      &&
                      (gamesSinceAd > AdConfiguration.minimumGames);
        }
        else
        {
            // Any purchase clears a pending ad.
            bAdNext = false;
        }

    }

    public static void DelayInterstitialAd()
    {
        delayInterstitial = true;
    }

    /// <summary>
    /// Coroutine: when an ad is pending, not delayed and shown, the ad counters and first-ad flags
    /// reset. The game stays muted until the ad closes, checked once per frame.
    /// </summary>
    public static IEnumerator TryShowInterstitial()
    {
        if (bAdNext && !delayInterstitial && InterstitialAd.ShowAd())
        {
            firstAd = false;
            firstTimePlayerAds = false;
            bAdNext = false;
            gamesSinceAd = 0;
            timeSinceAd = System.TimeSpan.Zero;

            // if it's not closed yet, mute music
            if (!InterstitialAd.IsClosed())
            {
                MuteGame();

                while (!InterstitialAd.IsClosed())
                    yield return null;

                UnmuteGame();
            }
        }

        // The delay covers only one attempt, since the flag is cleared whether or not an ad was
        // shown.
        delayInterstitial = false;

        yield break;
    }

    /// <summary>
    /// Runs the scene swap after a 0.15 s fade when a Fader exists and noFade is false, or at once
    /// otherwise. changeTheme is passed to ConfigureNextScene as asNewLevel.
    /// </summary>
    public void GoToScene(int scene, bool noAd = false, bool changeTheme = true, bool noFade = false)
    {
        var sceneSwapAction = (System.Action)(() =>
        {
            ConfigureNextScene(changeTheme);
            var theme = ThemeInfo.currentIndex;

            if (ShopManager.instance != null)
            {
                ShopManager.instance.CleanUp();
            }
            if (intro != null)
                intro.gameObject.SetActive(false);

            WorldBuilder.instance.CleanUpScene();
            if (SystemInfo.systemMemorySize <= 512)        // Memory state is one of the few things we tweak if we are on a memory tight device.
            {
                SkyboxRenderer.Unload(theme);              // we need to destroy the skybox or else we will suffer a memory spike after
                WorldBuilder.ThemeTearDown();
                WorldBuilder.UnloadSectionMeshes(ThemeInfo.currentIndex);
            } else
            {
                // On devices with more memory the skybox for the chosen theme is loaded before the
                // scene loads.
                SkyboxRenderer.LoadFromResources(theme, true);
            }
            

            SceneManager.LoadScene(scene);
        });

        if(!noFade && Fader.instance != null)
            Fader.instance.FadeOut(0.15f, true, sceneSwapAction);
        else
            sceneSwapAction();
    }

    public void Restart(bool noAd = false, bool changeTheme = true, bool noFade = false)
    {
        // Reloads build scene index 2. Vehicle, costume and theme selection use index 3, and the
        // shop uses 4.
        GoToScene(2, noAd, changeTheme, noFade);
    }

    public void LoadVehicleSelectionScene(bool changeTheme = true, bool noFade = false)
    {
        CustomizationManager.openTo = CustomizationManager.State.Vehicles;
        GoToScene(3, true, changeTheme, noFade);
    }

    public void LoadCostumeSelectionScene(bool changeTheme = true)
    {
        CustomizationManager.openTo = CustomizationManager.State.Costumes;
        GoToScene(3, true, changeTheme);
    }

    public void LoadThemeSelectionScene(bool changeTheme = true)
    {
        CustomizationManager.openTo = CustomizationManager.State.Themes;
        GoToScene(3, true, changeTheme);
    }

    /// <summary>
    /// Passes changeTheme false, so seasons are not updated and no new-save theme is chosen, though
    /// a ghost theme still applies.
    /// </summary>
    public void LoadShop(ShopManager.State shopState)
    {
        ShopManager.state = shopState;

        GoToScene(4, true, false);
    }

    public WorldMap worldMap;

    /// <summary>
    /// Toggles the pause flag and raises exactly one of onPaused or onUnPaused to match the new
    /// state.
    /// </summary>
    public void Pause()
    {
        paused = !paused;

        if(paused && onPaused != null)
			onPaused();
		if(!paused && onUnPaused != null)
			onUnPaused();
    }

    public void ScreenshotMode()
    {
        screenshotMode = !screenshotMode;
        if (onScreenShotToggled != null)
            onScreenShotToggled();
    }

    /// <summary>
    /// Remembers whether time was already paused, so UnmuteGame does not resume a game the player
    /// had paused.
    /// </summary>
    static bool bPausedBeforeMute;
    /// <summary>
    /// Repeated calls do nothing while muted. It saves the frame rate, pauses time, drops the frame
    /// rate to 10 and silences audio.
    /// </summary>
    public static void MuteGame()
    {
        if (muted)
            return;

        muted = true;

        unmutedFrameRate = Application.targetFrameRate;
        bPausedBeforeMute = TimeScaleController.instance.isPaused();

        TimeScaleController.instance.Pause();
        Application.targetFrameRate = 10;
        AudioListener.volume = 0;
    }

    /// <summary>
    /// Only acts when muted. It restores the saved frame rate, and restores volume only if sound is
    /// enabled in the audio settings.
    /// </summary>
    public static void UnmuteGame()
    {
        if (!muted)
            return;

        muted = false;

        if(!bPausedBeforeMute)
            TimeScaleController.instance.UnPause();

        Application.targetFrameRate = unmutedFrameRate;

        if (AudioManager.instance.IsSoundEnabled())
            AudioListener.volume = 1;
    }

    /// <summary>
    /// Starts in place when the current costume, vehicle and theme match what this scene was built
    /// with. Otherwise it reloads the run scene as a quick start with no fade.
    /// </summary>
    public static void TriggerGameStart()
    {
        var config = new GameConfig(GameData.GetCostume(), GameData.GetVehicle(), ThemeInfo.currentIndex);
        bool noAdOnRestart = config != instance.currentConfig;

        if (noAdOnRestart)
        {
            StartScreen.quickStart = true;
            instance.Restart(false, true, true);
        }
        else
        {
            instance.ShowVehicle();
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            instance.StartGameIntro();
            HomeScreen.firstOpen = true;
        }
    }

    [System.NonSerialized] public ScreenOrientation orientation = ScreenOrientation.AutoRotation;

    /// <summary>
    /// Fires onOrientationChanged on a forced check or on any resolution change. A width greater
    /// than height counts as landscape, and a square screen counts as portrait. Example: 1080x1920
    /// gives Portrait; rotating to 1920x1080 gives LandscapeLeft.
    /// </summary>
    private void CheckOrientation(bool forceUpdate)
    {
        if (!forceUpdate && screenResolution.x == Screen.width && screenResolution.y == Screen.height)
            return;

        var oldOrientation = orientation;
        var oldResolution = new Vector2(screenResolution.x, screenResolution.y);
        screenResolution = new Vector2(Screen.width, Screen.height);
        // A resolution change forces the event even if the orientation stays the same, such as a
        // resize from 1920x1080 to 2560x1440.
        if (oldResolution != screenResolution)
            forceUpdate = true;

        orientation = screenResolution.x > screenResolution.y ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;

        if (!forceUpdate && orientation == oldOrientation)
            return;

        if (onOrientationChanged != null)
            onOrientationChanged();
    }


    void Update()
    {
        CheckOrientation(false);
    }

    /// <summary>
    /// Spawns the prefab at the static instance's spawn position rather than this object's, with no
    /// rotation.
    /// </summary>
    public GameObject CreateGhost(Object prefab)
    {
        return (GameObject)Instantiate(prefab, instance.spawnPos, Quaternion.identity);
    }

}
