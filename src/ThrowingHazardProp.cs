/*
 * Turns toward the player's vehicle each frame. When the vehicle is in range, near the facing
 * direction and in clear sight, it throws a pooled projectile at a point ahead of the vehicle's
 * motion. After a crash the target switches to the driver's body. Each projectile is given the
 * pool so it can return itself.
 */
using UnityEngine;

public class ThrowingHazardProp : MonoBehaviour
{
	public float throwRange;
	/// <summary>
	/// A throw happens only when the target is within this many degrees of forward, so the prop
	/// must turn to face it first.
	/// </summary>
	private float throwAngleMax = 50f;
	public float throwForce;
	public float throwRate;
	private float lastThrow;
	public LayerMask throwObstructionMask;
	public float playerPredictionScale;
	private Vector3 playerPredictionPoint;

	public float facingSpeed;

	Transform xForm;
	Transform fxRoot;
	private Transform throwPoint;

	private ObjectPool pool;

	Quaternion startRotation;
	Vehicle vehicle;
	Transform targetXForm;
	int patrolIndex;

	private bool vehicleCrashed;

	void Awake()
	{
		xForm = transform;
		fxRoot = xForm.Find("FX");
		startRotation = xForm.rotation;
		throwPoint = xForm.Find("ThrowPoint");
		pool = GetComponent<ObjectPool>();
	}

	/// <summary>
	/// Without a GameManager the vehicle stays unset and Update does nothing. The start rotation is
	/// restored because LookAt turns the prop over time.
	/// </summary>
	void OnEnable()
	{
		if (!GameManager.instance)
			return;

		vehicle = GameManager.instance.playerVehicle;
		targetXForm = vehicle.comXForm;

		xForm.rotation = startRotation;
		fxRoot.gameObject.SetActive(true);
	}

	private void Update()
	{
		// While disabled, the FX child is hidden and nothing turns or throws.
		bool disabled = (!vehicle || !GameManager.gameStarted || (xForm.position.z < -1800f));
		fxRoot.gameObject.SetActive(!disabled);
		if (disabled)
			return;

		// Latches so the target swaps to the driver's body only once.
		if (vehicle.crashed && !vehicleCrashed)
		{
			targetXForm = vehicle.myDriver.mainBody.transform;
			vehicleCrashed = true;
		}

		float dist = Vector3.Distance(xForm.position, targetXForm.position);
		if (dist < throwRange)
		{
			LookAt(targetXForm.position);

			Vector3 vecToShootingPoint = xForm.forward;
			Vector3 vecToTarget = (targetXForm.position - xForm.position).normalized;

			if (Vector3.Angle(vecToShootingPoint, vecToTarget) > throwAngleMax)
			{
				return;
			}

			Vector3 dir = !vehicleCrashed ? vehicle.rBody.velocity : vehicle.myDriver.mainBody.velocity;
			// Leads the target by its velocity, scaled by playerPredictionScale and by the share
			// of range, then lifts the aim point by up to 3 units. Example: speed 20, scale 0.5,
			// distance 15 of range 30 aims 5 units ahead and 1.5 up.
			playerPredictionPoint = targetXForm.position + (dir.normalized * (dir.magnitude * playerPredictionScale * (dist / throwRange)));
			playerPredictionPoint.y += Mathf.Lerp(0f, 3f, dist / throwRange);

			RaycastHit hitInfo;
			// Line of sight is tested to the target itself, not to the predicted point, and
			// triggers are ignored.
			if (Physics.Linecast(throwPoint.position, targetXForm.position, out hitInfo, throwObstructionMask, QueryTriggerInteraction.Ignore))
			{
				return;
			}

			// lastThrow starts at 0, so the first throw waits until Time.time passes throwRate.
			if (Time.time - lastThrow > throwRate)
			{
				GameObject obj = pool.GetObject(0);
				obj.SetActive(true);

				// Assigned after SetActive; the projectile's OnEnable doesn't use the pool.
				obj.GetComponent<ThrowingHazardPropProjectile>().pool = pool;

				obj.transform.position = throwPoint.position;
				obj.transform.rotation = throwPoint.rotation;

				obj.GetComponent<Rigidbody>().velocity = (playerPredictionPoint - throwPoint.position).normalized * throwForce;

				lastThrow = Time.time;
			}
		}
	}
 
	/// <summary>
	/// Turns only around the vertical axis, by at most facingSpeed degrees per second; for example,
	/// 90 at 0.02 seconds a frame is 1.8 degrees.
	/// </summary>
	private void LookAt(Vector3 point)
	{
		Vector3 forw = xForm.forward;
		Vector3 destDirVector = (point - xForm.position).normalized;
		forw.y = destDirVector.y = 0f;
		Vector3 look = Vector3.RotateTowards(forw, destDirVector, facingSpeed * Mathf.Deg2Rad * Time.deltaTime, 1f);
		xForm.rotation = Quaternion.LookRotation(look);
	}
}
