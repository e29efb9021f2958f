using UnityEngine;

public static class RectTransformExtension
{
	public static Rect GetScreenRect(this RectTransform rectTransform, Canvas canvas)
	{
		// Get the corners of the RectTransform in world space
		Vector3[] worldCorners = new Vector3[4];
		// Bottom Left, Top Left, Top Right, Bottom Right
		rectTransform.GetWorldCorners(worldCorners);

		// Transform the world space corners to screen space
		Vector3[] screenPoints = new Vector3[2];
		// Top left, Bottom right

		if (canvas.renderMode == RenderMode.ScreenSpaceCamera || canvas.renderMode == RenderMode.WorldSpace)
		{
			screenPoints[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldCorners[1]);
			screenPoints[1] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldCorners[3]);
		}
		else
		{
			screenPoints[0] = RectTransformUtility.WorldToScreenPoint(null, worldCorners[1]);
			screenPoints[1] = RectTransformUtility.WorldToScreenPoint(null, worldCorners[3]);
		}

		// Flips y to a top-left origin, so the rect's position is the top-left corner.
		screenPoints[0].y = Screen.height - screenPoints[0].y;
		screenPoints[1].y = Screen.height - screenPoints[1].y;

		// Create the rect using the first and second screen points
		Rect screenRect = new Rect(screenPoints[0], screenPoints[1] - screenPoints[0]);

		return screenRect;
	}

	/// <summary>
	/// Returns a position relative to the canvas pivot, using sizeDelta as the canvas size.
	/// </summary>
	public static Vector3 WorldToCanvasPosition(this RectTransform canvasRect, Camera camera, Vector3 position)
	{
		Vector3 pos = camera.WorldToViewportPoint(position);
		// Viewport 0..1 is scaled to canvas units, e.g. x 0.5 on a 1080-wide canvas gives 540,
		// then minus 540 for a centre pivot gives 0.
		pos.x *= canvasRect.sizeDelta.x;
		pos.y *= canvasRect.sizeDelta.y;
		pos.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
		pos.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;
		pos.z = 0;
		return pos;
	}
}
