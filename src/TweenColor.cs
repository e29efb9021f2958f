using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Color Tween Class
/// </summary>
public class TweenColor : BaseTween
{
	private Graphic graphic;
	private SpriteRenderer sprite;
	/// The initial color.
	public Color from = Color.white;
	/// The final color.
	public Color to = Color.white;

	// Called by BaseTween base class.
	// Override method,get the instance of this gameObject.
	protected override void OnInit()
	{
		graphic = GetComponent<Graphic>();
		sprite = GetComponent<SpriteRenderer>();
	}

	// Called by BaseTween base class.
	// Override method,change the color.
	protected override void Apply( float value )
	{
		// Both targets are updated if present. Unclamped lerp lets curves that go outside 0 to 1
		// overshoot the two colours.
		if( graphic != null )
		{
			graphic.color = Color.LerpUnclamped( from, to, value );
		}

		if (sprite != null)
		{
			sprite.color = Color.LerpUnclamped (from, to, value);
		}
	}
}
