using UnityEngine;

/// <summary>
/// Turns the player's input into one steering value, tiltInput, from -1 (left) to 1 (right): a
/// finger held on the left or right half of the screen, the arrow keys, or a gamepad's stick or
/// pad. Input counts only while a run is on and the car is not being flipped by a ramp.
/// </summary>
public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    public static float tiltInput;

    [System.NonSerialized] public bool inFlip;

    void Awake()
    {
        instance = this;
        tiltInput = 0f;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            tiltInput = 0f;
        }
    }

    void Update()
    {
        if (inFlip || !GameManager.gameStarted || GameManager.instance == null || GameManager.instance.paused)
        {
            tiltInput = 0f;
            return;
        }

        float input = 0f;

        // Touch wins when there is one: the latest finger down decides the side.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(Input.touchCount - 1);
            if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
                input = touch.position.x < Screen.width * 0.5f ? -1f : 1f;
        }
        else
        {
            if (Input.GetKey(KeyCode.LeftArrow))
                input -= 1f;
            if (Input.GetKey(KeyCode.RightArrow))
                input += 1f;
            input += Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X) + Gamepad.GetAxis(Gamepad.Axis.D_PAD_X);
        }

        tiltInput = Mathf.Clamp(input * GameManager.instance.steeringSensitivity / 3f, -1f, 1f);
    }
}
