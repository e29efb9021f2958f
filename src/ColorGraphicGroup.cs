using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours a fixed list of UI graphics as one. An object may carry several groups, for example a
/// main and a secondary colour, told apart by their component order.
/// </summary>
public class ColorGraphicGroup : MonoBehaviour
{
	public Graphic[] graphics = new Graphic[0];
	public Color color = Color.white;

	/// <summary>
	/// With keepAlpha each graphic keeps its own alpha and takes only the rgb of the colour.
	/// </summary>
	public void Set(Color color, bool keepAlpha)
	{
		this.color = color;

		for (int i = 0; i < graphics.Length; i++)
		{
			// Destroyed or unassigned entries are skipped.
			if (graphics[i] == null)
			{
				continue;
			}
			Color c = color;
			if (keepAlpha)
			{
				c.a = graphics[i].color.a;
			}
			graphics[i].color = c;
		}
	}
}
