/*
 * Runs a gift-opening screen. A static mode, set with SetMode before the object is enabled,
 * decides which prize rules apply. OnEnable spawns a copy of the gift UI prefab, builds a pool of
 * candidate prizes and picks one at random. CollectGift starts the open animation, and OpenGift
 * then reveals and grants the prize, saves, and shows the accept and back buttons. UsePrize equips
 * a won vehicle or costume and then restarts or leaves for vehicle selection, while OnBackPressed
 * returns to the end screen. The camera zoom toward the prize follows screen orientation through
 * CalculateOrthoSize, which is registered only while the screen is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class GiftScreen : MonoBehaviour
{
    public enum Mode
    {
        GSM_NONE            = 0,
        GSM_DAILY_GIFT      = 1,
        GSM_SPECIAL_PRIZE   = 2,
    }

    private Transform resultBanner;
    private Text giftLabel;
    private Button accept;
    private Button back;

    /// <summary>
    /// collecting is true from CollectGift until OpenGift, and collected is true after OpenGift.
    /// Together they block a second open request and stop Update from reading the ACTION button
    /// once opening has begun.
    /// </summary>
    private bool collecting;
    private bool collected;
    /// <summary>
    /// Set when ZoomIn finishes. After that, orientation changes move the camera directly instead
    /// of changing the zoom targets.
    /// </summary>
    private bool zoomed;

    public GameObject giftUIObj;
    private GameObject giftUI;
    private GameObject gift;
    private Animator giftAnim;
    private string giftName;
    private enum GiftType
    {
        Coins,
        Costume,
        Vehicle,
    }
    private GiftType giftType;
    private Camera cam;
    private Transform camXForm;
    public AnimationCurve zoomCurve;
    private GameObject greetingsBanner;

    public List<Material> backgroundColors;
    public List<Mesh> presentMeshes;

    private Transform blingPoint;
    private Transform coinIcon;   // for start daily gift; not using Coin prefab to avoid confusion with currency amount.
    private OscillatingMover coinScaler;

    /// <summary>
    /// Holds either a coin amount or an index into the vehicle or costume data, depending on
    /// giftType.
    /// </summary>
    private int selection = -1;

    /// <summary>
    /// _Init fills this in three consecutive sections: coin amounts, then vehicle indices, then
    /// costume indices. The section that the random slot falls in decides the gift type.
    /// </summary>
    private List<int> prizePool = new List<int>();

    /// <summary>
    /// Static so it can be set before the screen is enabled. OnDisable resets it to GSM_NONE, so
    /// every showing needs a fresh SetMode call.
    /// </summary>
    private static Mode mode;

    private MeshFilter GiftUIpresent;
    private MeshRenderer GiftUIbackground;
    private bool allVehiclesCollected;
    private bool allCostumesCollected;
    

    public static void SetMode(Mode mode)
    {
        GiftScreen.mode = mode;
    }

    private void Awake()
    {
        // Awake runs before the first OnEnable, so these child lookups are ready when Init and the
        // button handlers use them.
        resultBanner = transform.Find("ResultBanner");
        giftLabel = resultBanner.Find("Text").GetComponent<Text>();

        accept = transform.Find("Accept").GetComponent<Button>();
        accept.onClick.AddListener(UsePrize);

        back = transform.Find("Back").GetComponent<Button>();
        back.onClick.AddListener(OnBackPressed);

        transform.Find("OpenGift").GetComponent<Button>().onClick.AddListener(CollectGift);

        greetingsBanner = transform.Find("GreetingsBanner").gameObject;
        greetingsBanner.SetActive(false);

        blingPoint = transform.Find("BlingPoint");
        coinIcon = transform.Find("Coin");
        coinScaler = coinIcon.GetComponent<OscillatingMover>();
    }

    private void OnEnable()
    {
        // The short-circuit order matters because Init reads the UI references that LoadGiftUI
        // assigns. On failure in daily mode the season present is still recorded as collected and
        // saved.
        if (!LoadGiftUI() || !Init())
        {
            switch (mode)
            {
                case Mode.GSM_DAILY_GIFT:
                    GameData.SetPresentForSeasonCollected();
                    GameData.Save();
                    break;

                case Mode.GSM_SPECIAL_PRIZE:
                    break;
            }
            
            HUDManager.instance.GoToEndScreen();
        }

        // Unsubscribed in OnDisable; keeping this pair balanced means no handler is left on
        // GameManager after the screen closes.
        GameManager.onOrientationChanged += CalculateOrthoSize;

        CommonScreen.instance.ToggleDistances(false);

        Gamepad.SetFirstButtonForNavigation(accept);

        Fader.instance.FadeIn(0.2f);

        // Removed again in OnDisable under the same purchase check.
        if (!GameData.HasInAppPurchasedAnything())
        {
            BannerAd.ShowBanner(0, 0);
        }
    }

    private void OnDisable()
    {
        // The gift UI is a separate object instanced for each showing, so it is destroyed here or
        // in OnBackPressed.
        if (giftUI)
        {
            Destroy(giftUI);
        }

        CommonScreen.instance.ToggleDistances(true);

        GameManager.onOrientationChanged -= CalculateOrthoSize;

        // Clears the mode, so enabling the screen again without SetMode makes Init return false.
        SetMode(Mode.GSM_NONE);

        if (!GameData.HasInAppPurchasedAnything())
        {
            BannerAd.RemoveBanner();
        }
    }

    private bool LoadGiftUI()
    {
        // Creates a fresh copy on each enable; the AE_SendMessage component inside it gets this
        // object as its reciever.
        giftUI = Instantiate(giftUIObj);
        giftUI.GetComponentInChildren<AE_SendMessage>().reciever = gameObject;

        giftAnim = giftUI.GetComponentInChildren<Animator>();
        cam = giftUI.GetComponentInChildren<Camera>();
        camXForm = cam.transform;

        GiftUIbackground = giftUI.transform.Find("CamRoot/Camera/Background").GetComponent<MeshRenderer>();
        GiftUIpresent = giftUI.transform.Find("FX/Present/Prize").GetComponent<MeshFilter>();

        // Returns true on every path; a missing child throws an exception rather than returning
        // false.
        return true;
    }

    //in the GiftUI, adjust the background color, present FX
    private void SetBackground(int i)
    {
        // This class uses background indices 0 and 1 and present mesh indices 0, 2 and 4, so the
        // inspector lists must be at least that long.
        GiftUIbackground.material = backgroundColors[i];
    }
    private void SetPresentMesh(int i)
    {
        GiftUIpresent.mesh = presentMeshes[i];
    }

    private void SetChristmasUI()
    {
        greetingsBanner.SetActive(true);
        giftUI.transform.Find("SnowFX").gameObject.SetActive(true);
    }

    private bool Init()
    {
        // GSM_NONE or any other value returns false, which sends OnEnable down its failure branch.
        switch (mode)
        {
            case Mode.GSM_DAILY_GIFT:
                return InitDailyGift();

            case Mode.GSM_SPECIAL_PRIZE:
                return InitSpecialPrize();

            default:
                return false;
        }
    }

    public void CollectGift()
    {
        // Ignores repeat taps and gamepad presses once opening has started or finished.
        if (collecting || collected)
        {
            return;
        }

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        collecting = true;

        giftUI.transform.Find("Audio").GetComponent<AudioSource>().Play();

        // Only starts the animation; the prize is granted later in OpenGift, which clears
        // collecting.
        giftAnim.SetTrigger("Open");
    }

    /// <summary>
    /// Builds prizePool from the optional coin list and the two filter delegates, picks one entry
    /// uniformly, and prepares the prize object. Each filter receives every data entry together
    /// with its index, and a null filter skips that category. Returns false only if the pick falls
    /// outside all three sections.
    /// </summary>
    private bool _Init(Func<VehicleInfo, int, bool> isVehicleValid, Func<CostumeItemInfo, int, bool> isCostumeValid, int[] coinRewards = null)
    {
        prizePool.Clear();
        collecting = collected = false;

        Transform spawnPoint = null;

        int coins = 0;
        if (coinRewards != null)
        {
            for (int i = 0; i < coinRewards.Length; ++i)
            {
                prizePool.Add(coinRewards[i]);
            }

            coins = coinRewards.Length;
        }

        int vehicleCount = 0;
        VehicleInfo[] vehicleSet = VehicleInfoSet.instance.data;
        if (isVehicleValid != null)
        {
            for (int i = 0; i < vehicleSet.Length; ++i)
            {
                if (isVehicleValid(vehicleSet[ i ], i))
                {
                    prizePool.Add(i);
                    ++vehicleCount;
                }
            }
        }

        int costumeCount = 0;
        CostumeItemInfo[] costumeSet = CostumeInfoSet.instance.data;
        if (isCostumeValid != null)
        {
            for( int i = 0; i < costumeSet.Length; ++i )
            {
                if( isCostumeValid( costumeSet[ i ], i ) )
                {
                    prizePool.Add( i );
                    ++costumeCount;
                }
            }
        }

        // With no candidates, the pool gets a single 200-coin prize and coins is set to 1 so the
        // pick lands in the coin section.
        if( prizePool.Count == 0 )
        {
            coins = 1;
            prizePool.Add(200);
        }

        // Example: coins {200}, 3 valid vehicles and 2 valid costumes give a pool of 6. Result 0
        // is coins. Result 3 becomes 2 after subtracting 1, which is under 3, so it is a vehicle.
        // Result 5 becomes 1 after subtracting 1 and 3, so it is a costume.
        int result = UnityEngine.Random.Range(0, prizePool.Count);
        selection = prizePool[ result ];

        if (result < coins)
        {
            giftType = GiftType.Coins;
        }
        else
        {
            result -= coins;
            if (result < vehicleCount)
            {
                giftType = GiftType.Vehicle;
            }
            else
            {
                result -= vehicleCount;
                if (result < costumeCount)
                {
                    giftType = GiftType.Costume;
                }
                else
                {
                    return false;
                }
            }
        }

        switch (giftType)
        {
            case GiftType.Coins:
                gift = null;
                break;

            case GiftType.Vehicle:

                VehicleInfo info = vehicleSet[ selection ];
                gift = Instantiate(info.LoadPrefab());
                Vehicle vehicle = gift.GetComponent<Vehicle>();
                // Physics is left free here; OpenGift makes the body kinematic one second after
                // the reveal.
                vehicle.DisableEffects();
                vehicle.rBody.constraints = RigidbodyConstraints.None;
                vehicle.rBody.interpolation = RigidbodyInterpolation.None;
                
                giftName = info.label;
                spawnPoint = giftUI.transform.Find("FX/SpawnPointVehicles");

                gift.transform.localScale = Vector3.one * 1.5f;
                
                break;

            case GiftType.Costume:
                CostumeItemInfo costumeInfo = costumeSet[selection];
                // The value returned by ApplyCostume becomes the gift; it is built on a freshly
                // loaded doll and then given the costume's animator controller.
                gift = costumeInfo.ApplyCostume(Instantiate(Resources.Load<GameObject>(costumeInfo.GetDollPath())));
                gift.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(costumeInfo.GetAnimationPath());
                giftName = costumeInfo.label;
                spawnPoint = giftUI.transform.Find("FX/SpawnPointCostumes");

                break;
        }

        if (gift != null)
        {
            // Parented with worldPositionStays false so the prize sits at the spawn point's local
            // origin. Its mesh objects are then moved onto this screen's layer, and it stays
            // hidden until OpenGift.
            gift.transform.SetParent(spawnPoint, false);

            var meshFilters = gift.GetComponentsInChildren<MeshFilter>();
            foreach (var m in meshFilters)
            {
                m.gameObject.layer = gameObject.layer;
            }

            gift.SetActive(false);
        }

        return true;
    }

    /// <summary>
    /// Chooses the filters for the daily gift. During the ChristmasGifts season the reward depends
    /// on the collected streak: 0 gives 100 coins, 1 gives 200, 2 gives 200 coins or a costume, 3
    /// gives a costume or a non-special vehicle, and 4 gives one of two named vehicles. A streak of
    /// 5 or more returns false. Outside the season only premium vehicles and costumes qualify, with
    /// no coins, so an empty pool falls back to 200 coins.
    /// </summary>
    private bool InitDailyGift()
    {
        if (SeasonsBase.Get("ChristmasGifts").active)
        {
            int streak = GameData.GetPresentsForSeasonCollectedStreak();
            if (streak >= 5)
            {
                return false;
            }

            Func<VehicleInfo, int, bool> isVehicleValid = null;
            Func<CostumeItemInfo, int, bool> isCostumeValid = null;
            int[] giftCoins = null;

            switch (streak)
            {
                case 0:
                    giftCoins = new int[] { 100 };
                    break;

                case 1:
                    giftCoins = new int[] { 200 };
                    break;

                case 2:
                    giftCoins = new int[] { 200 };
                    // Uses the same rules as the other costume filters here: it skips indices 0
                    // and 1, owned costumes, the current driver's equipped costume, and any
                    // costume with a special crash ability.
                    isCostumeValid = delegate (CostumeItemInfo info, int i) {
                        if (i == 0 || i == 1)
                        {
                            return false;
                        }

                        if (GameData.GetCostumePurchased(i) || GameData.GetCostume(GameData.GetDriver()) == i)
                        {
                            return false;
                        }

                        if (CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None)
                        {
                            return false;
                        }

                        return true;
                    };
                    break;

                case 3:
                    isCostumeValid = delegate (CostumeItemInfo info, int i) {
                        if (i == 0 || i == 1)
                        {
                            return false;
                        }

                        if (GameData.GetCostumePurchased(i) || GameData.GetCostume(GameData.GetDriver()) == i)
                        {
                            return false;
                        }

                        if (CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None)
                        {
                            return false;
                        }

                        return true;
                    };
                    isVehicleValid = delegate (VehicleInfo info, int i) {
                        if (i == 0 || GameData.GetVehicleAvailable(i) || i == GameData.GetVehicle() || info.special)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    };
                    break;

                case 4:
                    isVehicleValid = delegate (VehicleInfo info, int i) {
                        if (i == 0 || GameData.GetVehicleAvailable(i) || i == GameData.GetVehicle() )
                        {
                            return false;
                        }
                        else
                        {
                            // Only true for these two ids, and only while the vehicle is not
                            // available and not the current one. If both are owned, the pool is
                            // empty and the gift becomes 200 coins.
                            return DraranorString.Compare(info.id, "car.hornet3") || DraranorString.Compare(info.id, "bike.apeh6");
                        }
                    };
                    break;
            }

            SetBackground(0);
            SetPresentMesh(0);
            SetChristmasUI();
            return _Init(isVehicleValid, isCostumeValid, giftCoins);
        }

        Func<VehicleInfo, int, bool> isSpecialVehicleValid = (VehicleInfo info, int i) => {
            if (i == 0 || GameData.GetVehicleAvailable(i) || i == GameData.GetVehicle() || !info.premium)
            {
                return false;
            }
            else
            {
                return true;
            }
        };

        Func<CostumeItemInfo, int, bool> isSpecialCostumeValid = (CostumeItemInfo info, int i) => {
            if (i == 0 || i == 1)
            {
                return false;
            }

            if (GameData.GetCostumePurchased(i) || GameData.GetCostume(GameData.GetDriver()) == i)
            {
                return false;
            }

            if (CostumeInfoSet.instance.GetCostume( i ).specialAbility != CrashEffect.Effect.None )
            {
                return false;
            }

            return true;
        };
        
        SetBackground(0);
        SetPresentMesh(2);

        return _Init(isSpecialVehicleValid, isSpecialCostumeValid);
    }

    /// <summary>
    /// Offers the secret vehicles and costumes listed for the current theme's map that the player
    /// does not have yet. Returns false when the map lists no secret IDs. If every secret is
    /// already owned, _Init falls back to 200 coins.
    /// </summary>
    private bool InitSpecialPrize()
    {
        int mapIdx = ThemeMapDatabase.instance.GetMapIndex(ThemeInfo.current);
        int numberOfSecretIDs = ThemeMapDatabase.instance.content[mapIdx].secretIDs.Length;
        if (numberOfSecretIDs > 0)
        {
            VehicleInfo[] vehicles = ThemeMapDatabase.instance.GetSecretVehiclesInTheme(mapIdx);
            Func<VehicleInfo, int, bool> isVehicleValid = (VehicleInfo info, int i) => {
                if (GameData.GetVehicleAvailable(i))
                {
                    return false;
                }

                // Linear scan that matches the data index against each secret entry's index field.
                for (int j = 0; j < vehicles.Length; ++j)
                {
                    if (vehicles[ j ].index == i)
                    {
                        return true;
                    }
                }

                return false;
            };

            CostumeItemInfo[] costumes = ThemeMapDatabase.instance.GetSecretCostumesInTheme(mapIdx);
            Func<CostumeItemInfo, int, bool> isCosumeValid = (CostumeItemInfo info, int i) => {
                if (GameData.GetCostumeAvailable(i))
                {
                    return false;
                }

                for (int j = 0; j < costumes.Length; ++j)
                {
                    if (costumes[ j ].index == i)
                    {
                        return true;
                    }
                }

                return false;
            };

            SetBackground(1);
            SetPresentMesh(4);

            return _Init(isVehicleValid, isCosumeValid);
        }

        return false;
    }

    /// <summary>
    /// Reveals and grants the chosen prize: coins are added, or a vehicle or costume is unlocked.
    /// In every case the season present is recorded and saved.
    /// </summary>
    private void OpenGift()
    {
        collecting = false;
        collected = true;

        if (gift != null)
        {
            gift.SetActive(true);
            // The Rotator is looked up on the gift and its parents, which includes the spawn point
            // it was parented to.
            gift.GetComponentInParent<Rotator>().enabled = true;
        }

        switch (giftType)
        {
            case GiftType.Coins:
                coinIcon.gameObject.SetActive(true);
                StartCoroutine(AnimateCoinIn());
                // For coin gifts, selection is the amount itself, so it is shown and passed to the
                // bling effect unchanged.
                coinIcon.GetComponentInChildren<Text>().text = (selection).ToString();
                CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(blingPoint.position), selection);
                GameData.AddPresentCoins(selection);
                break;

            case GiftType.Vehicle:
                StartCoroutine(SetVehicleKinematic(gift.GetComponent<Vehicle>().rBody));
                GameData.SetVehicleUnlocked(selection);
                break;

            case GiftType.Costume:
                StartCoroutine(CostumeGiftJumpAnim());
                GameData.SetCostumeUnlocked(selection);
                break;
        }

        GameData.SetPresentForSeasonCollected();
        GameData.Save();

        transform.Find("Text_YouWon").gameObject.SetActive(true);
        greetingsBanner.SetActive(false);

        accept.gameObject.SetActive(true);
        back.gameObject.SetActive(true);

        if (gift != null)
        {
            giftLabel.gameObject.SetActive(true);
            resultBanner.gameObject.SetActive(true);
            giftLabel.text = giftName.ToUpper();

            // The zoom runs only for vehicle and costume gifts, so coin gifts never set zoomed.
            StartCoroutine(ZoomIn());
        }
        else
        {
            giftLabel.gameObject.SetActive(false);
            resultBanner.gameObject.SetActive(false);
        }

        GameOverScreen.forceReviveOffer = true;
    }

    private void Update()
    {
        if (!collecting && !collected)
        {
            // Gamepad shortcut for CollectGift while the gift is still closed.
            if (Gamepad.GetButtonDown(Gamepad.Button.ACTION))
            {
                Debug.Log("dev--GiftScreen--Escape--ACTION==" + Gamepad.Button.ACTION);

                CollectGift();
            }
        }
    }

    private IEnumerator SetVehicleKinematic(Rigidbody rb)
    {
        float time = Time.time;

        // Leaves the body under physics for about one second of game time before it is frozen.
        while (Time.time - time < 1f)
        {
            yield return null;
        }

        rb.isKinematic = true;
    }

    private IEnumerator CostumeGiftJumpAnim()
    {
        // Starts as true, so the first trigger fires only after the angle has dropped below 150
        // degrees and then risen above it again.
        bool costumeAudioPlayed = true;

        gift.transform.parent.forward = Vector3.right;
        var anim = gift.GetComponent<Animator>();
        
        // Loops until StopAllCoroutines runs or the object is disabled. It fires OnCostumeWon once
        // each time the doll, turned by the parent's Rotator, passes 150 degrees from world
        // forward.
        while (true)
        {
            float angle = Vector3.Angle(Vector3.forward, gift.transform.forward);

            if (!costumeAudioPlayed && angle > 150f)
            {
                anim.SetTrigger("OnCostumeWon");
                costumeAudioPlayed = true;
            }
            if (angle < 150)
            {
                costumeAudioPlayed = false;
            }

            yield return null;
        }
    }

    private IEnumerator AnimateCoinIn()
    {
        float duration = 0.25f;
        float elapsedTime = 0f;
        float timeValue = 0f;

        Vector3 localScale = coinIcon.localScale;
        coinIcon.localScale = Vector3.zero;

        while (timeValue < 1f)
        {
            elapsedTime += Time.deltaTime;
            // Runs over 0.25 seconds; for example, after 0.1 seconds timeValue is 0.4.
            timeValue = elapsedTime / duration;

            coinIcon.localScale = Vector3.Slerp(Vector3.zero, localScale, timeValue);

            yield return 0;
        }

        // Sets the exact original scale after the last frame, then hands over to the oscillating
        // scaler.
        coinIcon.localScale = localScale;
        coinScaler.enabled = true;
    }

    private IEnumerator ZoomIn()
    {
        float prevOrtho = cam.orthographicSize;
        float prevYPos = camXForm.position.y;

        float timer = 0f;
        float t;

        // Recomputes the targets every frame, so an orientation change during the zoom is
        // followed. Example: prevOrtho 10, target 7 and a curve value of 0.8 give 10 + (7 - 10) *
        // 0.8 = 7.6.
        do
        {
            CalculateOrthoSize();
            t = zoomCurve.Evaluate(timer);
            cam.orthographicSize = Mathf.Lerp(prevOrtho, orthoSize, t);
            camXForm.position = new Vector3(camXForm.position.x, Mathf.Lerp(prevYPos, camYPos, t), camXForm.position.z);

            // The timer is in seconds, so zoomCurve is read over roughly 0 to 1.
            timer += Time.deltaTime;

            yield return null;
        } while (timer < 1f);

        zoomed = true;
    }

    /// <summary>
    /// Camera targets for each gift type and orientation. Coin gifts would use the costume values,
    /// but they are never zoomed.
    /// </summary>
    private float vehicleOrthoPortrait = 7f;
    private float vehicleOrthoLandscape = 6f;
    private float vehicleYPosPortrait = 2f;
    private float vehicleYPosLandscape = 2.5f;

    private float costumeOrthoPortrait = 2.5f;
    private float costumeOrthoLandscape = 4f;
    private float costumeYPosPortrait = 1.9f;
    private float costumeYPosLandscape = 2.1f;

    private float orthoSize;
    private float camYPos;

    private void CalculateOrthoSize()
    {
        // There is nothing to frame until the prize is revealed, so orientation events before that
        // are ignored.
        if (!collected)
        {
            return;
        }

        float orthoValue;
        float YPosValue;

        bool isVehicle = giftType == GiftType.Vehicle;
        // Only LandscapeLeft counts as landscape; every other orientation uses the portrait
        // values.
        if (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft)
        {
            orthoValue = isVehicle ? vehicleOrthoLandscape : costumeOrthoLandscape;
            YPosValue = isVehicle ? vehicleYPosLandscape : costumeYPosLandscape;
        }
        else
        {
            orthoValue = isVehicle ? vehicleOrthoPortrait : costumeOrthoPortrait;
            YPosValue = isVehicle ? vehicleYPosPortrait : costumeYPosPortrait;
        }

        // During the zoom these values become the targets that ZoomIn lerps toward; after it, they
        // are applied to the camera at once.
        if (!zoomed)
        {
            orthoSize = orthoValue;
            camYPos = YPosValue;
        }
        else
        {
            cam.orthographicSize = orthoValue;
            camXForm.position = new Vector3(camXForm.position.x, YPosValue, camXForm.position.z);
        }
    }

    private void UsePrize()
    {
        switch (giftType)
        {
            case GiftType.Coins:
                // Coins were already granted in OpenGift, so accepting just leaves the same way as
                // the back button.
                OnBackPressed();
                return;

            case GiftType.Vehicle:
                GameData.CancelTrial();
                GameData.SetVehicle(selection);
                Analytics.VehicleSelected(selection);
                break;

            case GiftType.Costume:
                int driver = CostumeInfoSet.instance.data[selection].driver;
                // The costume's own driver field decides which driver receives it, and that driver
                // becomes the selected one.
                GameData.SetCostume(driver, selection);
                GameData.SetDriver(driver);
                Analytics.CostumeSelected(selection);
                break;
        }

        // Stops the looping costume coroutine and any running zoom before the scene changes.
        StopAllCoroutines();
        GameData.Save();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        // After a costume or coin win with a completed trial, the vehicle selection scene opens.
        // Vehicle wins and all other cases restart directly.
        if (giftType != GiftType.Vehicle && GameData.IsTrialComplete())
        {
            GameManager.instance.LoadVehicleSelectionScene(true);
        }
        else
        {
            GameManager.instance.Restart();
        }
    }

    private void OnBackPressed()
    {
        StopAllCoroutines();
        // The UI copy is destroyed here; OnDisable also destroys it if it still exists.
        Destroy(giftUI);
        HUDManager.instance.GoToEndScreen();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
        AudioManager.instance.DipMusic();
    }
}
