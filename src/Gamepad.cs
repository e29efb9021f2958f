/*
 * Maps Android remotes and game controllers onto abstract buttons and axes, and decides each frame
 * whether UI navigation is gamepad-driven or touch-driven. Update rebuilds the device list and
 * makes active whichever device last had a bound key held or an axis past 0.5. It falls back to
 * touch mode on touches, on Escape, or when no device is active. When the active device changes,
 * its mappings are pushed into a DraranorStandaloneInputModule; outside gamepad mode that module's
 * axes are cleared. Most static queries read through the instance made by Create and return a
 * neutral value before it exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class Gamepad : MonoBehaviour
{
    /// <summary>
    /// Set only by Create; the static accessors check it and return false, 0 or null while it is
    /// still unset.
    /// </summary>
    public static Gamepad instance;

    //-------------------------------------------------------------------
    // Button
    //-------------------------------------------------------------------
    public enum Button
    {
        UP,
        DOWN,
        LEFT,
        RIGHT,
        ACTION,
        BACK,
        CAMERA,
        MENU,
        SCREENSHOT,
        /// <summary>
        /// Not a button: it sizes the three key tables, whose entries must follow the member order
        /// above because the enum value is the array index.
        /// </summary>
        COUNT
    }

    /// <summary>
    /// Sentinel for a button with no key: the GetButton family returns false for it and
    /// DirectionPadIsButtons treats it as missing, so Print itself can never be read as a mapped
    /// button.
    /// </summary>
    const KeyCode BUTTON_NOT_BOUND = KeyCode.Print;

    /// <summary>
    /// Touch/mouse-mode table: only BACK (Escape) and MENU are bound, so direction buttons read
    /// false and the synthesized D-pad axes read 0 in that mode.
    /// </summary>
    static readonly KeyCode[] keyMappingsAndroid = new KeyCode[(int)Button.COUNT]
    {
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        KeyCode.Escape,
        BUTTON_NOT_BOUND,
        KeyCode.Menu,
        BUTTON_NOT_BOUND
    };

    /// <summary>
    /// Used for the TV remote entry and for joysticks whose name matches a known remote; all four
    /// directions are keys, so DirectionPadIsButtons is true and the input module receives this
    /// table as its navigation pad.
    /// </summary>
    static readonly KeyCode[] keyMappingsAndroidRemote = new KeyCode[(int)Button.COUNT]
    {
        KeyCode.UpArrow,
        KeyCode.DownArrow,
        KeyCode.LeftArrow,
        KeyCode.RightArrow,
        KeyCode.KeypadEnter,
        KeyCode.Escape,
        BUTTON_NOT_BOUND,
        KeyCode.Menu,
        BUTTON_NOT_BOUND
    };

    /// <summary>
    /// Given to every joystick not recognised as a remote; directions come from the axis table
    /// instead, so the direction entries stay unbound.
    /// </summary>
    static readonly KeyCode[] keyMappingsAndroidController = new KeyCode[(int)Button.COUNT]
    {
        // X, Y, LEFT/RIGHT, and UP/DOWN
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,

        KeyCode.JoystickButton0, // ACTION 
        KeyCode.JoystickButton1, // BACK
        KeyCode.JoystickButton3, // CAMERA
        KeyCode.Menu,            // MENU
        KeyCode.JoystickButton2, // SCREENSHOT
    };

    //-------------------------------------------------------------------
    // Axis
    //-------------------------------------------------------------------
    public enum Axis
    {
        L_JOYSTICK_X,
        L_JOYSTICK_Y,
        R_JOYSTICK_X,
        R_JOYSTICK_Y,
        D_PAD_X,
        D_PAD_Y,
        /// <summary>
        /// Not an axis: it bounds the axis loop in Update, and the members before it index
        /// axisMappingsAndroidController, so their order must match that array.
        /// </summary>
        COUNT,
    }

    /// <summary>
    /// Null marks an unbound axis; GetAxis then builds D-pad values from the direction buttons and
    /// returns 0 for every other unbound axis.
    /// </summary>
    const string AXIS_NOT_BOUND = null;

    /// <summary>
    /// Unity Input Manager axis names, one per Axis member in order; Input.GetAxis throws for names
    /// the project's input settings do not define.
    /// </summary>
    static string[] axisMappingsAndroidController =
    {
        "X axis",           // Left Joystick X
        "Y axis",           // Left Joystick Y
        "3rd axis",         // Right Joystick X (Assume)
        "4th axis",         // Right Joystick Y (Assume)
        "5th axis",         // Digital Pad X
        "6th axis",         // Digital Pad Y
    };

    /// <summary>
    /// One entry per Y axis, indexed by ((axis + 1) &gt;&gt; 1) - 1: L_JOYSTICK_Y (1) gives 0,
    /// R_JOYSTICK_Y (3) gives 1, D_PAD_Y (5) gives 2. With all three true, every mapped Y value is
    /// negated.
    /// </summary>
    static bool[] axisInversionMappingsAndroidController =
    {
        true,   // L_JOYSTICK_Y
        true,   // R_JOYSTICK_Y
        true,   // D_PAD_Y
    };

    /// <summary>
    /// Copied from the active device by SwitchToDevice; ClearMappings nulls them and neither
    /// mapping method sets them, so the module receives null axis logic.
    /// </summary>
    DraranorStandaloneInputModule.CustomDirectionLogic axisLogic1;
    DraranorStandaloneInputModule.CustomDirectionLogic axisLogic2;

    //-------------------------------------------------------------------
    // InputDevice
    //-------------------------------------------------------------------

    class InputDevice
    {
        /// <summary>
        /// Lowercased joystick name, or "remote" for the TV entry; it becomes currentDeviceName,
        /// and a change of that value triggers the module reconfiguration in Update.
        /// </summary>
        public string name;
        public string[] axisMapping;
        public bool[] axisInversionMapping;
        public KeyCode[] keyMapping;
        public DraranorStandaloneInputModule.CustomDirectionLogic axisLogic1;
        public DraranorStandaloneInputModule.CustomDirectionLogic axisLogic2;
    }

    /// <summary>
    /// Holds earlier default buttons so a screen set up with PushFirstButtonForNavigation can
    /// restore the previous default when it pops.
    /// </summary>
    Stack<UnityEngine.UI.Button> firstSelectedButtonForNavigationStack = new Stack<UnityEngine.UI.Button>();

    // In priority order
    List<InputDevice> mInputDevices = new List<InputDevice>();

    // Devices that have been interacted with in the past.
    Dictionary<string, InputDevice> previousDevices = new Dictionary<string, InputDevice>();

    /// <summary>
    /// The current mapping fields are replaced together, either by SwitchToDevice or by the touch
    /// fallback in Update; a null axis or inversion table means no axes are read.
    /// </summary>
    bool[] currentAxisInversionMapping;

    KeyCode[] currentKeyMapping;

    DraranorStandaloneInputModule inputModule;
    UnityEngine.UI.Button firstSelectedButtonForNavigation;
    /// <summary>
    /// When set, the next gamepad frame reselects firstSelectedButtonForNavigation even if another
    /// valid button is selected; it clears only after that selection succeeds.
    /// </summary>
    bool bHighlightSelected;

    /// <summary>
    /// Seconds used to space out searches for the input module while it has not been found.
    /// </summary>
    const float GAMEPAD_POLL_TIME = 1.0f;
    float nextGamepadCheck = 0;

    string[] currentAxisMapping;

    // One of the Android Input.GetJoystickNames(), or null if none of the joysticks are interacted with.
    // Used to detect when we switch from one mode of input to the other (eg: Keyboard/Touch <=> Gamepad) 
    string currentDeviceName;

    /// <summary>
    /// Static, so it is shared by every instance; SwitchToDevice clears it so that the next
    /// non-gamepad frame strips the module once more.
    /// </summary>
    static bool bAlreadyDisabledInputModule = false;   // prevent spaming when disabling the gamepad

    #region DraranorSecretCode

    /// <summary>
    /// Directions checked by the sequence listener; its loop over "other" directions relies on
    /// RIGHT being the last member.
    /// </summary>
    enum DraranorSecretCodeInput
    {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Raised after the full sequence is entered, and only while bListenForDraranorSecretCode is
    /// true.
    /// </summary>
    public static event System.Action OnDraranorSecretCodeCode;

    public static bool bListenForDraranorSecretCode = false;

    /// <summary>
    /// Expected order of directions; DraranorSecretCodeInputArrayNum indexes it and moves forward
    /// when a matching direction is released.
    /// </summary>
    DraranorSecretCodeInput[] DraranorSecretCodeInputArray = { DraranorSecretCodeInput.UP, DraranorSecretCodeInput.UP,
                                                                                    DraranorSecretCodeInput.DOWN, DraranorSecretCodeInput.DOWN,
                                                                                    DraranorSecretCodeInput.LEFT, DraranorSecretCodeInput.RIGHT,
                                                                                    DraranorSecretCodeInput.LEFT, DraranorSecretCodeInput.RIGHT};
    int DraranorSecretCodeInputArrayNum = 0;

    /// <summary>
    /// Set while the expected direction is held, so a single long hold counts as only one step.
    /// </summary>
    bool bBlockDraranorSecretCodeInput = false;

    #endregion

    /// <summary>
    /// Needs Global.instance to exist; the component is added to the Global object, which survives
    /// scene loads, so Update keeps running across scenes.
    /// </summary>
    public static void Create()
    {
        instance = Global.instance.gameObject.AddComponent<Gamepad>();
    }

    /// <summary>
    /// True only if all four direction buttons have keys: the remote table passes, while the
    /// controller table fails at UP.
    /// </summary>
    bool DirectionPadIsButtons(KeyCode[] mapping)
    {
        for (int i = (int)Button.UP; i <= (int)Button.RIGHT; ++i)
        {
            if (mapping[i] == BUTTON_NOT_BOUND)
            {
                return false;
            }
        }
        return true;
    }

    #region private

    /// <summary>
    /// The &amp; with L_JOYSTICK_Y (1) keeps odd values, i.e. the three Y axes. Example: D_PAD_Y is
    /// 5, so 5 &amp; 1 = 1 and the index is (6 &gt;&gt; 1) - 1 = 2. D_PAD_X is 4, so it is never
    /// inverted.
    /// </summary>
    static bool GetAxisInversion(Axis axis)
    {
        return (instance.currentAxisInversionMapping != null && (axis & (Axis.L_JOYSTICK_Y)) != 0 && instance.currentAxisInversionMapping[((((int)axis) + 1) >> 1) - 1] == true);
    }

    #endregion

    /// <summary>
    /// Stores the default button and flags it for forced selection on the next gamepad frame; it
    /// selects the button right away only in gamepad mode.
    /// </summary>
    public static void SetFirstButtonForNavigation(UnityEngine.UI.Button firstButton)
    {
        if (!instance)
        {
            return;
        }

        instance.firstSelectedButtonForNavigation = firstButton;
        instance.bHighlightSelected = true;

        if (Gamepad.UsingGamepad())
        {
            firstButton.Select();
        }
    }

    /// <summary>
    /// Saves the current default, which may be null, before replacing it; each push needs a
    /// matching PopFirstButtonForNavigation.
    /// </summary>
    public static void PushFirstButtonForNavigation(UnityEngine.UI.Button firstButton)
    {
        if (!instance)
        {
            return;
        }
        instance.firstSelectedButtonForNavigationStack.Push(instance.firstSelectedButtonForNavigation);
        SetFirstButtonForNavigation(firstButton);
    }

    /// <summary>
    /// Restores the default saved by the latest push; Stack.Pop throws InvalidOperationException on
    /// an empty stack, so pops must not outnumber pushes.
    /// </summary>
    public static void PopFirstButtonForNavigation()
    {
        if (!instance)
        {
            return;
        }
        SetFirstButtonForNavigation(instance.firstSelectedButtonForNavigationStack.Pop());
    }

    public static UnityEngine.UI.Button GetFirstButtonForNavigation()
    {
        if (!instance)
        {
            return null;
        }
        return instance.firstSelectedButtonForNavigation;
    }


    /// <summary>
    /// Before the first Update, currentKeyMapping is null, so every button reads as unbound.
    /// </summary>
    KeyCode GetKeyCodeFromButton(Button button)
    {
        return (currentKeyMapping != null) ? currentKeyMapping[(int)button] : BUTTON_NOT_BOUND;
    }

    public static bool GetButton(Button button)
    {
        if (!instance)
        {
            return false;
        }

        KeyCode keycode = instance.GetKeyCodeFromButton(button);

        // return false when unasigned:
        return (keycode == BUTTON_NOT_BOUND) ? false : Input.GetKey(keycode);
    }


    /// <summary>
    /// Same lookup as GetButton, but true only on the frame the key is released; it also writes a
    /// debug log line on every call.
    /// </summary>
    public static bool GetButtonUp(Button button)
    {
        if (!instance)
        {
            return false;
        }

        KeyCode keycode = instance.GetKeyCodeFromButton(button);

        Debug.Log("dbg--Gamepad--GetButtonUp:" + keycode);

        // return false when unasigned:
        return (keycode == BUTTON_NOT_BOUND) ? false : Input.GetKeyUp(keycode);
    }


    /// <summary>
    /// True only on the frame the mapped key goes down; unbound buttons never fire.
    /// </summary>
    public static bool GetButtonDown(Button button)
    {
        if (!instance)
        {
            return false;
        }

        KeyCode keycode = instance.GetKeyCodeFromButton(button);

        // return false when unasigned:
        return (keycode == BUTTON_NOT_BOUND) ? false : Input.GetKeyDown(keycode);
    }

    #region Axis

    /// <summary>
    /// Null in touch mode and for the remote, because neither sets an axis table; GetAxis treats
    /// that as unbound.
    /// </summary>
    string GetAxisNameFromMapping(Axis axis)
    {
        return (currentAxisMapping != null) ? currentAxisMapping[(int)axis] : null;
    }

    /// <summary>
    /// Bound axes read Unity's axis value, negated when the inversion table says so. Unbound D-pad
    /// axes are built from buttons: LEFT alone gives -1, RIGHT alone +1, both held 0; other unbound
    /// axes return 0.
    /// </summary>
    public static float GetAxis(Axis axis)
    {
        if (!instance)
        {
            return 0;
        }

        string axis_name = instance.GetAxisNameFromMapping(axis);

        if (axis_name == AXIS_NOT_BOUND)
        {
            // With the remote mapping the inversion table is null, so nothing is negated: holding
            // UP makes D_PAD_Y read +1, and DOWN makes it read -1.
            if (axis == Axis.D_PAD_X)
            {
                return GetAxisInversion(Axis.D_PAD_X) ?
                    -(((GetButton(Button.LEFT) ? -1 : 0)) + ((GetButton(Button.RIGHT) ? 1 : 0))) :
                    ((GetButton(Button.LEFT) ? -1 : 0)) + ((GetButton(Button.RIGHT) ? 1 : 0));
            }
            if (axis == Axis.D_PAD_Y)
            {
                return GetAxisInversion(Axis.D_PAD_Y) ?
                    -(((GetButton(Button.DOWN) ? -1 : 0)) + ((GetButton(Button.UP) ? 1 : 0))) :
                    ((GetButton(Button.DOWN) ? -1 : 0)) + ((GetButton(Button.UP) ? 1 : 0));
            }
            return 0;
        }

        return GetAxisInversion(axis) ? -Input.GetAxis(axis_name) : +Input.GetAxis(axis_name);
    }

    #endregion

    /// <summary>
    /// Needs EventSystem.current to exist; returns null when nothing is selected.
    /// </summary>
    public static GameObject GetCurrentlySelected()
    {
        return EventSystem.current.currentSelectedGameObject;
    }

    /// <summary>
    /// Selects only in gamepad mode, so touch users never see a focus highlight from this call.
    /// </summary>
    public static void SetCurrentlySelected(UnityEngine.UI.Button go)
    {
        if (UsingGamepad())
        {
            go.Select();
        }
    }

    // Link the specified buttons both horizontally on the sorted order
    public static void LinkButtonsHorizontally(UnityEngine.UI.Button[] buttons)
    {
        SortedList<float, UnityEngine.UI.Button> sort = new SortedList<float, UnityEngine.UI.Button>(buttons.Length);
        for (int i = 0; i < buttons.Length; ++i)
        {
            UnityEngine.UI.Button button = buttons[i];
            if (button.gameObject.activeSelf)
            {
                sort.Add(button.transform.position.x, button);
            }
        }

        // Navigation is a struct, so each value is copied here, edited, and written back to its
        // button in the last loop.
        Navigation[] navigations = new Navigation[sort.Count];
        for (int i = 0; i < sort.Count; ++i)
        {
            navigations[i] = sort.Values[i].navigation;
            navigations[i].mode = Navigation.Mode.Explicit;
        }

        // Example: buttons at x 0, 5 and 10 give 0→right 5, 5→left 0 and right 10, 10→left 5; the
        // two outer ends keep their previous left and right targets.
        for (int i = 0; i < sort.Count - 1; ++i)
        {
            navigations[i].selectOnRight = sort.Values[i + 1];
            navigations[i + 1].selectOnLeft = sort.Values[i];
        }

        for (int i = 0; i < sort.Count; ++i)
        {
            sort.Values[i].navigation = navigations[i];
        }
    }

    /// <summary>
    /// Gamepad mode simply means a device name is current; Update clears that name on touch, on
    /// Escape, or when no device has ever been activated.
    /// </summary>
    public static bool UsingGamepad()
    {
        if (instance == null)
        {
            return false;
        }

        return instance.currentDeviceName != null;
    }

    /// <summary>
    /// Strips the gamepad axes, the navigation pad and the axis logic from the module, then
    /// deselects the current object. After the first call it does nothing until SwitchToDevice
    /// clears the static flag; first_on forces it to run anyway.
    /// </summary>
    void DisableInputModule(bool first_on = false)
    {
        if (bAlreadyDisabledInputModule && first_on == false)
            return;

        bAlreadyDisabledInputModule = true;
        inputModule.horizontalAxis = null;
        inputModule.verticalAxis = null;
        inputModule.verticalAxisInvert = false;
        inputModule.horizontalAxis2 = null;
        inputModule.verticalAxis2 = null;
        inputModule.verticalAxis2Invert = false;
        inputModule.navigationPad = null;
        inputModule.axis1Logic = null;
        inputModule.axis2Logic = null;
        inputModule.DEADZONE = 0.25f;
        GameObject selected = GetCurrentlySelected();
        if (selected != null)
        {
            // Sends only a deselect event, so the highlight clears while
            // EventSystem.currentSelectedGameObject stays as it was.
            ExecuteEvents.Execute(selected, null, ExecuteEvents.deselectHandler);
            inputModule.DisableMouse();
        }
    }


    /// <summary>
    /// Nulls every field so that anything a mapping method does not set reads as unbound everywhere
    /// else.
    /// </summary>
    void ClearMappings(InputDevice d)
    {
        d.name = null;
        d.axisMapping = null;
        d.keyMapping = null;
        d.axisInversionMapping = null;
        d.axisLogic1 = d.axisLogic2 = null;
    }

    /// <summary>
    /// Maps keys only; the axis table stays null, so the remote's directions reach GetAxis as D-pad
    /// values built from buttons.
    /// </summary>
    void MapRemote(InputDevice d)
    {
        d.keyMapping = keyMappingsAndroidRemote;
    }

    void MapController(InputDevice d)
    {
        d.axisMapping = axisMappingsAndroidController;
        d.keyMapping = keyMappingsAndroidController;
        d.axisInversionMapping = axisInversionMappingsAndroidController;
    }


    /// <summary>
    /// Makes d the active device; clearing bAlreadyDisabledInputModule lets DisableInputModule run
    /// again once gamepad mode ends.
    /// </summary>
    void SwitchToDevice(InputDevice d)
    {
        currentDeviceName = d.name;
        currentAxisMapping = d.axisMapping;
        currentKeyMapping = d.keyMapping;
        currentAxisInversionMapping = d.axisInversionMapping;
        axisLogic1 = d.axisLogic1;
        axisLogic2 = d.axisLogic2;

        bAlreadyDisabledInputModule = false;
    }

    /// <summary>
    /// Each frame runs in this order: find the input module, rebuild the devices, pick the active
    /// one from fresh input, apply the touch/Escape fallback, configure or strip the module, then
    /// poll the sequence listener.
    /// </summary>
    void Update()
    {
        // Captured before any switch, so the reconfiguration block can tell whether the active
        // device changed this frame.
        string prevDeviceName = currentDeviceName;

        if (inputModule == null)
        {
            EventSystem es = EventSystem.current;
            if (es != null)
            {
                // Throttled search: the first attempt runs once unscaled time passes 1 s
                // (nextGamepadCheck starts at 0). After an attempt at t = 1.01, nextGamepadCheck
                // becomes 2.01, and the next attempt needs t > 3.01.
                if (Time.unscaledTime > nextGamepadCheck + GAMEPAD_POLL_TIME)
                {
                    nextGamepadCheck = Time.unscaledTime + GAMEPAD_POLL_TIME;
                    inputModule = es.GetComponent<DraranorStandaloneInputModule>();
                    if (inputModule != null)
                    {
                        DisableInputModule(true);
                    }
                }
            }
            // Forcing this null means the module gets configured on the frame it is found, as long
            // as a gamepad is active.
            prevDeviceName = null;
        }

        string[] joystickNames = Input.GetJoystickNames();

        int numJoysticks = joystickNames.Length;

        // The list is rebuilt every frame, but joystick entries come back from previousDevices, so
        // each name is classified only once.
        mInputDevices.Clear();

        // As Global.android.cs defines it, UsingAndroidTV returns false, so this remote entry is
        // not added there.
        if (Global.UsingAndroidTV())
        {
            InputDevice tvInputDevice = new InputDevice();
            ClearMappings(tvInputDevice);

            tvInputDevice.name = "remote";

            // remote
            MapRemote(tvInputDevice);

            mInputDevices.Add(tvInputDevice);
        }

        // process the joysticks and update mInputDevices:
        for (int j = 0; j < numJoysticks; ++j)
        {
            // Skips empty joystick names.
            if (!DraranorString.Compare(joystickNames[j], string.Empty))
            {
                InputDevice inputDevice = null;
                // The cache is keyed by the raw name, while InputDevice.name and the matching
                // below use the lowercased form.
                if (!previousDevices.TryGetValue(joystickNames[j], out inputDevice))
                {
                    inputDevice = new InputDevice();
                    ClearMappings(inputDevice);
                    // preprocess the joystick to create preferences.
                    inputDevice.name = joystickNames[j].ToLower();

                    // Known remote names get the key-only remote table; every other name, whether
                    // it is in the controller list or not, gets the controller table.
                    if (inputDevice.name.Contains("google nexus player remote")
                     || inputDevice.name.Contains("android tv remote")
                     || inputDevice.name.Contains("amazon fire tv remote"))
                    {
                        MapRemote(inputDevice);
                    }
                    else if (inputDevice.name.Contains("amazon fire game controller")
                          || inputDevice.name.Contains("nvidia corporation nvidia controller v01")
                          || inputDevice.name.Contains("broadcom bluetooth hid"))
                    {
                        MapController(inputDevice);
                    }
                    else
                    {
                        MapController(inputDevice);
                    }
                    previousDevices[joystickNames[j]] = inputDevice;
                }

                mInputDevices.Add(inputDevice);
            }
        }

        // Devices are scanned in list order and SwitchToDevice runs for each one with activity, so
        // the last active device in the list wins this frame.
        for (int i = 0; i < mInputDevices.Count; ++i)
        {
            InputDevice inputDevice = mInputDevices[i];

            for (int j = (int)Button.UP; j < (int)Button.COUNT; ++j)
            {
                if (inputDevice.keyMapping != null && inputDevice.keyMapping[j] != BUTTON_NOT_BOUND)
                {
                    if (Input.GetKey(mInputDevices[i].keyMapping[j]))
                    {
                        SwitchToDevice(inputDevice);
                        break;
                    }
                }
            }

            // Axis activity counts only beyond 0.5 either way; a stick at 0.4 leaves the current
            // device unchanged.
            for (int j = (int)Axis.L_JOYSTICK_X; j < (int)Axis.COUNT; ++j)
            {
                if (inputDevice.axisMapping != null && inputDevice.axisMapping[j] != null)
                {
                    if (Mathf.Abs(Input.GetAxis(mInputDevices[i].axisMapping[j])) > .5f)
                    {
                        SwitchToDevice(inputDevice);
                        break;
                    }
                }
            }
        }
        // Touch mode applies when no device is active, on any touch, or while Escape is held; on
        // the remote table BACK is Escape, so pressing it also leaves gamepad mode.
        bool mouse = (currentDeviceName == null);


        if (Input.touchCount > 0)
        {
            mouse = true;
        }
        else if (Input.GetKey(KeyCode.Escape))
        {
            Debug.Log("dbg--Gamepad--Escape");
            mouse = true;
        }
        if (mouse)
        {
            currentDeviceName = null;
            currentAxisMapping = null;
            // Touch mode keeps keyMappingsAndroid, so BACK and MENU still answer GetButton.
            currentKeyMapping = keyMappingsAndroid;
            currentAxisInversionMapping = null;
            axisLogic1 = axisLogic2 = null;
        }

        if (UsingGamepad() && inputModule != null)
        {
            // The first gamepad frame after the module was disabled re-enables it and restores the
            // default selection with a visible highlight.
            if (!inputModule.enabled)
            {
                inputModule.enabled = true;
                if (firstSelectedButtonForNavigation != null)
                {
                    firstSelectedButtonForNavigation.Select();
                    inputModule.HighlightSelected();
                }
            }

            inputModule.DisableMouse();

            GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
            UnityEngine.UI.Button currentSelectedButton = (selectedGameObject != null) ? selectedGameObject.GetComponent<UnityEngine.UI.Button>() : null;

            // Falls back to the default when the selection is missing, not a button, inactive, not
            // interactable, or a forced highlight is pending. If the default is unusable,
            // bHighlightSelected stays set and is retried next frame.
            if (selectedGameObject == null || currentSelectedButton == null || !selectedGameObject.activeSelf || !currentSelectedButton.interactable || !currentSelectedButton.isActiveAndEnabled || bHighlightSelected)
            {
                UnityEngine.UI.Button newSelection = firstSelectedButtonForNavigation;

                if (newSelection != null)
                {
                    if (newSelection.interactable && newSelection.isActiveAndEnabled)
                    {
                        newSelection.Select();
                        inputModule.HighlightSelected();

                        bHighlightSelected = false;
                    }
                }
            }

            // Setup navigation with the default first navigation button and the currently selected button.
            if ((prevDeviceName == null || !DraranorString.Compare(prevDeviceName, currentDeviceName)) && currentDeviceName != null)
            {
                if (currentAxisMapping != null)
                {
                    string horizontalAxis = currentAxisMapping[(int)Axis.L_JOYSTICK_X];
                    string verticalAxis = currentAxisMapping[(int)Axis.L_JOYSTICK_Y];

                    string horizontalAxis2 = currentAxisMapping[(int)Axis.D_PAD_X];
                    string verticalAxis2 = currentAxisMapping[(int)Axis.D_PAD_Y];

                    inputModule.horizontalAxis = (horizontalAxis != null) ? horizontalAxis : null;
                    inputModule.verticalAxis = (verticalAxis != null) ? verticalAxis : null;

                    inputModule.horizontalAxis2 = (horizontalAxis2 != null) ? horizontalAxis2 : null;
                    inputModule.verticalAxis2 = (verticalAxis2 != null) ? verticalAxis2 : null;
                }
                if (currentAxisInversionMapping != null)
                {
                    // L_JOYSTICK_Y (1) reads index 0, and D_PAD_Y (5) reads index 2.
                    inputModule.verticalAxisInvert = currentAxisInversionMapping[((((int)Axis.L_JOYSTICK_Y) + 1) >> 1) - 1];
                    inputModule.verticalAxis2Invert = currentAxisInversionMapping[((((int)Axis.D_PAD_Y) + 1) >> 1) - 1];
                }
                else
                {
                    inputModule.verticalAxisInvert = false;
                    inputModule.verticalAxis2Invert = false;
                }
                // The module receives the key table as its navigation pad only when all four
                // directions are keys, as with the remote table.
                inputModule.navigationPad = (currentKeyMapping != null && DirectionPadIsButtons(currentKeyMapping)) ? currentKeyMapping : null;
                inputModule.axis1Logic = axisLogic1;
                inputModule.axis2Logic = axisLogic2;
                // With a bound ACTION key, submit comes from that key code instead of a named
                // button; otherwise the module's submit settings are left as they were.
                if (currentKeyMapping != null && currentKeyMapping[(int)Button.ACTION] != BUTTON_NOT_BOUND)
                {
                    inputModule.submitButton = null;
                    inputModule.submitButtonKC = currentKeyMapping[(int)Button.ACTION];
                }
            }
        }
        else if (inputModule != null)
        {
            // Outside gamepad mode this runs every frame, but the static flag makes every call
            // after the first do nothing.
            DisableInputModule();
        }

        if (bListenForDraranorSecretCode)
            ListenForDraranorSecretCode();
    }

    /// <summary>
    /// Advances one step per press-and-release of the expected direction: holding it sets the block
    /// flag, and releasing it moves the index on. While the expected direction is not held,
    /// pressing any other direction restarts at step 0. After the eighth step the index wraps to 0
    /// and the event fires.
    /// </summary>
    void ListenForDraranorSecretCode()
    {
        if (IsKonamiCodeButtonDown(DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]))
        {
            bBlockDraranorSecretCodeInput = true;
        }

        if (!bBlockDraranorSecretCodeInput)
        {
            for (int i = 0; i < (int)DraranorSecretCodeInput.RIGHT + 1; i++)
            {
                if (DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum] == (DraranorSecretCodeInput)i)
                    continue;

                if (IsKonamiCodeButtonDown((DraranorSecretCodeInput)i))
                {
                    DraranorSecretCodeInputArrayNum = 0;
                }
            }
        }
        else
        {
            if (!IsKonamiCodeButtonDown(DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]))
            {
                DraranorSecretCodeInputArrayNum++;
                bBlockDraranorSecretCodeInput = false;

                if (DraranorSecretCodeInputArrayNum == DraranorSecretCodeInputArray.Length)
                {
                    DraranorSecretCodeInputArrayNum = 0;

                    // Fires only if some handler is subscribed; the index has already been reset,
                    // so a new sequence can start on the next frame.
                    if (OnDraranorSecretCodeCode != null)
                        OnDraranorSecretCodeCode();
                }
            }
        }
    }

    /// <summary>
    /// A direction counts as held when the left stick or the D-pad passes 0.5 in that direction.
    /// GetAxis has already applied any inversion, so positive Y means UP.
    /// </summary>
    bool IsKonamiCodeButtonDown(DraranorSecretCodeInput i)
    {
        switch (i)
        {
            case DraranorSecretCodeInput.UP:
                if (Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_Y) > .5f) return true;
                if (Gamepad.GetAxis(Gamepad.Axis.D_PAD_Y) > .5f) return true;
                break;
            case DraranorSecretCodeInput.DOWN:
                if (Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_Y) < -.5f) return true;
                if (Gamepad.GetAxis(Gamepad.Axis.D_PAD_Y) < -.5f) return true;
                break;
            case DraranorSecretCodeInput.LEFT:
                if (Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X) < -.5f) return true;
                if (Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) < -.5f) return true;
                break;
            case DraranorSecretCodeInput.RIGHT:
                if (Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X) > .5f) return true;
                if (Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) > .5f) return true;
                break;
        }
        return false;
    }
}
