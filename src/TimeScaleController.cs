/*
 * Drives Time.timeScale for pause, screenshot mode, the held slow and fast buttons, and timed
 * slow-motion effects. Events from GameManager, TimeControlButton, Vehicle and
 * VehicleAbilityManager only flip flags, and Update turns those flags into a scale each frame.
 * Every step uses unscaled delta time, so progress continues while time is slowed. A timed effect
 * begins with SetTimescale, which sets the durations and resets the phase flags. InAndOutScale
 * then ramps the scale down, holds it, and ramps it back to 1.
 */
using UnityEngine;

public class TimeScaleController : MonoBehaviour
{
	public static TimeScaleController instance;

    [System.NonSerialized]
    public bool timescaling;
    [System.NonSerialized]
    public float fullDuration;
    [System.NonSerialized]
    public float timeCurrent;

    /// <summary>
    /// minScale and maxScale bound the manual buttons. manualDuration is the number of seconds per
    /// unit of scale change, so 0.5 moves the scale by 2 per second.
    /// </summary>
    public float minScale = 0.25f;
	public float maxScale = 2f;
    public float manualDuration = 0.5f;
    /// <summary>
    /// Target scale used instead of minScale while slowTimeMode (the hourglass) is on.
    /// </summary>
    public float slowTimeModeScale = 0.5f;

    float effectDuration = 1.5f;
    float changeDuration = 0.25f;
 
	float lerp;

    /// <summary>
    /// Phases of InAndOutScale; all three false means the effect has not begun.
    /// </summary>
    bool starting;
    bool on;
    bool ending;

    bool paused;
    bool screenshotMode;

    public bool slowTimeMode;
    [System.NonSerialized]
    public bool slowDown;
    public bool speedUp;

	// Use this for initialization
	void Awake()
	{
		instance = this;
	}

    void OnEnable()
    {
        GameManager.onPaused += Pause;
        GameManager.onUnPaused += UnPause;
        GameManager.onScreenShotToggled += SetScreenShotState;
        TimeControlButton.onSlowButtonDown += SlowButtonDown;
        TimeControlButton.onSlowButtonUp += SlowButtonUp;
        TimeControlButton.onFastButtonDown += FastButtonDown;
        TimeControlButton.onFastButtonUp += FastButtonUp;
        Vehicle.onVehicleCliffed += CheckState;
        Vehicle.onVehicleCrashed += CheckState;
        VehicleAbilityManager.onPickupStatusChanged += HourglassToggle;
    }

    void OnDisable()
    {
        GameManager.onPaused -= Pause;
        GameManager.onUnPaused -= UnPause;
        GameManager.onScreenShotToggled -= SetScreenShotState;
        TimeControlButton.onSlowButtonDown -= SlowButtonDown;
        TimeControlButton.onSlowButtonUp -= SlowButtonUp;
        TimeControlButton.onFastButtonDown -= FastButtonDown;
        TimeControlButton.onFastButtonUp -= FastButtonUp;
        Vehicle.onVehicleCliffed -= CheckState;
        Vehicle.onVehicleCrashed -= CheckState;
        VehicleAbilityManager.onPickupStatusChanged -= HourglassToggle;
    }

    void CheckState()
    {
        // A cliffed or crashed vehicle cancels hourglass mode. An effect already running then uses
        // minScale for its remaining phases.
        slowTimeMode = false;
    }

    void SetScreenShotState()
    {
        // The local flag is toggled, but whether to pause follows GameManager's own
        // screenshotMode.
        screenshotMode = !screenshotMode;
        if (GameManager.instance.screenshotMode)
        {
            Pause();
        }
        else
        {
            UnPause();
        }
    }

    void HourglassToggle(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.Hourglass)
            return;

        // The hourglass starts only if the player vehicle has not crashed. It uses a 1 second ramp
        // each way, and the whole effect spans the ability's duration.
        if (isOn && !GameManager.instance.playerVehicle.crashed)
        {
            slowTimeMode = true;
            SetTimescale(1f, GameManager.instance.playerVehicle.abilityManager.GetAbilityDuration(Vehicle.Ability.Hourglass));
        }

    }
    public bool isPaused()
    {
        return paused;
    }

    public void Pause()
    {
        paused = true;
        Time.timeScale = 0;
    }
    
    public void UnPause()
    {
        paused = false;
        // With hourglass mode on, unpausing resumes the timed effect instead of snapping to 1. A
        // timed effect already running also keeps its scale.
        if (slowTimeMode)
        {
            timescaling = true;
        }
        else if (!timescaling)
            Time.timeScale = 1;
    }

    public void SlowButtonDown()
    {
        slowDown = true;
        // Pressing slow cancels a timed effect, handing control to the manual ramp in Update,
        // unless hourglass mode is active.
        if (!slowTimeMode)
        {
            timescaling = false;
            on = false;
            ending = false;
            starting = false;
            timeCurrent = 0;
            lerp = 0;
        }
    }

    public void SlowButtonUp()
    {
        slowDown = false;
    }

    public void FastButtonDown()
    {
        speedUp = true;
        timescaling = false;
        on = false;
        ending = false;
        starting = false;
        timeCurrent = 0;
        lerp = 0;
    }

    public void FastButtonUp()
    {
        speedUp = false;
    }

    /// <summary>
    /// Trace with changeDuration 0.25 and effectDuration 1.5: the first call only resets the clock
    /// and sets starting. For 0.25 s the scale lerps from 1 to minScale, then holds until
    /// timeCurrent reaches 1.75. The ending phase lerps back to 1 until fullDuration (2.0), where
    /// all flags reset.
    /// </summary>
    void InAndOutScale()
    {
        if (ending)
        {
            if (timeCurrent < fullDuration)
            {
                // Mathf.Lerp clamps t, so once lerp passes 1 the scale sits at 1 until
                // fullDuration is reached.
                lerp += Time.unscaledDeltaTime / changeDuration;
                if (slowTimeMode)
                {
                    Time.timeScale = Mathf.Lerp(slowTimeModeScale, 1, lerp);
                }
                else
                {
                    Time.timeScale = Mathf.Lerp(minScale, 1, lerp);
                }
            }
            else
            {
                // Ending also clears slowTimeMode, so hourglass mode lasts for a single effect.
                ending = false;
                lerp = 0;
                Time.timeScale = 1;
                timescaling = false;
                slowTimeMode = false;
            }
            
        }else if (!starting && !on)
        {
            timeCurrent = 0;
            lerp = 0;
            starting = true;
        }else if (starting && !on)
        {
            if (timeCurrent < changeDuration)
            {
                lerp += Time.unscaledDeltaTime / changeDuration;
                if (slowTimeMode)
                {
                    Time.timeScale = Mathf.Lerp(1, slowTimeModeScale, lerp);
                }
                else
                {
                    Time.timeScale = Mathf.Lerp(1, minScale, lerp);
                }
            }
            else
            {
                starting = false;
                on = true;
                lerp = 0;
            }
        }else if (on && !ending)
        {
            if (slowTimeMode)
            {
                Time.timeScale = slowTimeModeScale;
            }
            else
            {
                Time.timeScale = minScale;
            }
                
            if (timeCurrent >= changeDuration + effectDuration)
            {
                on = false;
                ending = true;
            }
        }
        timeCurrent += Time.unscaledDeltaTime;
    }

    /// <summary>
    /// In the default mode, _totalDuration is the hold time, so fullDuration = 1.5 + 2×0.25 = 2.0.
    /// In slowTimeMode it is the whole span and the hold shrinks: 5 s with 1 s ramps holds for 3 s.
    /// </summary>
    public void SetTimescale(float _changeDuration, float _totalDuration)
    {
        changeDuration = _changeDuration;
        effectDuration = _totalDuration;
        if (!slowTimeMode)
        {
            fullDuration = effectDuration + 2 * changeDuration;
        }
        else
        {
            effectDuration = _totalDuration - 2 * changeDuration;
            fullDuration = _totalDuration;
        }
        timeCurrent = 0;
        lerp = 0;
        starting = false;
        on = false;
        ending = false;
        timescaling = true;
    }

    void Update()
	{
        // In screenshot mode time stays frozen unless slow is held, which raises the scale from 0
        // toward minScale. This branch runs before the paused check.
        if (screenshotMode)
        {
            if (slowDown)
            {
                if (Time.timeScale < minScale)
                    Time.timeScale += Time.unscaledDeltaTime / manualDuration;

                timeCurrent += Time.unscaledDeltaTime;
            }
            else
            {
                Time.timeScale = 0;
            }

            return;
        }

		if (paused)
			return;

		if (timescaling && !screenshotMode)
			InAndOutScale();

		// The manual buttons act after the timed effect in the same frame, so they override the
		// scale it set. With neither button held and no effect running, the scale returns to 1.
		if (slowDown)
		{
			if (Time.timeScale > minScale)
				Time.timeScale -= Time.unscaledDeltaTime / manualDuration;
		}
		else if (speedUp)
		{
			if (Time.timeScale < maxScale)
                Time.timeScale += Time.unscaledDeltaTime / manualDuration;
        }else if (!timescaling && Time.timeScale != 1)
        {
            Time.timeScale = 1;
        }
			
	}

    /// <summary>
    /// Restarts InAndOutScale with the last durations set, without resetting its phases.
    /// </summary>
    public void TimeScale()
    {
        timescaling = true;
    }
}
