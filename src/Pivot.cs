/*
 * Rotates this object from mouse or single-touch drags, a constant auto-spin, or a timed turn
 * toward target angles. OnMouseDrag sets rotSpeed, and Update adds GetInput's per-axis rotation to
 * the Euler angles and then damps rotSpeed toward zero. RotateTo and Rest override an axis until
 * it arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Pivot : MonoBehaviour {

	public float speed = 20f;
	public float maxSpeed = 300f;
	public float dampTime = 1f;

	public bool interactable;
	public bool horizontal;
	public bool vertical;
	public Vector2 autoSpeed;

	const float clickInterval = 0.07f;

	/// <summary>
	/// Index 0 is steered on X by vertical drags and index 1 on Y by horizontal drags, matching
	/// GetInput's component order.
	/// </summary>
	bool[] targetActive = new bool[2]; //horizontal and vertical

	Vector2 dir;
	Vector3 rotSpeed;
	Vector3 rotVelocity;
	bool dragging;
	bool paused;
	float clickTime;


	public Vector2 restAngle;
	Vector2 target;
	float targetSpeed;

	void Awake() {
		dir = new Vector2(Mathf.Sign(autoSpeed.x), Mathf.Sign(autoSpeed.y));
	}

	void OnEnable() {
		paused = false; //reset
	}

	void OnMouseDown() {
		if (!interactable || Input.touches.Length > 1) {
			return;
		}
		targetActive[0] = targetActive[1] = false;

		clickTime = Time.time;
	}

	void OnMouseUp() {
		if (Input.touches.Length > 1) {
			return;
		}
		// Only matters when auto-spin is set: a release within 0.07 s of the press pauses
		// rotation, and a slower release unpauses it.
		if (autoSpeed.sqrMagnitude > 0.0f) {
			paused = (Time.time - clickTime < clickInterval);
		}
	}

	void OnMouseDrag() {
		if (!interactable || Input.touches.Length > 1) {
			return; //let multitouch script handle it
		}
		paused = false;
		if (vertical) {
			rotSpeed.x = -Input.GetAxis("Mouse Y") * speed * Mathf.Deg2Rad;
			dir.x = Mathf.Sign(rotSpeed.x);
		}
		if (horizontal) {
			rotSpeed.y = -Input.GetAxis("Mouse X") * speed * Mathf.Deg2Rad;
			dir.y = Mathf.Sign(rotSpeed.y);
		}
		dragging = true;
	}

	public static float AbsMax(float a, float b) {
		return Mathf.Abs(a) > Mathf.Abs(b) ? a : b;
	}

	void Update() {
		if (paused) {
			return;
		}
		transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + GetInput());
		rotSpeed = Vector3.SmoothDamp(rotSpeed, Vector3.zero, ref rotVelocity, dampTime, maxSpeed);
		dragging = false;
	}

	Vector3 GetInput() {
		bool nodrag = dragging && Input.touchCount == 1;
		Vector2 v2;
		v2 = new Vector2();
		for (int i=0;i<2;i++) {
			if (targetActive[i]) {
				float d = target[i] - transform.localEulerAngles[i];
				// Takes the shortest way round: a target of 10 from a current angle of 350 gives d
				// = -340, corrected to +20.
				if (Mathf.Abs(d) > 180.0f) {
					d -= Mathf.Sign(d) * 360.0f;
				}

				if (Mathf.Abs(d) < 0.01f) {
					targetActive[i] = false;
				} else {
					v2[i] = d * targetSpeed * Time.deltaTime;
				}
			} else {
				// Without a target, whichever of drag speed and auto-spin has the larger magnitude
				// wins, except during a one-touch drag, where only the drag speed counts.
				v2[i] = nodrag ? rotSpeed[i] : AbsMax(rotSpeed[i], autoSpeed[i] * dir[i]);
			}
		}
		return v2;
	}

	public void RotateTo(Vector2 angles, float speed = 1.0f) {
		target = angles;
		targetActive[0] = targetActive[1] = true;
		targetSpeed = speed;
	}

	public void Rest() {
		RotateTo(restAngle, 5.0f);
	}
}
