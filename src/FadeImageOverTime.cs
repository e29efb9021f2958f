/*
 * Lerps the Image colour from startColor to endColor over duration seconds, then disables the
 * component so Update stops running.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeImageOverTime : MonoBehaviour
{
  public Color startColor;
  public Color endColor;
  public float duration = 3.0f;

  Image image;
  Color currentColor;
  float currentTime;
  bool fadeComplete = false;

  void Awake()
  {
    image = GetComponent<Image>();
  }

  void Update()
  {
    if (!fadeComplete)
    {
      image.color = Color.Lerp(startColor, endColor, currentTime / duration);
      currentTime +=Time.deltaTime;
      if (currentTime >= duration)
      {
        fadeComplete = true;
        this.enabled = false;
      }
    }
  }
}
