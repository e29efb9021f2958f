using UnityEngine;

public class DraranorSplineFollower : MonoBehaviour {

	public DraranorBezierSpline spline;

	public bool wrap = true; //should instance wrap from end of spline to beginning

	[Tooltip("meters per second")]
	public float speed; //How fast the instance should follow the path in (meters/second). 15 is fast!

	//tracking 
	private int seg_i;
	private float seg_t;
	private Transform xf;

	// Use this for initialization
	void Awake () {
		seg_i = 0; //0 specifies the first segment
		seg_t = 0.0f;//0.0 - 1.0 intra-segment normalized coordinate
		xf = transform; //just caching for efficiency
		xf.position = spline.GetPosition (seg_i, seg_t); //snap to starting position
	}
	
	// Update is called once per frame
	void Update () {
		// Advances by distance rather than by t, so on-screen speed stays near speed regardless of
		// segment length.
		seg_i = spline.GetSegmentAtDistance (speed * Time.deltaTime, out seg_t, wrap, seg_i, seg_t);
		// Position and orientation use the smoothed t; roll blends with the raw t.
		float smooth_seg_t = spline.GetSmoothT(seg_i, seg_t);
		xf.position = spline.GetPosition (seg_i, smooth_seg_t);
		// Sets localRotation from the spline's local frame, so this matches only if the follower
		// is parented under the spline's transform.
		xf.localRotation = spline.GetLocalRotation(seg_i, smooth_seg_t, spline.GetRollAngle (seg_i, seg_t)); //if your game doesn't steer the ship, use this line to follow the path as a rail
	}
}
