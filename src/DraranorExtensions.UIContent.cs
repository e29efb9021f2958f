using UnityEngine;

public static partial class DraranorExtensions
{
	/// <summary>
	/// A sprite together with whether it is drawn as a signed distance field (an SdfImage) or as a
	/// plain Image.
	/// </summary>
	public struct SpriteSDF
	{
		public Sprite sprite;
		public bool sdf;
	}

	/// <summary>
	/// UI content given either as plain text or as a component that shows it.
	/// </summary>
	public struct TextOrComponent
	{
		public string text;
		public Component component;
	}
}
