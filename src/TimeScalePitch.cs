/*
 * Scales this object's AudioSource pitch by Time.timeScale every frame, relative to its pitch at
 * Awake.
 */
using UnityEngine;

public class TimeScalePitch : MonoBehaviour
{
    private AudioSource source;
    private float startPitch = 1f;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        startPitch = source.pitch;
    }

    void Update()
    {
        source.pitch = startPitch * Time.timeScale;
    }
}
