using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swings the colour of the graphic on this object back and forth between colorStart and colorEnd,
/// taking duration seconds each way. Unscaled time keeps it going while the game is paused.
/// </summary>
[RequireComponent(typeof(Graphic))]
public class ImageColourCycle : MonoBehaviour
{
	public Color colorStart = Color.white;
	public Color colorEnd = Color.white;
	public float duration = 1f;

	private Graphic graphic;

	void Awake()
	{
		graphic = GetComponent<Graphic>();
	}

	void Update()
	{
		if (graphic == null || duration <= 0f)
		{
			return;
		}
		// For example, with a duration of 1 the colour is colorEnd at 1 s and colorStart again at 2 s.
		graphic.color = Color.Lerp(colorStart, colorEnd, Mathf.PingPong(Time.unscaledTime / duration, 1f));
	}
}
