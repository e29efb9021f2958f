using UnityEngine;

/// <summary>
/// Scale Tween Class
/// </summary>
public class TweenScale : BaseTween
{
	/// The initial local scale.
	public Vector3 from = Vector3.one;
	/// The final local scale.
	public Vector3 to = Vector3.one;

	// Called by BaseTween base class.
	// Override method,change the local scale.
	protected override void Apply(float value)
	{
		// Unclamped, so a curve that overshoots 0 to 1 gives a pop past the target scale.
		transform.localScale = Vector3.LerpUnclamped(from, to, value);
	}
}
