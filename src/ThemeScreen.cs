/*
 * Theme picker that creates a diorama and optional plinths for every theme once, in Awake, and
 * shows only those of the theme being viewed. themeIndex is a position in avaliableThemes, the
 * list of theme ids on offer, and not a theme id. SelectTheme and moveIndex change that position.
 * UpdateState then toggles the scene objects, the label and the Play/Equip button, and
 * SetThemeLighting applies the theme's light and ambient colors. Equipping stores the choice
 * through ThemeInfo, and enabling or disabling the screen returns to the equipped theme or to a
 * one-shot showThisTheme request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ThemeScreen : MonoBehaviour
{
    /// <summary>
    /// Member values index actionObjs and their names are the child names looked up under
    /// Selection/Actions. Only Play and Equip get listeners.
    /// </summary>
    public enum Action
    {
        Play,
        Equip,
        Unavailable
    }

    protected GameObject[] actionObjs = new GameObject[3];

    private const int STATUS_SELECTED = 0;
    private const int STATUS_OWNED = 1;
    private const int STATUS_LOCKED = 2;

    /// <summary>
    /// One-shot request: SetEquipped shows this theme id once and resets it to -1.
    /// </summary>
    public static int showThisTheme = -1;

    public Light mainLight;
    public Transform dioramaRoot, vehiclePlinthRoot, costumePlinthRoot;

    private GameObject[] themeDioramas, themeVehiclePlinths, themeCostumePlinths;

    public GameObject screenCard;
    private List<int> avaliableThemes;
    private BrakesThemeInfo[] themeData;
    private int themeIndex;
    private Text themeLabel;
    private bool awake;

    protected void HideActions()
    {
        System.Array.ForEach(actionObjs, obj =>
        {
            if (obj != null)
                obj.SetActive(false);
        });
    }

    protected void ShowAction(Action action)
    {
        actionObjs[(int)action].SetActive(true);
    }

    private void Awake()
    {
        if (awake)
        {
            return;
        }

        var actionsRoot = transform.Find("Selection/Actions");

        for (var i = 0; i < actionObjs.Length; ++i)
        {
            var t = actionsRoot.Find(((Action)i).ToString());
            if (t == null)
            {
                continue;
            }

            actionObjs[i] = t.gameObject;
        }

        actionObjs[0].GetComponent<Button>().onClick.AddListener(OnPlay);
        actionObjs[1].GetComponent<Button>().onClick.AddListener(OnEquip);

        themeLabel = transform.Find("Item/Text").GetComponent<Text>();

        themeData = System.Array.ConvertAll(ThemeInfoSet.instance.data, theme => theme as BrakesThemeInfo);

        themeDioramas = new GameObject[themeData.Length];
        themeVehiclePlinths = new GameObject[themeData.Length];
        themeCostumePlinths = new GameObject[themeData.Length];

        // Vehicle and costume plinths are created together, only for themes that have a plinth.
        // The costume plinth uses the override prefab when one is set.
        for (var i = 0; i < themeData.Length; i++)
        {
            themeDioramas[i] = Instantiate(themeData[i].diorama, dioramaRoot);
            if (themeData[i].plinth != null)
            {
                themeVehiclePlinths[i] = Instantiate(themeData[i].plinth, vehiclePlinthRoot);

                var costumePlinthSource = themeData[i].costumePlinthOverride != null
                    ? themeData[i].costumePlinthOverride
                    : themeData[i].plinth;

                themeCostumePlinths[i] = Instantiate(costumePlinthSource, costumePlinthRoot);
            }
        }

        awake = true;
    }

    private void Update()
    {
        // Back移动界面
        if (!PopupDialog.anInstanceIsActive && Gamepad.GetButtonDown(Gamepad.Button.BACK))
        {
            Debug.Log("dev--ThemeScreen--Escape--BACK==" + Gamepad.GetButtonDown(Gamepad.Button.BACK));
            ToHome();
        }
    }

    private void ToHome()
    {
        CustomizationManager.instance.Exit(false);
    }

    private void OnEnable()
    {
        screenCard.SetActive(false);
        SetEquipped();
    }

    public void Setup()
    {
        if (awake == false)
            Awake();

        // A pending showThisTheme skips the rebuild of the theme list here.
        if (showThisTheme < 0)
            Refresh();
        UpdateState();
    }

    public void Refresh()
    {
        // Theme ids 0 to 2 are always offered, and id 3 is added only while the Christmas season
        // is active.
        avaliableThemes = new List<int> { 0, 1, 2 };

        if (SeasonsBase.Get("Christmas").active)
            avaliableThemes.Add(3);

        SetEquipped();
    }

    private void SetEquipped()
    {
        int equip = 0;
        if (showThisTheme > -1)
        {
            equip = showThisTheme;
            showThisTheme = -1;
        }
        else
            equip = ThemeInfo.currentIndex;

        SelectTheme(equip);
    }

    public void SelectTheme(int index)
    {
        if (avaliableThemes == null)
        {
            Refresh();
        }

        // Maps a theme id to its position in the list. An id that is not on offer, such as 3
        // outside the season, falls back to position 0.
        themeIndex = System.Array.FindIndex(avaliableThemes.ToArray(), theme => theme == index);
        if (themeIndex == -1)
        {
            themeIndex = 0;
        }

        UpdateState();
        SetThemeLighting(themeIndex);
    }

    private void SetThemeLighting(int themeIndex)
    {
        ThemeInfo theme = themeData[avaliableThemes[themeIndex]];
        mainLight.color = theme.lightColor;
        mainLight.intensity = theme.lightIntensity;
        RenderSettings.ambientSkyColor = theme.ambientSkyColor;
        RenderSettings.ambientEquatorColor = theme.ambientEquatorColor;
        RenderSettings.ambientGroundColor = theme.ambientGroundColor;
    }

    private void OnDisable()
    {
        if (CustomizationManager.exiting == true)
        {
            return;
        }

        SetEquipped();
    }

    private void UpdateState()
    {
        BrakesThemeInfo theme = themeData[avaliableThemes[themeIndex]];

        themeLabel.text = Translation.Get(theme.themeUIname);

        for (int i = 0; i < themeData.Length; i++)
        {
            // Compares theme ids, so themeDioramas stays indexed by theme id while themeIndex is a
            // list position.
            bool on = i == avaliableThemes[themeIndex];
            themeDioramas[i].SetActive(on);
            // A null vehicle plinth means the costume plinth was not created either, so both are
            // skipped together.
            if (themeVehiclePlinths[i] != null)
            {
                themeVehiclePlinths[i].SetActive(on);
                themeCostumePlinths[i].SetActive(on);
            }
        }

        HideActions();

        // Play is shown when the viewed theme is already the equipped one, and Equip otherwise.
        int actionIndex = avaliableThemes[themeIndex] == ThemeInfo.currentIndex
            ? (int)Action.Play
            : (int)Action.Equip;

        ShowAction((ThemeScreen.Action)actionIndex);
    }

    private void OnEquip()
    {
        ThemeInfo.SetTheme(avaliableThemes[themeIndex]);
        ThemeInfo.SetThemePreference(avaliableThemes[themeIndex]);
        UpdateState();
    }

    private void EnableInteraction(bool on)
    {
        CustomizationManager.instance.EnableInteraction(on);
    }

    private void OnPlay()
    {
        EnableInteraction(false);
        CustomizationManager.instance.Exit(true);
    }

    /// <summary>
    /// Wraps around both ends; with three themes, stepping up from position 2 gives 0 and stepping
    /// down from 0 gives 2.
    /// </summary>
    public void moveIndex(bool increase)
    {
        if (increase)
            themeIndex++;
        else
            themeIndex--;

        if (themeIndex >= avaliableThemes.Count)
        {
            themeIndex = 0;
        }
        else if (themeIndex < 0)
        {
            themeIndex = avaliableThemes.Count - 1;
        }

        UpdateState();
        SetThemeLighting(themeIndex);
    }
}
