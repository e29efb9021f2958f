/*
 * Crash effect that attaches to the driver's main body. For duration seconds it pushes every
 * ragdoll limb upward along liftCurve, adds a constant forward push and raises angular drag. A
 * ghost driver gets no forces; the timing runs and the sound still stops.
 */
using UnityEngine;
using System.Collections;
public class LowGravity : CrashEffect
{
	public AnimationCurve liftCurve;
	public float liftForce;
	public float forwardForce;
	
	Rigidbody[] ragdollLimbs;
	private AudioSource source;
	private void Awake ()
	{
		if (!driver){ base.Awake (); }
		source = GetComponent<AudioSource>();
		ragdollLimbs = driver.pelvis.GetComponentsInChildren<Rigidbody>();
	}
	public override void TriggerEffect ()
	{
		ActivateUI ();
		StartCoroutine (ApplyForce());
		
		transform.parent = driver.mainBody.transform;
		transform.localPosition = new Vector3 ();
	}
	IEnumerator ApplyForce ()
	{
		
		if (!bGhost)
		{
			foreach (Rigidbody r in ragdollLimbs)
			{
				r.angularDrag = 5f;
			}
		}
		float startTime = Time.time;
		float i = 0;
	
		while (Time.time - startTime < duration)
		{
			// i rises from 0 to about 1 over duration and is the point sampled on liftCurve.
			i += Time.deltaTime / duration;
			
			if (!bGhost)
			{
				foreach (Rigidbody rb in ragdollLimbs)
				{
					rb.AddForce (Vector3.up * liftCurve.Evaluate (i) * liftForce + Vector3.forward * forwardForce, ForceMode.Acceleration);
				}
			}
			yield return null;
		}
		source.Stop ();
		if (!bGhost)
		{
			foreach (Rigidbody r in ragdollLimbs)
			{
				r.angularDrag = 0;
			}
		}
	}
}
