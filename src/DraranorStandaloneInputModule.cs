using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UI navigation by gamepad or remote: two sticks (the second is usually the D-pad), an optional
/// pad of four direction keys, and a submit key, each set by Gamepad for the device in use. A push
/// past DEADZONE moves the selection once; the stick must come back before the next move.
/// </summary>
public class DraranorStandaloneInputModule : StandaloneInputModule
{
    /// <summary>
    /// Device-specific reshaping of a raw stick reading before it is read as a direction.
    /// </summary>
    public delegate Vector2 CustomDirectionLogic(Vector2 axis);

    public string horizontalAxis2;
    public string verticalAxis2;
    public bool verticalAxisInvert;
    public bool verticalAxis2Invert;
    /// <summary>Keys indexed by Gamepad.Button UP, DOWN, LEFT, RIGHT; null when not used.</summary>
    public KeyCode[] navigationPad;
    public CustomDirectionLogic axis1Logic;
    public CustomDirectionLogic axis2Logic;
    public float DEADZONE = 0.25f;
    public KeyCode submitButtonKC = KeyCode.None;

    bool moveHeld;
    bool pointerIdle;
    Vector3 idleMousePosition;

    /// <summary>
    /// Hands the UI to the pad: pointer input is ignored until the mouse moves or the screen is
    /// touched again, so the two do not fight over the selection.
    /// </summary>
    public void DisableMouse()
    {
        pointerIdle = true;
        idleMousePosition = Input.mousePosition;
    }

    /// <summary>
    /// Shows the selected object as selected again, e.g. after it was picked in code.
    /// </summary>
    public void HighlightSelected()
    {
        GameObject selected = eventSystem.currentSelectedGameObject;
        if (selected != null)
            ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.selectHandler);
    }

    public override void Process()
    {
        if (Input.touchCount > 0 || Input.mousePosition != idleMousePosition)
            pointerIdle = false;

        GameObject selected = eventSystem.currentSelectedGameObject;
        if (selected == null || !pointerIdle)
        {
            moveHeld = false;
            return;
        }

        if (submitButtonKC != KeyCode.None && Input.GetKeyDown(submitButtonKC))
        {
            ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.submitHandler);
            return;
        }

        Vector2 move = ReadStick(horizontalAxis, verticalAxis, verticalAxisInvert, axis1Logic);
        if (move.sqrMagnitude < DEADZONE * DEADZONE)
            move = ReadStick(horizontalAxis2, verticalAxis2, verticalAxis2Invert, axis2Logic);
        if (move.sqrMagnitude < DEADZONE * DEADZONE && navigationPad != null)
            move = ReadPad();

        bool pushed = move.sqrMagnitude >= DEADZONE * DEADZONE;
        if (pushed && !moveHeld)
            ExecuteEvents.Execute(selected, GetAxisEventData(move.x, move.y, DEADZONE), ExecuteEvents.moveHandler);
        moveHeld = pushed;
    }

    Vector2 ReadStick(string horizontal, string vertical, bool invert, CustomDirectionLogic logic)
    {
        Vector2 axis = new Vector2(
            string.IsNullOrEmpty(horizontal) ? 0f : Input.GetAxis(horizontal),
            string.IsNullOrEmpty(vertical) ? 0f : Input.GetAxis(vertical));
        if (invert)
            axis.y = -axis.y;
        return logic != null ? logic(axis) : axis;
    }

    Vector2 ReadPad()
    {
        Vector2 pad = Vector2.zero;
        if (Input.GetKey(navigationPad[(int)Gamepad.Button.LEFT])) pad.x -= 1f;
        if (Input.GetKey(navigationPad[(int)Gamepad.Button.RIGHT])) pad.x += 1f;
        if (Input.GetKey(navigationPad[(int)Gamepad.Button.DOWN])) pad.y -= 1f;
        if (Input.GetKey(navigationPad[(int)Gamepad.Button.UP])) pad.y += 1f;
        return pad;
    }
}
