using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Color Alpha Class
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class TweenGroupAlpha : BaseTween
{
	private CanvasGroup group;
	/// The initial alpha.
	[Range(0f, 1f)]
	public float from = 1f;
	/// The final alpha.
	[Range(0f, 1f)]
	public float to = 1f;

	// Called by BaseTween base class.
	// Override method,get the instance of this gameObject.
	protected override void OnInit()
	{
		group = GetComponent<CanvasGroup>();
	}

	// Called by BaseTween base class.
	// Override method,change the alpha of the group.
	protected override void Apply(float value)
	{
		// Unclamped, so curve overshoot can push alpha outside the from and to range.
		group.alpha = Mathf.LerpUnclamped(from, to, value);
	}
}
