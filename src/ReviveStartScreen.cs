using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when a revived run starts: the game holds still through a short countdown, then the run
/// goes on from the game screen and onCompleted is raised.
/// </summary>
public class ReviveStartScreen : MonoBehaviour
{
    public static event Action onCompleted;

    public float countdownSeconds = 3f;
    public Text countdownText;

    void OnEnable()
    {
        StartCoroutine(Countdown());
    }

    IEnumerator Countdown()
    {
        bool paused = TimeScaleController.instance != null;
        if (paused)
            TimeScaleController.instance.Pause();

        // Real time, since game time stands still meanwhile.
        float left = countdownSeconds;
        while (left > 0f)
        {
            if (countdownText != null)
                countdownText.text = Mathf.CeilToInt(left).ToString();
            left -= Time.unscaledDeltaTime;
            yield return null;
        }

        if (paused)
            TimeScaleController.instance.UnPause();

        HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
        if (onCompleted != null)
            onCompleted();
    }
}
