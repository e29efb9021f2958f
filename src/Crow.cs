/*
 * Flies a pooled crow away from its spawn point and back into the pool. On each enable it resets
 * its position, aims at a randomised point above and ahead, and picks the next caw pitch. Update
 * then moves it forward until flightTime has passed, when CrowSpawner returns it to the pool.
 */
using UnityEngine;

public class Crow : MonoBehaviour
{
    public float flightSpeed = 3f;
    public float flightHeight = 5f;
    public float zOffset = 15f;
    public float flightTime = 5f;

    Transform xForm;
    Vector3 targetVector = new Vector3();
    Vector3 localStartPosition;
    float disableTime;
    Transform parent;

    AudioSource voice;

    /// <summary>
    /// All crows share cawIndex, so successive spawns cycle through these pitches in turn, e.g.
    /// 0.7, 1.3, 1.0, 1.3, then 0.7 again.
    /// </summary>
    float[] cawPitches = new float[] { 0.7f, 1.3f, 1.0f, 1.3f };
    static int cawIndex;

    void Awake()
    {
        xForm = transform;

        parent = xForm.parent;

        if (parent != null)
        {
            // Captured once in Awake so that a reused crow starts from the same local offset under
            // its parent on every enable.
            localStartPosition = xForm.localPosition;
        }

        voice = GetComponentInChildren<AudioSource>();
    }

    void OnEnable()
    {
        if (parent != null)
        {
            xForm.localPosition = localStartPosition;
        }

        // The integer Random.Range overload excludes its upper bound, so x is -10..9 and the
        // height jitter is -5..4.
        targetVector.x = Random.Range(-10, 10);
        targetVector.y = xForm.position.y + flightHeight + Random.Range(-5, 5);
        targetVector.z = xForm.position.z + zOffset;

        xForm.rotation = Quaternion.LookRotation(targetVector - xForm.position);

        disableTime = Time.time + flightTime;

        voice.pitch = cawPitches[cawIndex];
        cawIndex++;
        if (cawIndex == cawPitches.Length)
        {
            cawIndex = 0;
        }
    }

    void Update()
    {
        if (Time.time > disableTime)
        {
            CrowSpawner.instance.ReleaseCrow(gameObject);
        }
        xForm.Translate(Vector3.forward * flightSpeed * Time.deltaTime);
    }
}
