/*
 * Spins a non-ghost vehicle that enters the trigger by applying torque in its own frame every
 * physics step until it crashes or moves deactivateDistance away from the trigger. Static flags
 * shared by every trigger mark a roll in progress, so only one flip runs at a time, and the camera
 * damping flags stay set until the game-start event clears them.
 */
using System.Collections;
using UnityEngine;

public class FlipCarTrigger : MonoBehaviour
{
	public static bool inRoll;
	public static bool dampCamHeight;
	public static bool dampCamRotation;
	int vehicleLayer;
	Transform xForm;

	public Vector3 torqueDirection;
	public float deactivateDistance;
	public bool adjustForceByEntryAngle = true;

	public bool dampenCameraHeight;
	public bool dampenCameraRotation;

	private void Awake()
	{
		vehicleLayer = LayerMask.NameToLayer("Vehicle");
		xForm = transform;
	}

	private void OnEnable()
	{
		GameManager.onGameStarted += Reset;
	}

	private void OnDisable()
	{
		GameManager.onGameStarted -= Reset;
	}

	private void OnTriggerEnter(Collider col)
	{
		if (col.gameObject.layer == vehicleLayer)
		{
			if (inRoll)
			{
				return;
			}

			Vehicle v = col.transform.root.GetComponent<Vehicle>();
			if (v != null)
			{
				if (v.bGhost)
					return;
			}
				

			CollisionManager.flipping = true;
			Rigidbody carRB = col.GetComponentInParent<Rigidbody>();

			Vector3 force = adjustForceByEntryAngle ?
				AdjustForceByEntryAngles(carRB) : torqueDirection;
			// Scale multiplies component by component, so each axis uses the vehicle's own
			// per-axis torque.
			force.Scale(carRB.GetComponentInParent<Vehicle>().flipTorquesPerAxis);
			StartCoroutine(ApplyTorque(carRB, force));
		}
	}

	private Vector3 AdjustForceByEntryAngles(Rigidbody carRB)
	{
		Vector3[] playerAngles =
		{
			carRB.transform.forward,
			carRB.transform.forward,
			carRB.transform.up
		}, flipTargetAngles =
		{
			xForm.forward,
			xForm.forward,
			xForm.up
		};

		Vector3 force = torqueDirection;

		for (int i = 0; i < 3; i++)
		{
			if (torqueDirection[i] != 0)
			{
				Vector3 playerAngle = playerAngles[i],
					flipTargetAngle = flipTargetAngles[i];
				playerAngle[i] = 0;
				flipTargetAngle[i] = 0;
				// With the axis component removed from both vectors, the angle between them
				// divided by 360 adds 0 to 0.5; for example a 90 degree offset adds 0.25, with the
				// sign taken from the cross product on that axis.
				float angle = Vector3.Angle(playerAngle, flipTargetAngle) / 360f;
				Vector3 cross = Vector3.Cross(playerAngle, flipTargetAngle);
				float sign = cross[i];
				float forceAdj = angle * Mathf.Sign(sign);
				force[i] += forceAdj;
			}
		}

		return force;
	}

	private IEnumerator ApplyTorque(Rigidbody carRB, Vector3 force)
	{
		inRoll = true;
		if (dampenCameraHeight)
		{
			dampCamHeight = true;
		}

		if (dampenCameraRotation)
		{
			dampCamRotation = true;
		}
		InputManager.instance.inFlip = true;
		Transform t = carRB.transform;

		Vehicle v = carRB.GetComponentInParent<Vehicle>();

		while (!v.crashed && Vector3.Distance(transform.position, t.position) < deactivateDistance)
		{
			carRB.AddRelativeTorque(force, ForceMode.Force);
			// Waiting for the fixed update applies the torque once per physics step.
			yield return new WaitForFixedUpdate();
		}

		inRoll = false;
		CollisionManager.flipping = false;
		InputManager.instance.inFlip = false;
	}

	private void Reset()
	{
		inRoll = false;
		dampCamHeight = false;
		dampCamRotation = false;
	}
}
