/*
 * Each frame, in the editor as well, this sets the RawImage's uvRect so that a square texture
 * keeps its proportions in a non-square rect.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
[ExecuteInEditMode]
public class RawImagePreserveAspect : MonoBehaviour
{
	private RawImage image;

	private void Update()
	{
		if (image == null)
		{
			image = GetComponent<RawImage>();
		}

		var rect = image.rectTransform.rect;
		var imageSizeRatio = rect.width / rect.height;

		if (imageSizeRatio == 1f)
		{
			return;
		}
		else if (imageSizeRatio < 1f)
		{
			var newHeight = 1 / imageSizeRatio;
			var yOffset = -(newHeight / 2f - 0.5f);
			image.uvRect = new Rect(0f, yOffset, 1f, newHeight);
		}
		else if (imageSizeRatio > 1f)
		{
			// A 200x100 rect has a ratio of 2 and gets uvRect (-0.5, 0, 2, 1), so UV 0..1 spans
			// the middle half of the width.
			var newWidth = imageSizeRatio / 1f;
			var xOffset = -(newWidth / 2f - 0.5f);
			image.uvRect = new Rect(xOffset, 0f, newWidth, 1f);
		}
	}
}
