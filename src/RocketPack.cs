/*
 * Crash effect that mounts a jetpack on the driver's main body, offset for each costume. It
 * thrusts until duration runs out or the screenshot screen opens. Each frame's force mixes the
 * pack's up direction, a height correction, a pull toward the track centre and forward progress.
 * The force is scaled by thrustCurve and speed is capped at maxSpeed. Afterwards the particles,
 * flares and sound stop.
 */
using UnityEngine;
using System.Collections;
public class RocketPack : CrashEffect
{
	public float rocketForce;
	public float maxSpeed=40;
	
	[Range(0,1)]
	public float ascendInfluence;
	
	[Range(0,1)]
	public float centerOnTrackInfluence;
	
	[Range(0,1)]
	public float progressForwardInfluence;
	
	public AnimationCurve thrustCurve;
	Transform rocketPack;
	
	Rigidbody backRB;

	AudioSource sound;

	public float maxHeight = 7;
	public float trailLength = 1.5f;

	void Awake ()
	{
		if (!driver){ base.Awake (); }
		
		rocketPack = transform;
		backRB = driver.mainBody;
		sound = GetComponent<AudioSource>();
	}
	public override void TriggerEffect ()
	{
		rocketPack.parent = backRB.transform;
		
		rocketPack.position = backRB.transform.position;
		rocketPack.rotation = backRB.transform.rotation;
		
		CostumeItemInfo data = driver.costume.data;
		
		Transform jetpack = rocketPack.Find("JetpackRoot/Jetpack");
		jetpack.Translate (0f, data.jetpackYOffset, 0f);
		jetpack.Rotate (data.jetpackXRotation, 0, 0f);
		StartCoroutine (ActivatePack());
		ActivateUI ();
	}
	IEnumerator ActivatePack ()
	{
		Transform uiRoot = HUDManager.instance.transform;
		GameObject screenshotscreen=uiRoot.Find("ScreenshotScreen").gameObject;
		
		float i = 0;
		while (screenshotscreen.activeSelf == false && i < 1)
		{
			i += Time.deltaTime / duration;
			if (!bGhost)
			{
				RaycastHit hit;
				Physics.Raycast (rocketPack.position, Vector3.down, out hit);
				Vector3 verticalForce =
					rocketPack.up + 
					Vector3.up * ascendInfluence * Mathf.Lerp (1f, -0.5f, Vector3.Distance(rocketPack.position, hit.point) / maxHeight);
				Vector3 trackForce = 
					-rocketPack.position;
					// With z removed, this points from the pack back toward the origin in x and y
					// only. It steers toward the track centre line without changing forward
					// motion.
					trackForce.z=0;
				Vector3 forwardForce = 
					trackForce.normalized * centerOnTrackInfluence + 
					Vector3.forward * progressForwardInfluence;
				Vector3 finalForce = verticalForce + forwardForce;
				// The direction is normalized, so only rocketForce and thrustCurve set the size of
				// the push.
				backRB.AddForce(finalForce.normalized * rocketForce * thrustCurve.Evaluate (i), ForceMode.Acceleration );
				if (backRB.velocity.magnitude > maxSpeed) {
					backRB.velocity=Vector3.ClampMagnitude(backRB.velocity,maxSpeed);
				}
			}
			yield return null;
		}

		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		for (int j = 0; j < particles.Length; j++)
		{
			particles[j].Stop ();
		}
		
		LensFlare[] flares = GetComponentsInChildren<LensFlare>();
		for (int j = 0; j < flares.Length; j++)
		{
			flares[j].enabled = false;
		}
		sound.Stop ();
	}
}
