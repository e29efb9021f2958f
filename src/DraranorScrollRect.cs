/*
 * Extends Unity's ScrollRect so it also scrolls from UI move events and gamepad axes. OnMove adds
 * to a speed for each axis. Each Update turns that speed into a normalized position, decays the
 * speed, adds the current stick reading and writes the position back. A click or the start of a
 * drag selects this object, so later move events come to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TorsaLia;

public class DraranorScrollRect : ScrollRect, IMoveHandler, IPointerClickHandler
{
    const float speedMultiplier = 0.1f;
    float xSpeed;
    float ySpeed;
    float hPos = 0;
    float vPos = 0;
    const float JoystickSensitivity = 0.0175f;

    void IMoveHandler.OnMove(AxisEventData e)
    {
        // A move step adds more when speed is already high. From 0, one step of 1 gives 0.1, and a
        // second step adds 0.1 + 0.1, giving 0.3.
        if (horizontal) xSpeed += e.moveVector.x * (Mathf.Abs(xSpeed) + speedMultiplier);
        if (vertical) ySpeed += e.moveVector.y * (Mathf.Abs(ySpeed) + speedMultiplier);
    }

    void Update()
    {
        if (horizontal)
        {
            hPos = horizontalNormalizedPosition + (xSpeed * speedMultiplier);
            // A Lerp toward 0 with t 0.1 keeps 90% of the speed each frame, so the glide dies out
            // geometrically.
            xSpeed = Mathf.Lerp(xSpeed, 0f, speedMultiplier);
            if (movementType == MovementType.Clamped) hPos = Mathf.Clamp01(hPos);

            float joyValue = (Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) * 0.75f + Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X)) * JoystickSensitivity;
            // Scaled readings of 0.01 or less are ignored, which acts as a dead zone.
            if (Mathf.Abs(joyValue) > 0.01f) hPos += joyValue;
        }
        if (vertical)
        {
            vPos = verticalNormalizedPosition + (ySpeed * speedMultiplier);
            ySpeed = Mathf.Lerp(ySpeed, 0f, speedMultiplier);
            if (movementType == MovementType.Clamped) vPos = Mathf.Clamp01(vPos);

            float joyValue = (Gamepad.GetAxis(Gamepad.Axis.D_PAD_Y) * 0.75f + Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_Y)) * JoystickSensitivity;
            if (Mathf.Abs(joyValue) > 0.01f) vPos += joyValue;
        }
        normalizedPosition = new Vector2(hPos, vPos);
    }

    public void OnPointerClick(PointerEventData e)
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
        base.OnBeginDrag(eventData);
    }
}
