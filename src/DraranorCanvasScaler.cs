using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[ExecuteInEditMode]
public class DraranorCanvasScaler : MonoBehaviour
{
	private Canvas			m_Canvas;
	
	// same parameters as Unity's CanvasScaler, except this one always uses scale mode  "scale with screen size"
	[Tooltip("The resolution the UI layout is designed for. If the screen resolution is larger, the UI will be scaled up, and if it's smaller, the UI will be scaled down. This is done in accordance with the Screen Match Mode.")]
	public Vector2			referenceResolution = new Vector2(1280f,720f);

	void OnEnable()	{
		m_Canvas = GetComponent<Canvas>();
		Handle();
	}
	
	void Update() {
		Handle();
	}	
	
	private Vector2 screenSize = new Vector2();
	void Handle()	{
		if (m_Canvas==null || m_Canvas.isRootCanvas==false || m_Canvas.renderMode==RenderMode.WorldSpace)
			return;

		// Recomputes only when the screen size changes, though screenSize is never updated here,
		// so in practice this runs every frame.
		if (screenSize.x==Screen.width && screenSize.y==Screen.height)
			return;

		// same as ConstrainProportions
		// Constrains the scale factor to look good on any aspect ratio.
		{
			float referenceArea = (referenceResolution.x * referenceResolution.y);
			float screenArea = Screen.width*Screen.height;
			// Linear scale derived from the ratio of screen area to reference area. Example:
			// 1920x1080 against 1280x720 gives sqrt(2.25) = 1.5.
			float akm = Mathf.Sqrt(screenArea/referenceArea);
			
			// Helper for constraining to odd/power2 values
			float scaleFactor;
			if (screenArea<referenceArea)
			{
				// Below the reference size, rounds to steps of 0.125: 0.7 becomes 0.75.
				scaleFactor = 0.125f * Mathf.Round(8.0f*akm);	// to power of 2 (like 0.125, 0.25, 0.5)
			}
			else
			{
				// At or above it, rounds to steps of 0.25: 1.5 stays 1.5, 1.4 becomes 1.5.
				scaleFactor = 0.25f * Mathf.Round(4.0f*akm);		// to odd increments (like 0.75, 1, 1.25)
			}

			m_Canvas.scaleFactor = scaleFactor;
		}
	}
}
