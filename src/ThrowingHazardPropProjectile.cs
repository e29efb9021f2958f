/*
 * A pooled projectile that points along its velocity. It returns to the pool after five seconds,
 * or on its first trigger contact with a layer in burstMask. On impact it shows a burst effect,
 * knocks back vehicles that couldn't survive the hit and breaks small destructibles.
 */
using UnityEngine;

public class ThrowingHazardPropProjectile : MonoBehaviour 
{
	public LayerMask burstMask;
	int vehicleLayer;
	int destructibleSmallLayer;

	public float hitForce;

	Rigidbody rBody;

	float startTime;
	float disablingTime;

	/// <summary>
	/// Set at runtime by the thrower; Update and OnTriggerEnter both release through it.
	/// </summary>
	[System.NonSerialized]
	public ObjectPool pool;

	void Awake()
	{
		vehicleLayer = LayerMask.NameToLayer("Vehicle");
		destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
		rBody = GetComponent<Rigidbody>();
	}

	void OnEnable()
	{
		// Reset on every enable so a reused object gets its full lifetime.
		startTime = Time.time;
	}
	
	void Update () 
	{
		transform.forward = rBody.velocity.normalized;

		if (Time.time - startTime > 5f)
		{
			pool.ReleaseObject(gameObject);
		}
	}

	void OnTriggerEnter(Collider col)
	{
		int colLayer = col.gameObject.layer;
		// OR-ing in the layer's bit leaves burstMask unchanged only when that bit is already set;
		// for example, layer 8 needs bit 256 in the mask.
		if (burstMask != (burstMask | (1 << colLayer))) {
			return;
		}

		if (colLayer == vehicleLayer)
		{
			Rigidbody otherRBody = col.GetComponentInParent<Rigidbody>();
			// Knockback is applied only when the vehicle hit could not survive the hit.
			if (!col.GetComponentInParent<Vehicle>().CouldSurviveHit())
				otherRBody.AddForce(rBody.velocity.normalized * hitForce, ForceMode.Impulse);
			Vector3 fxVelocity = otherRBody.velocity;
			// Exaggerates sideways motion and keeps the upward part at 5 or more: (2, -1, 10)
			// becomes (10, 5, 10).
			fxVelocity = new Vector3(fxVelocity.x * 5f, Mathf.Max(fxVelocity.y, 5f), fxVelocity.z);

			FXManager.instance.CreateFX(FXManager.FXType.SnowballBurst, transform.position, Quaternion.identity, fxVelocity);
		}
		else if (colLayer == destructibleSmallLayer)
		{
			DestructibleProp dprop = col.GetComponent<DestructibleProp>();
			if (dprop)
			{
				dprop.Destruct(GetComponent<Collider>(), false);
			}
			FXManager.instance.CreateFX(FXManager.FXType.SnowballBurst, transform.position, Quaternion.identity);
		}
		else
		{
			FXManager.instance.CreateFX(FXManager.FXType.SnowballBurst, transform.position, Quaternion.identity);
		}

		pool.ReleaseObject(gameObject);
	}
}
