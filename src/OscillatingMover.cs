/*
 * Bobs the object's height, or its uniform scale, along a sine wave, setting it once in Start and
 * again every LateUpdate. The value is sin((time * speed + phase) * π) * height / 2, so it swings
 * between -height/2 and +height/2 with a period of 2 / speed seconds. posOffset is added
 * afterwards.
 */
using UnityEngine;

public class OscillatingMover : MonoBehaviour
{
    public float speed = 1.0f;
    public float height = 1.0f;
    public float phase;
    public Vector3 posOffset;
    public bool applyToScale;
    public bool useLocalSpace;
    // Apply time regardles of timescale
    public bool useUnscaledTime = true;
    public bool randomPhase;

    Transform xForm;

    void Start()
    {
        xForm = transform;

        float angle = 0.0f;
        if (useUnscaledTime)
        {
            // For example, with speed 1, phase 0 and height 2, time 0.5 gives an angle of π/2 and
            // a value of 1.
            angle = (Time.unscaledTime * speed + phase) * Mathf.PI;
        }
        else
        {
            angle = (Time.time * speed + phase) * Mathf.PI;
        }

        if (applyToScale)
        {
            float cacheScale = Mathf.Sin(angle) * height / 2;
            // Here posOffset is added to the scale, not the position.
            xForm.localScale = new Vector3(cacheScale, cacheScale, cacheScale) + posOffset;
        }
        else
        {
            float cacheHeight = Mathf.Sin(angle) * height / 2;
            if (useLocalSpace)
            {
                // Only y is driven, and x and z are carried over from the current position.
                xForm.localPosition = new Vector3(xForm.localPosition.x, cacheHeight, xForm.localPosition.z) + posOffset;
            }
            else
            {
                xForm.position = new Vector3(xForm.position.x, cacheHeight, xForm.position.z) + posOffset;
            }
        }

        // The phase is drawn after the first placement, so only later frames use the random value.
        // A phase of 1 shifts the wave by half a period.
        if (randomPhase)
            phase = Random.Range(0.0f, 1.0f);
    }

    void LateUpdate()
    {
        float angle = 0.0f;
        if (useUnscaledTime)
        {
            angle = (Time.unscaledTime * speed + phase) * Mathf.PI;
        }
        else
        {
            angle = (Time.time * speed + phase) * Mathf.PI;
        }

        if (applyToScale)
        {
            float cacheScale = Mathf.Sin(angle) * height / 2;
            xForm.localScale = new Vector3(cacheScale, cacheScale, cacheScale) + posOffset;
        }
        else
        {
            float cacheHeight = Mathf.Sin(angle) * height / 2;
            if (useLocalSpace)
            {
                xForm.localPosition = new Vector3(xForm.localPosition.x, cacheHeight, xForm.localPosition.z) + posOffset;
            }
            else
            {
                xForm.position = new Vector3(xForm.position.x, cacheHeight, xForm.position.z) + posOffset;
            }
        }
    }
}
