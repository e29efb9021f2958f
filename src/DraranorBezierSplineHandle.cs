using UnityEngine;

[ExecuteInEditMode]
public class DraranorBezierSplineHandle : MonoBehaviour
{
	public float forwardHandleLength;
    public float backwardHandleLength;
	[HideInInspector]
	public int index = -1;

	// get spline attached to this one
	public DraranorBezierSpline GetSpline()
	{
		return transform.parent.GetComponent<DraranorBezierSpline>();
	}
	
	// refresh name in hierarchy
	public void RefreshName()
	{
		// Name uses index/2, so index is expected to count two entries per node.
		gameObject.name = string.Format("SplineNode[{0}]",index/2);
	}
}
