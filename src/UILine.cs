/*
 * Stretches and rotates this RectTransform into a line segment between two ends. Each end comes
 * from a target's anchoredPosition or, when that target is null, from the matching point.
 */
using UnityEngine;
using UI = UnityEngine.UI;

[ExecuteInEditMode] // so the editor user can see this update when they move one of the targets
public class UILine : MonoBehaviour {
	public RectTransform[] targets;
	public Vector2[] points;
	public RectTransform startTarget {
		get { return targets[0]; }
		set { targets[0] = value; }
	}

	public RectTransform endTarget {
		get { return targets[1]; }
		set { targets[1] = value; }
	}

	public Vector2 startPoint {
		get { return points[0]; }
		set { points[0] = value; }
	}

	public Vector2 endPoint {
		get { return points[1]; }
		set { points[1] = value; }
	}

	private RectTransform rect;
	void Awake(){
		rect = transform as RectTransform;
	}

	/// <summary>
	/// Grows both arrays to at least two entries, keeping the existing ones, so the indexing below
	/// and the start and end properties stay in range.
	/// </summary>
	void Update(){
		if (targets == null){
			targets = new RectTransform[2];
		}
		else if (targets.Length < 2){
			var copy = new RectTransform[2];
			System.Array.Copy(targets, copy, targets.Length);
			targets = copy;
		}

		if (points == null){
			points = new Vector2[2];
		}
		else if (points.Length < 2){
			var copy = new Vector2[2];
			System.Array.Copy(points, copy, points.Length);
			points = copy;
		}

		var startPos = targets[0] == null ? points[0] : targets[0].anchoredPosition;
		var endPos = targets[1] == null ? points[1] : targets[1].anchoredPosition;

		var vect = endPos - startPos;
		// From (0,0) to (0,10) this gives up (0,1), centre (0,5) and height 10.
		transform.up = vect.normalized;
		rect.anchoredPosition = (startPos + endPos) / 2;
		rect.sizeDelta = new Vector2(rect.sizeDelta.x, vect.magnitude);
	}
}
