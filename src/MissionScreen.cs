/*
 * Drives the missions screen: on enable it decides whether missions must be reassigned or an owed
 * reward offered, then builds one stub per mission, the completion bars and the reward header.
 * MissionsSystem supplies the data through callbacks: AllocateMissionList sizes the array and
 * FillMissionStub fills it in order via missionIndex. BrakesMissions reward events are turned into
 * popups, one at a time, with extras kept on a stack. Each reward is only added to the exit totals
 * when its popup is dismissed. Disabling the screen tears down the stubs and plays the coin effect
 * for the collected total.
 */
using System.Collections;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class MissionScreen : MonoBehaviour
{
    public const string MISSION_ICON_PATH = "Common/MissionIcons";

    MissionStub[] missions;
    Transform missionsContentRoot;
    Transform missionStubTemplate;
    int missionIndex;
    HUDManager.Screen lastScreen;
    Button backBtn;
    ScrollRect missionsScroller;
    ScrollRect ranksScroller;
    RectTransform missionsContentRect;
    RectTransform ranksContentRect;
    PopupDialog rewardCollectionPopup;
    GameObject rewardCoinsObj;
    GameObject rewardMilesObj;
    Text rewardCoinsText;
    Text rewardMilesText;
    GameObject rewardObj;
    DynamicDialog missionSystemDialog;
    /// <summary>
    /// Rewards that arrive while a popup is open wait here; as a stack, the latest one is shown
    /// first.
    /// </summary>
    Stack<MissionRewardStub> missionUpdateQueue = new Stack<MissionRewardStub>();
    int coinsToBlingOnExit = 0;
    int milesToGiveOnExit = 0;
    Text timerText;
    Text timerTitle;
    Text missionsCompleteText;
    GameObject timerObj;
    /// <summary>
    /// Reward totals are collected while the screen is open and paid out in OnDisable.
    /// </summary>
    DateTime timeTillReset = DateTime.MinValue;
    int completedMissions;
    DynamicIndexedPool<Transform> progressBars;

    void Awake()
    {
        //Back button
        backBtn = transform.Find("Back").GetComponent<Button>();
        // Rows are cloned from the hidden template, so it stays inactive and is never counted as a
        // mission.
        backBtn.onClick.AddListener(Back);

        // Cell deinitions deets
        missionsScroller = transform.Find("Scrollview").GetComponent<ScrollRect>();
        missionsContentRoot = transform.Find("Scrollview/Viewport/Content");
        missionsContentRect = missionsContentRoot.GetComponent<RectTransform>();
        missionStubTemplate = missionsContentRoot.Find("Item");
        missionStubTemplate.gameObject.SetActive(false);

        rewardCollectionPopup = transform.Find("MissionsCompleteDialog").GetComponent<PopupDialog>();
        rewardCoinsObj = transform.Find("Header/Rewards/Coins").gameObject;
        rewardCoinsText = transform.Find("Header/Rewards/Coins/Text").GetComponent<Text>();
        rewardMilesObj = transform.Find("Header/Rewards/Miles").gameObject;
        rewardMilesText = transform.Find("Header/Rewards/Miles/Text").GetComponent<Text>();
        rewardMilesText.text = "奖励";
        rewardObj = transform.Find("Header/Rewards").gameObject;

        missionsCompleteText = transform.Find("Header/Info/Progress/Text").GetComponent<Text>();
        progressBars = new DynamicIndexedPool<Transform>(transform.Find("Header/Info/Progress/Bars/Bar"));
        timerText = transform.Find("Header/Info/Timer/Time").GetComponent<Text>();
        timerTitle = transform.Find("Header/Info/Timer/Title").GetComponent<Text>();
        timerObj = transform.Find("Header/Info/Timer").gameObject;

        missionSystemDialog = new DynamicDialog(transform.Find("MissionRewardPopup"));

        missions = null;
        missionIndex = 0;
    }

    void OnEnable()
    {
        BrakesMissions.onAddMissionCoins += onRewardedCoins;
        BrakesMissions.onAddMissionMiles += onRewardedMiles;
        // Handlers are added here and removed in OnDisable, so each stays registered once while
        // the screen is visible.
        MissionsSystem.onChangedMissionsConfig += ChangedMissionsConfig;

        // The screen is recorded before building so that Back and the decline path know where to
        // return.
        lastScreen = HUDManager.instance.GetLastScreen();
        ProcessMissions();
        FillScreen();
 
        Gamepad.SetFirstButtonForNavigation(backBtn);
    }

    void OnDisable()
    {
        BrakesMissions.onAddMissionCoins -= onRewardedCoins;
        BrakesMissions.onAddMissionMiles -= onRewardedMiles;
        MissionsSystem.onChangedMissionsConfig -= ChangedMissionsConfig;

        DestroyMissions();

        // The total is copied and reset before the delayed call, so a second disable cannot pay it
        // twice; the closure uses the copy.
        if (coinsToBlingOnExit > 0)
        {
            int bling = coinsToBlingOnExit;
            coinsToBlingOnExit = 0;
            Global.After(new WaitForSeconds(0.2f), () =>
            {
                CoinBlinger.instance.SpawnBling(Vector2.zero, bling);
            });
        }
        else if (milesToGiveOnExit > 0)
        {
            int miles = milesToGiveOnExit;
            milesToGiveOnExit = 0;
        }
    }

    void Update() {
        // The check on open popups keeps the back button from leaving the screen while a dialog is
        // handling input.
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) && !PopupDialog.anInstanceIsActive) {
            Debug.Log("sasa--MissionScreen--Escape--BACK=="+Gamepad.Button.BACK);
            Back();
        }
            
        UpdateTimer();
    }

    void Back()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
        if (lastScreen == HUDManager.Screen.Start)
        {
            GameManager.instance.ShowVehicle();
            HUDManager.instance.GoToScreen(lastScreen);
        }
        else
        {
            HUDManager.instance.GoToScreen(lastScreen);
        }
    }

    /// <summary>
    /// Used when the reward popup is declined; the short wait lets the popup close before the
    /// screen changes.
    /// </summary>
    IEnumerator ExitAfterDelay()
    {
        yield return new WaitForSeconds(0.1f);
        Back();
    }

    void ProcessMissions()
    {
        // A player with no missions yet gets a fresh set. Otherwise an owed reward is offered
        // first. Failing that, a set that is a full day old is cancelled and replaced.
        if (MissionsSystem.HasHadMissionsAssignedBefore())
        {
            if (MissionsSystem.RewardOwed())
            {
                    rewardCollectionPopup.Show((v) =>
                    {
                        // Result 1 claims the reward; any other result leaves the screen.
                        if (v == 1)
                        {
                            ClaimReward();
                        }
                        else
                        {
                            StartCoroutine(ExitAfterDelay());
                        }
                    });
            }
            else
            {
                // Days counts whole days only: 23h59m gives 0 and keeps the set, while 24h gives 1
                // and refreshes it.
                if (MissionsSystem.GetTimeSinceAssignedMissionsLast().Days >= 1)
                {
                    MissionsSystem.CancelAllMissions();
                    RefreshMissions();
                }
            }
        }
        else
        {
            RefreshMissions();
        }
    }

    /// <summary>
    /// Assigns new active missions, sets the offered reward and saves, in that order.
    /// </summary>
    void RefreshMissions()
    {
        MissionsSystem.RefreshActiveMissions(true);
        MissionsSystem.SetOfferedReward("ver1.4");
        MissionsSystem.Save();
    }

    void FillScreen()
    {
        completedMissions = 0;
        // The array must be allocated before any stub is filled, and missionIndex must already be
        // 0 (from Awake or DestroyMissions).
        MissionsSystem.CreateAchievementStubs(AllocateMissionList, FillMissionStub);
        for (int i = 0; i < Mathf.Max(progressBars.Count, missions.Length); i++)
        {
            // Bars below the completed count are lit. With 3 missions and 2 done, bars 0 and 1 are
            // on and bar 2 is off.
            progressBars[i].Get<Image>("On").enabled = (i < completedMissions);
        }
        missionsCompleteText.text = string.Format("{0}/{1}", completedMissions, missions.Length);
        timerObj.SetActive(false);

        // While a reward is owed, the header shows that reward and the timer stays hidden.
        // Otherwise the offered reward, if any, is shown, with a matching timer title.
        if (MissionsSystem.RewardOwed())
        {
            MissionsSystem.GetOwedRewards(AddRewardStub);
        }
        else
        {
            ClearRewardStubs();

            if (MissionsSystem.RewardOffered())
            {
                MissionsSystem.GetOfferedRewards(AddRewardStub);
                timerTitle.text = Translation.Get("common.missions.timeleftcurrent");
            }
            else
            {
                timerTitle.text = Translation.Get("common.missions.timetillnew");
            }

            if (MissionsSystem.HasHadMissionsAssignedBefore())
            {
                timerObj.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Any id other than "coins" or "miles" only reveals the rewards container.
    /// </summary>
    void AddRewardStub(string id, int qty)
    {
        rewardObj.SetActive(true);
        if (id == "coins")
        {
            rewardCoinsText.text = Translation.Format("reward.coins.desc", qty);
            rewardCoinsObj.SetActive(true);
        }
        else if (id == "miles")
        {
            rewardMilesText.text = Translation.Format("reward.miles.desc", qty);
            rewardMilesObj.SetActive(true);
        }
    }

    void ClearRewardStubs()
    {
        rewardObj.SetActive(false);
        rewardCoinsObj.SetActive(false);
        rewardMilesObj.SetActive(false);
    }

    void ClaimReward()
    {
        MissionsSystem.AwardOwedReward();
        MissionsSystem.Save();

        // Same one-day rule as ProcessMissions, applied after the payout so a finished set is
        // replaced at once.
        if (MissionsSystem.GetTimeSinceAssignedMissionsLast().Days >= 1)
        {
            RefreshMissions();
        }
        // Rebuilds the stubs and header so they show the claimed state.
        ChangedMissionsConfig();
    }

    void AllocateMissionList(int qty)
    {
        missions = new MissionStub[qty];
    }

    void FillMissionStub(string id, string name, string description, float ratio, string[] rewards, int[] qtys, string icon)
    {
        var mission = Instantiate(missionStubTemplate, missionsContentRoot.transform).GetComponent<MissionStub>();
        mission.gameObject.SetActive(true);
        // An empty icon name leaves the sprite null, and MissionStub then keeps the template's
        // image.
        Sprite missionIcon = !string.IsNullOrEmpty(icon)? Resources.Load<Sprite>(MISSION_ICON_PATH + "/" + icon):null;
        mission.SetValues(id, name, description, ratio, rewards, qtys, missionIcon);
        missions[missionIndex++] = mission;
        // A ratio of 1 or more counts as complete and lights a progress bar in FillScreen.
        if (ratio >= 1f)
        {
            completedMissions++;
        }
    }

    void DestroyMissions()
    {
        if (null == missions)
        {
            return;
        }
        for (int i = 0; i < missions.Length; i++)
        {
            // Slots that were never filled stay null and are skipped.
            if (null == missions[i])
            {
                continue;
            }
            Destroy(missions[i].gameObject);
        }

        missions = null;
        // Resetting the index lets the next FillScreen write from slot 0.
        missionIndex = 0;
    }

    void ChangedMissionsConfig()
    {
        DestroyMissions();
        FillScreen();
    }

    void onRewardedCoins(int qty)
    {
        // The coins go to the exit total only when the player dismisses the popup.
        PushMissionReward(new MissionRewardStub(Translation.Format("reward.coins.desc", qty), null, () => { coinsToBlingOnExit += qty; }));
    }

    void onRewardedMiles(int qty)
    {
        PushMissionReward(new MissionRewardStub(Translation.Format("reward.miles.desc", qty), null, () => { milesToGiveOnExit += qty; }));
    }

    void PushMissionReward(MissionRewardStub update)
    {
        // Shows at once when no popup is open; otherwise the reward waits on the stack.
        if (!missionSystemDialog.active)
        {
            ShowMissionSystemUpdate(update);
        }
        else
        {
            missionUpdateQueue.Push(update);
        }
    }

    void ShowMissionSystemUpdate(MissionRewardStub update)
    {
        string header     = Translation.Get("prizescreen.yougot");
        Action<int> popupHander  = delegate(int result)
        {
            ProcessMissionResult(update);
        };

        missionSystemDialog.Show(header, update.description, update.icon, false, popupHander, Translation.Get("popup.okay"));
    }

    IEnumerator QueueNextMissionPopup()
    {
        // Waiting one frame lets the current popup's handler finish before the next Show is
        // called.
        yield return null;
        ShowMissionSystemUpdate(missionUpdateQueue.Pop());
    }

    void ProcessMissionResult(MissionRewardStub stub)
    {
        // Applies this reward before the next queued popup is scheduled.
        stub.onReward();
        if (missionUpdateQueue.Count > 0)
        {
            StartCoroutine(QueueNextMissionPopup());
        }
    }

    void UpdateTimer()
    {
        if (MissionsSystem.HasHadMissionsAssignedBefore())
        {
            TimeSpan time = MissionsSystem.GetTimeTillAssignedMissionsRefresh();
            // TimeSpan.Hours leaves out whole days, so 1 day 2h 3m 4s shows as "02:03:04".
            timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
        }
    }

    /// <summary>
    /// Activates every descendant of parent, depth first, logging each pair of names.
    /// </summary>
    private void OnShowChild(Transform parent)
    {
        for (int j = 0; j < parent.childCount; j++)
        {
            Debug.Log("父对象的名字是" + parent.name + "子对象的名字是" + parent.GetChild(j).name);
            parent.GetChild(j).gameObject.SetActive(true);
            OnShowChild(parent.GetChild(j));
        }
    }

    /// <summary>
    /// Logs the parent name, own name and text of each Text below parent.
    /// </summary>
    private void OnShowText(Transform parent)
    {
        Text[] parentTexts = parent.transform.GetComponentsInChildren<Text>();
        for (int j = 0; j < parentTexts.Length; j++)
        {

            Debug.Log("字体父对象的名字是：" + parentTexts[j].transform.parent.name + "字体的名字是：" + parentTexts[j].transform.name + "字体是" + parentTexts[j].text);
        }
    }








    /// <summary>
    /// Links a popup's text and icon to the action run when it is dismissed. Callers in this class
    /// always pass a null icon.
    /// </summary>
    struct MissionRewardStub
    {
        public string description;
        public Sprite icon;
        public Action onReward;

        public MissionRewardStub(string text, Sprite image, Action onComplete)
        {
            this.description = text;
            this.onReward    = onComplete;
            this.icon        = image;
        }
    }
}
