/*
 * Blows up this object when a vehicle or hamster ball enters its trigger: it flashes the heartbeat
 * light, shows FX, hides the mesh, freezes the parent rigidbody and switches off traffic
 * colliders. Whether FX is active doubles as the has-exploded flag, which OnEnable clears.
 */
using UnityEngine;

public class ExplosionTrigger : MonoBehaviour
{
	public GameObject meshToHide;
	public Rigidbody rbody;
	public GameObject FX;
	public bool disableSelf;
	int vehicleLayer;
	int hamsterLayer;

	private void Awake()
	{
		vehicleLayer = LayerMask.NameToLayer("Vehicle");
		hamsterLayer = LayerMask.NameToLayer("HamsterBall");
		rbody = GetComponentInParent<Rigidbody>();
	}

	private void OnEnable()
	{
		FX.SetActive(false);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (FX.activeSelf)
		{
			return;
		}
		// A vehicle sets it off only when CouldSurviveHit returns true; otherwise the contact is
		// ignored here.
		if (other.gameObject.layer == vehicleLayer && other.GetComponentInParent<Vehicle>().CouldSurviveHit())
		{
			Explode();
			other.GetComponentInParent<Vehicle>().TakeHit();
		}
		else if (other.gameObject.layer == hamsterLayer)
		{
			Explode();
		}
	}

	public void Explode()
	{
		HeartBeatLightController.instance.Flash();
		FX.SetActive(true);
		meshToHide.SetActive(false);
		if (rbody)
		{
			rbody.isKinematic = true;
			rbody.detectCollisions = false;
		}

		VehicleTraffic vTraffic = GetComponentInParent<VehicleTraffic>();
		if (vTraffic)
		{
			vTraffic.colliderRoot.SetActive(false);
		}

		if (disableSelf)
		{
			gameObject.SetActive(false);
		}
	}
}
