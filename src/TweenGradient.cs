using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Color Tween Class
/// </summary>
public class TweenGradient : BaseTween
{
	private Graphic graphic;
	private SpriteRenderer sprite;
	/// The  gradient.
	public Gradient gradient;

	// Called by BaseTween base class.
	// Override method,get the instance of this gameObject.
	protected override void OnInit()
	{
		graphic = GetComponent<Graphic>();
		sprite = GetComponent<SpriteRenderer>();
	}

	// Called by BaseTween base class.
	// Override method,set the color from the gradient.
	protected override void Apply( float value )
	{
		// The gradient clamps the curve value, unlike the lerp used by the other tweens.
		var color = gradient.Evaluate(value);
		if( graphic != null )
		{
			graphic.color = color;
		}
		if (sprite != null)
		{
			sprite.color = color;
		}
	}
}
