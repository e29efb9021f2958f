/*
 * Drives a black full-screen Image, reached through the static instance, that fades in from opaque
 * to clear or out from clear to opaque. When sound is enabled and the fade was started with sound
 * fading, it also fades AudioListener volume. Starting a fade first aborts any running one, which
 * snaps to its end level and fires its callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Fader : MonoBehaviour
{
  public static Fader instance;

	Image image;
  bool fadeInProgress;
  bool fadeIn;
  Action onCompleteCB;
  bool fadeVolume = true;

  /// <summary>
  /// False only once a fade-in has finished.
  /// </summary>
  public bool active => !fadeIn || fadeInProgress;

  void Awake()
  {
    image = transform.GetComponent<Image>();
    image.enabled = false;
    instance = this;
  }

  void OnDestroy()
  {
    if (instance == this)
      instance = null;
  }

  public void AbortFadeInProgress()
  {
    if (!fadeInProgress)
      return;

    StopAllCoroutines();
    SetFadeLevel(fadeIn ? 0f : 1);
    fadeInProgress = false;
    if (onCompleteCB != null)
    {
      // The callback is cleared before it is invoked, so a new fade started inside it keeps its
      // own callback.
      var cb = onCompleteCB;
      onCompleteCB = null;
      cb();
    }
  }

  public Coroutine FadeIn(float fadeTime, bool fadeSound = false, Action onComplete = null)
  {
    AbortFadeInProgress();
    SetFadeLevel(1);
    image.enabled = true;
    fadeIn = true;
    onCompleteCB = onComplete;
    fadeInProgress = true;
    fadeVolume = fadeSound;
    return StartCoroutine(FadeCo(fadeTime));
  }

  public Coroutine FadeOut(float fadeTime, bool fadeSound, Action onComplete = null)
  {
    AbortFadeInProgress();
    SetFadeLevel(0);
    image.enabled = true;
    fadeIn = false;
    onCompleteCB = onComplete;
    fadeInProgress = true;
    fadeVolume = fadeSound;
    return StartCoroutine(FadeCo(fadeTime));
  }

  public void SetFadeLevel(float value)
  {
    if (AudioManager.instance.IsSoundEnabled() && fadeVolume) {
      // Volume is the inverse of opacity: a fully black screen is silent.
      AudioListener.volume = 1 - value;
    }
    image.enabled = value > 0;
    image.color = new Color(0, 0, 0, value);
  }

  IEnumerator FadeCo(float fadeTime)
  {
    var elapsed = 0f;
    fadeInProgress = true;
    if (fadeIn)
    {
      // Fade-in holds fully black for three frames before it starts.
      yield return null;
      yield return null;
      yield return null;
    }

    do
    {
      // Unscaled time keeps the fade running when timeScale is zero. The 1/30 s cap stops one long
      // frame from skipping ahead, so a 0.5 s fade advances at most about 0.067 per frame.
      var time = Mathf.Min(Time.unscaledDeltaTime, 0.033333335f);
      elapsed += time / fadeTime;
      elapsed = Mathf.Min(elapsed, 1);
      var v = fadeIn ? 1 - elapsed : elapsed;
      if (AudioManager.instance.IsSoundEnabled() && fadeVolume) {
        AudioListener.volume = 1 - v;
      }
      image.color = new Color(0, 0, 0, v);
      yield return null;
    } while (elapsed < 1);

    if (!fadeIn)
    {
      // Fade-out stays black for three frames before completing.
      yield return null;
      yield return null;
      yield return null;
    }

    if (fadeIn)
      image.enabled = false;

    fadeInProgress = false;

    if (onCompleteCB != null)
    {
      var cb = onCompleteCB;
      onCompleteCB = null;
      cb();
    }
  }
}
