using UnityEngine;

/// <summary>
/// The start-line scene shown before a run. While it is up the player's car idles in attract mode,
/// taking no input; the car is released when the intro is hidden at the start of the run.
/// </summary>
public class IntroController : MonoBehaviour
{
    [System.NonSerialized] public Vehicle vehicle;

    void Start()
    {
        if (vehicle != null)
            vehicle.attractMode = true;
    }

    void OnDisable()
    {
        if (vehicle != null)
            vehicle.attractMode = false;
    }
}
