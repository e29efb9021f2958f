using UnityEngine;

/// <summary>
/// Spins this object at a steady rate, on real time so it also turns while the game is paused.
/// </summary>
public class Rotator : MonoBehaviour
{
    public Vector3 degreesPerSecond = new Vector3(0f, 30f, 0f);

    void Update()
    {
        Vector3 step = degreesPerSecond * Time.unscaledDeltaTime;
        transform.Rotate(step.x, step.y, step.z);
    }
}
