/*
 * Quadratic Bezier helpers and a spline component built on them. The spline keeps a node list
 * where each node holds a position, one control point that shapes the segment to the next node,
 * and a roll. Lengths, binormals, roll offsets and timing coefficients are derived per segment, by
 * Refresh after deserialization and removals or by RefreshSegment after AddSegment. Queries take a
 * segment index and a t in 0..1, evaluate in local space and convert through the object's
 * transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
	
// Implicitly a quadratic (2nd-order, 3-point) bezier
internal static class DraranorBezier
{
	/// <summary>
	/// Expanded form p0 + 2(p1-p0)t + (p0-2p1+p2)t²; for p0=0, p1=1, p2=0, t=0.5 it gives (2 -
	/// 2*0.5)*0.5 = 0.5.
	/// </summary>
	public static float Compute( float p0, float p1, float p2, float t )
	{
		float pr = 2.0f*(p1-p0);
		return p0 + (pr + (p2-p0-pr)*t)*t;
	}
	
	/// <summary>
	/// Bernstein form: the weights (1-t)², 2(1-t)t and t² sum to 1 for every t.
	/// </summary>
	public static Vector2 Compute( Vector2 p0, Vector2 p1, Vector2 p2, float t )
	{
		Vector2 o;
		float omt = 1.0f-t;
		float om2 = omt*omt;
		float oomtt = 2.0f*omt*t;
		float t2 = t*t;
		o.x = om2*p0.x + oomtt*p1.x + t2*p2.x;
		o.y = om2*p0.y + oomtt*p1.y + t2*p2.y;
		return o;
	}
	
	public static Vector3 Compute( Vector3 p0, Vector3 p1, Vector3 p2, float t )
	{
		Vector3 o;
		float omt = 1.0f-t;
		float om2 = omt*omt;
		float oomtt = 2.0f*omt*t;
		float t2 = t*t;
		o.x = om2*p0.x + oomtt*p1.x + t2*p2.x;
		o.y = om2*p0.y + oomtt*p1.y + t2*p2.y;
		o.z = om2*p0.z + oomtt*p1.z + t2*p2.z;
		return o;
	}
	
	/// <summary>
	/// Computes 2(1-t)(p1-p0) + 2t(p2-p1); at t=0 this is twice the node-to-control vector.
	/// </summary>
	public static float Derivative( float p0, float p1, float p2, float t )
	{
		float t2 = t*2.0f;
		float omt2 = 2.0f-t2;
		return omt2*(p1-p0) + t2*(p2-p1);
	}
	
	public static Vector2 Derivative( Vector2 p0, Vector2 p1, Vector2 p2, float t )
	{
		Vector2 o;
		float t2 = t*2.0f;
		float omt2 = 2.0f-t2;
		o.x = omt2*(p1.x-p0.x) + t2*(p2.x-p1.x);
		o.y = omt2*(p1.y-p0.y) + t2*(p2.y-p1.y);
		return o;
	}
	
	public static Vector3 Derivative( Vector3 p0, Vector3 p1, Vector3 p2, float t )
	{
		Vector3 o;
		float t2 = t*2.0f;
		float omt2 = 2.0f-t2;
		o.x = omt2*(p1.x-p0.x) + t2*(p2.x-p1.x);
		o.y = omt2*(p1.y-p0.y) + t2*(p2.y-p1.y);
		o.z = omt2*(p1.z-p0.z) + t2*(p2.z-p1.z);
		return o;
	}
	
	/// <summary>
	/// Same result as Derivative, but the caller has already subtracted p1-p0 and p2-p1.
	/// </summary>
	public static Vector3 DerivativePre( Vector3 v01, Vector3 v12, float t )
	{
		Vector3 o;
		float t2 = t*2.0f;
		float omt2 = 2.0f-t2;
		o.x = omt2*v01.x + t2*v12.x;
		o.y = omt2*v01.y + t2*v12.y;
		o.z = omt2*v01.z + t2*v12.z;
		return o;
	}
	
	/// <summary>
	/// Closed-form arc length over t in 0..1. The squared speed is A t² + B t + C, built from a
	/// (the second difference) and b (the start derivative), and this integrates its square root.
	/// </summary>
	public static float Length( float p0, float p1, float p2 )
	{
		float a = p0 - 2*p1 + p2;
		float b = 2*(p1 - p0);
		
		float A = 4*(a*a);
		float B = 4*(a*b);
		float C = (b*b);
		
		float Sabc = 2*Mathf.Sqrt(A+B+C);
		float A_2 = Mathf.Sqrt(A);
		float A_32 = 2*A*A_2;
		float C_2 = 2*Mathf.Sqrt(C);
		float BA = B/A_2;
		
		// When the control point sits exactly at the chord midpoint, a is zero, so A and B are
		// zero and B/A_2 is NaN; RefreshSegment then falls back to the chord length.
		return ( A_32*Sabc + A_2*B*(Sabc-C_2) + (4*C*A-B*B)*Mathf.Log( (2*A_2+BA+Sabc)/(BA+C_2) ) ) / (4*A_32);
	}

	public static float Length( Vector2 p0, Vector2 p1, Vector2 p2 )
	{
		Vector2 a;
		a.x = p0.x - 2*p1.x + p2.x;
		a.y = p0.y - 2*p1.y + p2.y;
		Vector2 b;
		b.x = 2*(p1.x - p0.x);
		b.y = 2*(p1.y - p0.y);
		
		float A = 4*(a.x*a.x + a.y*a.y);
		float B = 4*(a.x*b.x + a.y*b.y);
		float C = (b.x*b.x + b.y*b.y);
		
		float Sabc = 2*Mathf.Sqrt(A+B+C);
		float A_2 = Mathf.Sqrt(A);
		float A_32 = 2*A*A_2;
		float C_2 = 2*Mathf.Sqrt(C);
		float BA = B/A_2;
		
		return ( A_32*Sabc + A_2*B*(Sabc-C_2) + (4*C*A-B*B)*Mathf.Log( (2*A_2+BA+Sabc)/(BA+C_2) ) ) / (4*A_32);
	}

	public static float Length( Vector3 p0, Vector3 p1, Vector3 p2 )
	{
		Vector3 a;
		a.x = p0.x - 2*p1.x + p2.x;
		a.y = p0.y - 2*p1.y + p2.y;
		a.z = p0.z - 2*p1.z + p2.z;
		Vector3 b;
		b.x = 2*(p1.x - p0.x);
		b.y = 2*(p1.y - p0.y);
		b.z = 2*(p1.z - p0.z);
		
		float A = 4*(a.x*a.x + a.y*a.y + a.z*a.z);
		float B = 4*(a.x*b.x + a.y*b.y + a.z*b.z);
		float C = (b.x*b.x + b.y*b.y + b.z*b.z);
		
		float Sabc = 2*Mathf.Sqrt(A+B+C);
		float A_2 = Mathf.Sqrt(A);
		float A_32 = 2*A*A_2;
		float C_2 = 2*Mathf.Sqrt(C);
		float BA = B/A_2;
		
		return ( A_32*Sabc + A_2*B*(Sabc-C_2) + (4*C*A-B*B)*Mathf.Log( (2*A_2+BA+Sabc)/(BA+C_2) ) ) / (4*A_32);
	}
	
	/// <summary>
	/// Uses p2-p0 rather than p2-p1; the cross product is zero when the three points are collinear.
	/// </summary>
	public static Vector3 Binormal( Vector3 p0, Vector3 p1, Vector3 p2 )
	{
		Vector3 v01 = p1 - p0;
		Vector3 v12 = p2 - p0;
		return Vector3.Cross(v01,v12);
	}
}

[ExecuteInEditMode]
public class DraranorBezierSpline : MonoBehaviour, ISerializationCallbackReceiver
{
	[System.Serializable]
	public class Node
	{
		public Vector3 position;
		/// <summary>
		/// Control point for the segment from this node to the next; RefreshSegment never reads the
		/// last node's value.
		/// </summary>
		public Vector3 ctrlPos;
		public float roll;
		/// <summary>
		/// Fields marked NonSerialized are derived values, rebuilt by Refresh or RefreshSegment.
		/// </summary>
		[NonSerialized]
		public Vector3 binormal;
		[NonSerialized]
		public float length;
		[NonSerialized]
		public float binormalDiff;
		[NonSerialized]
		public float t_smooth0;
		[NonSerialized]
		public float t_smooth1;
	}
		
	[SerializeField][HideInInspector]
    private List<Node> nodes;
	[SerializeField][HideInInspector]
	private float totalLength;
	
    public void OnBeforeSerialize()
	{
        // unused
    }
    
    public void OnAfterDeserialize()
	{
    	// A null list becomes empty so that Count works. Otherwise the non-serialized fields,
    	// which Unity does not restore, are recomputed.
    	if (nodes==null)
    	{
			nodes = new List<Node>();
    	}
    	else
    	{
			Refresh();
    	}
    }
    
	public void Refresh()
	{
		totalLength = 0f;
		// An empty list gives end -1, and a single node gives no segments; in both cases
		// totalLength stays 0.
		int end = nodes.Count-1;
		for (int i=0; i<end; ++i)
		{
			RefreshSegment(i);
			totalLength += nodes[i].length;
		}
		if (end>=0)
		{
			nodes[end].length = 0f;
			nodes[end].binormal.Set(0,0,0);
			nodes[end].binormalDiff = 0f;
		}
	}
	
	/// <summary>
	/// Reads the previous segment's binormal, so segments must be refreshed in increasing order, as
	/// Refresh and AddSegment do.
	/// </summary>
	private void RefreshSegment(int segment)
	{
		float a = DraranorBezier.Length(nodes[segment].position, nodes[segment].ctrlPos, nodes[segment+1].position);
		if (float.IsNaN(a))
		{
			a = (nodes[segment].position-nodes[segment+1].position).magnitude;
		}
		if ( (float.IsInfinity(a)) || (float.IsNegativeInfinity(a))  )
		{
			a = (nodes[segment].position-nodes[segment+1].position).magnitude;
		}
		nodes[segment].length = a;
		// Node is a class, so writing through node updates the list entry itself.
		Node node = nodes[segment];
		node.binormal = DraranorBezier.Binormal(nodes[segment].position, nodes[segment].ctrlPos, nodes[segment+1].position).normalized;		
		if (segment==0)
		{
        	nodes[segment].binormalDiff = 0f;
        }
        else
        {
        	Vector3 forward = nodes[segment].ctrlPos - nodes[segment].position;
        	Vector3 binormal = nodes[segment].binormal;
			Vector3 normal = Vector3.Cross(binormal, forward).normalized;
			Vector3 lastBinormal = nodes[segment-1].binormal;	// from what it used to be
			// Gives the angle of the previous binormal within this segment's binormal/normal
			// plane; GetRollAngle adds it to the next node's roll.
			nodes[segment].binormalDiff = Mathf.Atan2(Vector3.Dot(lastBinormal,normal), Vector3.Dot(lastBinormal,binormal));			
		}

		// smoothing in/out
		float m = (nodes[segment].ctrlPos - nodes[segment].position).magnitude;
		float n = (nodes[segment+1].position - nodes[segment].ctrlPos).magnitude;
		if (Mathf.Approximately(m,0f))
		{
			nodes[segment].t_smooth0 = 3f;
		}
		else
		{
			// For a straight segment of chord L with ctrlPos at its midpoint, a=L and m=n=L/2.
			// That gives t_smooth0 = 1 and t_smooth1 = 2, and with these GetSmoothT returns t
			// unchanged.
			nodes[segment].t_smooth0 = 3f * Mathf.Clamp01(a/(6f*m));
		}
		if (Mathf.Approximately(n,0f))
		{
			nodes[segment].t_smooth1 = 3f;
		}
		else
		{
			nodes[segment].t_smooth1 = 3f * (1f-Mathf.Clamp01(a/(6f*n)));
		}
	}
	
	// get number of segments
	public int GetSegmentCount()
	{
		return nodes.Count-1;
	}
	
	// get list of nodes (nodes are the 'reference points' and a ctrl point is defined each)
	public List<Node> GetNodes()
	{
		return nodes;
	}
	
	// get total length of all the segments
	public float GetLength()
	{
		return totalLength;
	}
	
	// get the segment (and t value through) that is <distance> away from the start of <startSegment>
	// if wrap is true and the segment exceeds the total number, the segment will wrap around to 0
	// if the input t is 'in the middle' of a segment, some initial rewinding may be reqhired to get to the actual start
	public int GetSegmentAtDistance(float distance, out float out_t, bool wrap = false, int startSegment = 0, float startT = 0f )
	{
		int segment = startSegment;
		// Distance is measured from the start of startSegment, so a start partway into a segment
		// is rewound first.
		float remainingDistance = startT * nodes[segment].length + distance;
		
		if (remainingDistance>=0)
		{
			// walk forwards
			while (remainingDistance>nodes[segment].length)
			{
				remainingDistance -= nodes[segment].length;
				++segment;
				if (segment>=nodes.Count-1)
				{
					if (wrap==false)
					{
						// Walking past the end without wrap clamps to the last segment at t=1.
						out_t = 1f;
						return nodes.Count-2;
					}
					segment = 0;
				}
			}
		}
		else
		{
			// walk backwards
			do
			{
				--segment;
				if (segment<=-1)
				{
					if (wrap==false)
					{
						out_t = 0f;
						return 0;
					}
					segment = nodes.Count-2;
				}
				remainingDistance += nodes[segment].length;
			} while (remainingDistance<0);
		}
		
		// Example: lengths 4 and 6, start segment 0, startT 0.5, distance 5. The remaining 7
		// exceeds 4, leaving 3 on segment 1, so t = 0.5.
		out_t = remainingDistance/nodes[segment].length;
		return segment;
	}

	// smooth in/out at handles
	public float GetSmoothT(int segment, float t)
	{
		float mt = 1f-t;
		// s(0)=0 and s(1)=1; the slope is t_smooth0 at t=0 and 3 - t_smooth1 at t=1.
		return (mt*mt*nodes[segment].t_smooth0 + mt*t*nodes[segment].t_smooth1 + t*t)*t;	// quadratic begin & end, cubic middle
	}
	
	// get position in world space on <segment> at normalized position <t> (strictly used when iterating over single segment)
	public Vector3 GetPosition(int segment, float t)
	{
		Vector3 position = DraranorBezier.Compute(nodes[segment].position, nodes[segment].ctrlPos, nodes[segment+1].position, t);
		return transform.TransformPoint(position);
	}
	
	// get derivative/velocity on segment <segment> at normalized position <t>
	public Vector3 GetDerivative(int segment, float t)
	{
		Vector3 derivative = DraranorBezier.Derivative(nodes[segment].position, nodes[segment].ctrlPos, nodes[segment+1].position, t);
		// TransformDirection applies rotation only, unlike TransformPoint above, so the object's
		// scale does not change these vectors.
		return transform.TransformDirection(derivative);
	}
	
	// get tangent on segment <segment> at normalized position <t>
	public Vector3 GetTangent(int segment, float t)
	{
		return GetDerivative(segment,t).normalized;		
	}
	
	// get binormal on segment <segment>
	public Vector3 GetBinormal(int segment)
	{
		Vector3 binormal = nodes[segment].binormal;
		return transform.TransformDirection(binormal);
	}
	
	// get normal on segment <segment> at normalized position <t>
	public Vector3 GetNormal(int segment, float t)
	{
		Vector3 tangent = DraranorBezier.Derivative(nodes[segment].position,nodes[segment].ctrlPos,nodes[segment+1].position,t);		
		Vector3 normal = Vector3.Cross(nodes[segment].binormal, tangent);
		return transform.TransformDirection(normal).normalized;
	}

	// calculate roll angle from start/end
	public float GetRollAngle(int segment, float t)
	{
		float start = nodes[segment].roll;
		float end = nodes[segment+1].roll + nodes[segment+1].binormalDiff;
		// Wraps the difference into [-π, π) so the roll turns the short way: start 0.1 and end 6.2
		// give diff ≈ -0.183.
		float diff = Mathf.Repeat(Mathf.PI+end-start, Mathf.PI*2f)-Mathf.PI;
		return start + diff*t; 
	}

	// get local rotation (incl. roll blending) from segment/t parameters
	public Quaternion GetLocalRotation(int segment, float t, float rollAngle)
	{
		Vector3 forward = DraranorBezier.Derivative(nodes[segment].position,nodes[segment].ctrlPos,nodes[segment+1].position,t);		
		Quaternion fixedRotation = Quaternion.LookRotation(forward, nodes[segment].binormal);
		
		float ha = rollAngle * 0.5f;
		// Rotation by rollAngle radians about local Z. Because it is applied after LookRotation,
		// it rolls around the curve's forward direction.
		Quaternion rollQ = new Quaternion(0f,0f,Mathf.Sin(ha),Mathf.Cos(ha));
		return fixedRotation * rollQ;
	}

	// get World rotation from segment/t parameters
	public Quaternion GetRotation(int segment, float t, float rollAngle)
	{
		return transform.rotation * GetLocalRotation(segment,t,rollAngle);
	}
	
	// add segment
	public void AddSegment(Vector3 nodePos, Vector3 ctrlPos)
	{
		// The current last node becomes the new segment's start and receives ctrlPos, so at least
		// one node must already exist. Only this segment is refreshed, and only its length is
		// added.
		int segment = nodes.Count-1;
		Node node = new Node();
		node.position = nodePos;
		nodes.Add(node);
		nodes[segment].ctrlPos = ctrlPos;
		RefreshSegment(segment);
		totalLength += nodes[segment].length;
	}
	
	// remove segments
	public void RemoveSegments(int segment, int count )
	{
		// Removes count nodes starting at index segment. The neighbours are rejoined through the
		// remaining control points, so every segment is recomputed.
		nodes.RemoveRange(segment, count);
		Refresh();
	}
}
