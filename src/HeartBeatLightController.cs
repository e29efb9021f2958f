/*
 * Drives a light's animator while the game is in slow-time mode and mirrors the animated light
 * into a global shader color. When slow time ends, it restores the original color and intensity.
 * Flash picks its trigger based on the same mode, and the static instance lets other code reach
 * this component.
 */
using UnityEngine;

public class HeartBeatLightController : MonoBehaviour
{
    public static HeartBeatLightController instance;

    [System.NonSerialized]
    public Animator lightAnimator;
    new Light light;
    Color originalColor;
    float originalIntensity;

    bool on;

    // Use this for initialization
    void Start()
    {
        // Set in Start, so it is null for any caller that runs before this object's first frame.
        instance = this;

        lightAnimator = GetComponent< Animator >();
        lightAnimator.enabled = false;
        light = GetComponent< Light >();
        originalColor = light.color;
        light.intensity = ThemeInfo.current.lightIntensity;
        // Baseline for the intensity ratio and for the restore in Update; it comes from the
        // current theme rather than from the light's inspector value.
        originalIntensity = ThemeInfo.current.lightIntensity;
    }

    public void Flash()
    {
        lightAnimator.enabled = true;

        if( TimeScaleController.instance.slowTimeMode )
        {
            lightAnimator.SetTrigger( "Flash" );
        }
        else
        {
            lightAnimator.SetTrigger( "Explode" );
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The on flag turns mode changes into one-time transitions, so the triggers fire only when
        // slow time starts or stops.
        if( TimeScaleController.instance.slowTimeMode == true && on == false)
        {
            lightAnimator.enabled = true;
            lightAnimator.ResetTrigger( "Stop" );
            lightAnimator.SetTrigger( "Reset" );
            on = true;
        }
        else if( TimeScaleController.instance.slowTimeMode == false && on == true)
        {
            lightAnimator.SetTrigger("Stop");
            on = false;
            lightAnimator.enabled = false;
            light.color = originalColor;
            light.intensity = originalIntensity;
            Shader.SetGlobalColor("globalColor", Color.white);
        }

        if( on == true)
        {
            BrakesThemeInfo themeInfo = ThemeInfo.current as BrakesThemeInfo;
            // Example: baseline 1, animated intensity 2 and scale 1.5 give 3. A result below the
            // baseline, such as 0.6 with a baseline of 1.2, is raised to 1.2.
            float intensity = light.intensity / originalIntensity * themeInfo.slowTimeIntensityScale;
            if( intensity < originalIntensity )
            {
                intensity = originalIntensity;
            }
            Shader.SetGlobalColor("globalColor", light.color * intensity);
        }
    }
}
