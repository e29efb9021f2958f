/*
 * Crash effect that grows a ball around the driver's pelvis, carries the ragdoll inside it, then
 * shrinks away. TriggerEffect prepares the ragdoll and starts GrowBall, which ends in InitRBs.
 * InitRBs schedules RemoveBall one second before duration ends. RemoveBall restores the ragdoll
 * and starts Disappear, which destroys the object. For a ghost driver the ball is kinematic and
 * follows the pelvis instead of carrying it.
 */
using UnityEngine;
using System.Collections;
public class HamsterBall : CrashEffect
{
	private Transform pelvisXForm;
	private Rigidbody pelvisRB;
	private Rigidbody[] ragdollLimbs;
	[System.NonSerialized]
	public bool wasDriverGhost;
	[System.NonSerialized]
	public Rigidbody ballRB;
	private float lastRBVelocity;
	private int hamsterLayer;
	private int driverLayer;
	private void Awake ()
	{
		if (!driver){ base.Awake (); }
		// Both layers are captured here so RemoveBall can move the limbs back to the driver's
		// layer.
		hamsterLayer = gameObject.layer;
		driverLayer = driver.gameObject.layer;
		ballRB = GetComponentInChildren<Rigidbody>();
	}
	public override void TriggerEffect ()
	{
		pelvisRB = driver.pelvis;
		pelvisXForm = pelvisRB.transform;
		
		wasDriverGhost = driver.isGhost;
		if (!wasDriverGhost)
		{
			ballRB.AddTorque (new Vector3 (Random.value, Random.value, Random.value) * 50);
		}
		else
		{
			ballRB.isKinematic = true;
		}

		ragdollLimbs = driver.pelvis.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rb in ragdollLimbs)
		{
			rb.useGravity = false;
			// While inside the ball, the limbs take the ball's layer and lose gravity.
			rb.gameObject.layer = hamsterLayer;
		}
		
		ActivateUI ();
		StartCoroutine (GrowBall());
	}
	IEnumerator GrowBall ()
	{
		GameManager.SetPropCollisionsEnabled (false);
		float t = 0;
		while (t < 1)
		{
			t += Time.deltaTime;
			transform.localScale = Vector3.one * t;
			transform.position = pelvisXForm.position;
			yield return null;
		}
		
		InitRBs ();
	}
	void InitRBs ()
	{
		transform.position = pelvisXForm.position;

		if (!wasDriverGhost)
		{
			// Parenting the frozen, kinematic pelvis to the ball makes the ragdoll ride with it,
			// and the ball takes over the pelvis's velocity.
			pelvisXForm.parent = transform;
			ballRB.velocity = pelvisRB.velocity;
			pelvisRB.constraints = RigidbodyConstraints.FreezePosition;
			pelvisRB.isKinematic = true;
		}
		Invoke ("RemoveBall", duration - 1f);
	}
	void OnCollisionExit (Collision col)
	{
		if (!wasDriverGhost)
		{
			if (ballRB.velocity.magnitude > 50)
			{
				ballRB.velocity = Vector3.ClampMagnitude (ballRB.velocity, lastRBVelocity);
			}
		}
	}
	void Update ()
	{
		if (!wasDriverGhost)
		{
			Vector3 currentVelocity = ballRB.velocity;
			// Speeds above 50 are clamped back to the last speed seen at 50 or below.
			if (currentVelocity.magnitude > 50)
			{
				ballRB.velocity = Vector3.ClampMagnitude (ballRB.velocity, lastRBVelocity);
			}
			else
			{
				lastRBVelocity = ballRB.velocity.magnitude;
			}
		}
		else
		{
			ballRB.velocity = Vector3.zero;
			ballRB.transform.position = pelvisXForm.position;
			ballRB.transform.rotation = pelvisXForm.rotation;
		}
	}
	void RemoveBall ()
	{
		pelvisXForm.parent = null;
		foreach (Rigidbody rb in ragdollLimbs)
		{
			rb.useGravity = true;
			rb.gameObject.layer = driverLayer;
		}
		if (!wasDriverGhost)
		{
			pelvisRB.constraints = RigidbodyConstraints.None;
			pelvisRB.isKinematic = false;
		}
		GameManager.SetPropCollisionsEnabled (true);
		StartCoroutine (Disappear());
	}
	IEnumerator Disappear ()
	{
		float t = 0;
		while (t < 1)
		{
			transform.localScale = Vector3.one * (1f - t);
			// Shrinks five times faster than the ball grew, taking about 0.2 seconds.
			t += Time.deltaTime * 5;
			yield return null;
		}
		Destroy (gameObject);
	}
}
