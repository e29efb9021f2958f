/*
 * Animates a layout group's padding and spacing toward one of two targets: from when open is true
 * and to when it is false. Play, Reverse, Toggle and Trigger only set open and clear rested. Each
 * frame, Update moves the values one step of speed units per second and forces a layout rebuild,
 * then sets rested once both values match so idle frames do nothing. SpacedLayoutGroup hides the
 * difference between grid groups and horizontal or vertical groups.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILayoutGroupTween : MonoBehaviour {
	private RectTransform rectTransform;
	private SpacedLayoutGroup layout;

	[System.Serializable]
	public struct LayoutGroupTarget{
		public RectOffset padding;
		public Vector2 spacing;
	}
	public LayoutGroupTarget from;
	public LayoutGroupTarget to;
	public float speed;

	public bool open;
	/// <summary>
	/// Whether we should use the gameobject's current layout config as our <see cref="from">from</see>.
	/// </summary>
	public bool fromIsInitial;
	/// <summary>
	/// True once the current values equal the target; any change of state must clear it, or Update
	/// stops animating.
	/// </summary>
	private bool rested;

	void Awake(){
		rectTransform = transform as RectTransform;
		layout = new SpacedLayoutGroup(GetComponent<LayoutGroup>());
		if (fromIsInitial){
			from = new LayoutGroupTarget(){
				padding = layout.padding,
				spacing = layout.spacing
			};
		}
		// Snaps to the starting target with no animation.
		layout.padding = open ? from.padding : to.padding;
		layout.spacing = open ? from.spacing : to.spacing;
		LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
	}

	public void Play(){
		open = true;
		rested = false;
	}

	// for the editor
	public void Toggle(){
		open = !open;
		rested = false;
	}

	public void Reverse(){
		open = false;
		rested = false;
	}

	public void Trigger(bool forward){
		if (forward){
			Play();
		}
		else{
			Reverse();
		}
	}

	void Update(){
		if (rested) return;
		rested = true;
		var target = open ? from : to;

		if(layout.padding.horizontal != target.padding.horizontal || layout.padding.vertical != target.padding.vertical) {
			Vector4 padding = Vector4.MoveTowards(new Vector4(layout.padding.left, layout.padding.right, layout.padding.top, layout.padding.bottom), new Vector4(target.padding.left, target.padding.right, target.padding.top, target.padding.bottom), speed * Time.deltaTime);
			// RectOffset holds integers, so each stepped side is truncated back to whole pixels.
			layout.padding = new RectOffset((int)padding.x, (int)padding.y, (int)padding.z, (int)padding.w);
			rested = false;
		}

		if(layout.spacing != target.spacing) {
			layout.spacing = Vector2.MoveTowards(layout.spacing, target.spacing, speed * Time.deltaTime);
			rested = false;
		}

		if(!rested) {
			// Rebuild immediately for a smooth animation instead of waiting another frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
		}
	}

	/// <summary>
	/// Exposes spacing as a Vector2 for any layout type: horizontal groups use x, vertical groups
	/// use y and grids use both, so horizontal spacing 8 reads as (8, 0).
	/// </summary>
	private class SpacedLayoutGroup {
		LayoutGroup layout;
		HorizontalOrVerticalLayoutGroup xyLayout;
		bool isHorizontal;
		GridLayoutGroup gridLayout;
		bool isGrid;

		public SpacedLayoutGroup(LayoutGroup group) {
			layout = group;
			isGrid = layout is GridLayoutGroup;
			if(isGrid) {
				gridLayout = layout as GridLayoutGroup;
			} else {
				xyLayout = layout as HorizontalOrVerticalLayoutGroup;
				isHorizontal = layout is HorizontalLayoutGroup;
			}
		}

		public RectOffset padding {
			get { return layout.padding; }
			set { layout.padding = value; }
		}

		public Vector2 spacing {
			get {
				return isGrid
					                  ? gridLayout.spacing
					                  : isHorizontal
						                    ? new Vector2(xyLayout.spacing, 0)
						                    : new Vector2(0, xyLayout.spacing);
			}
			set {
				if(isGrid) {
					gridLayout.spacing = value;
				} else if(isHorizontal) {
					xyLayout.spacing = value.x;
				} else {
					xyLayout.spacing = value.y;
				}
			}
		}
	}
}
