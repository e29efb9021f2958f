using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI graphic that draws polylines on its canvas: each line has its own points, colour and width,
/// and the graphic's alpha fades all of them together. The map draws its roads with it, clearing
/// and re-adding every line when a road's fill changes.
/// </summary>
public class CanvasLineRenderer : MaskableGraphic
{
	private struct Line
	{
		public Vector3[] points;
		public Color color;
		public float width;
	}

	private readonly List<Line> lines = new List<Line>();

	/// <summary>
	/// Points are copied, so the caller may reuse its array. A line needs at least two points to
	/// show anything.
	/// </summary>
	public void AddLine(Vector3[] points, Color color, float width)
	{
		if (points == null)
		{
			return;
		}
		lines.Add(new Line { points = (Vector3[])points.Clone(), color = color, width = width });
	}

	public void ClearLine()
	{
		lines.Clear();
	}

	/// <summary>
	/// Sets the alpha of the graphic's tint, which multiplies each line's own colour.
	/// </summary>
	public void SetAlpha(float a)
	{
		Color c = color;
		c.a = Mathf.Clamp01(a);
		color = c;
	}
}
