/*
 * Tilts this transform about its local X axis from the right stick's vertical axis, or from
 * vertical mouse drags that start inside dragRect, and eases drag speed back to zero after
 * release. The tilt is accumulated in rotationY, clamped between -maximumTilt and -minimumTilt,
 * and applied on top of the rotation captured in Start. As in the horizontal pivot, speed is
 * zeroed during multi-touch and for one frame after it ends.
 */
using UnityEngine;

public class VerticalPivot : MonoBehaviour {

	public GameObject blockingObject;

	public bool useLerping = true;
	public float initAngle;
	public float cameraTopLimit;
	public float cameraBottomLimit;
	public float thresholdTop;
	public float thresholdBottom;
	public float moveSpeed;
	public float rotationSpeed;
	public float lerpSpeed;

	public float minimumTilt = -30f;
	public float maximumTilt = 30f;
	
	float holdTimer;
	float yaxis;
	float speed;
	float rotationY;
	Quaternion originalRotation;
	int lastTouch;
	Transform xForm;
	public RectTransform dragRect;
	Canvas canvas;

	void Awake() {
		xForm = transform;
		canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
	}
	void OnEnable() {
		xForm.localEulerAngles = new Vector3(initAngle,0,0);
	}
	void Start() {
		// Start runs after the first OnEnable, so this baseline already includes initAngle.
		originalRotation = xForm.localRotation;
	}
	void Update() {

		if (blockingObject!=null && blockingObject.activeSelf) {
			return;
		}
		if (Mathf.Abs(Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_Y))>0.2f) {
			rotationY += Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_Y) * -rotationSpeed * 0.8f;
			rotationY = ClampAngle(rotationY, -maximumTilt, -minimumTilt);
			// With the default tilts, the clamp keeps rotationY between -30 and 30 degrees from
			// the baseline.
			var xQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);
			xForm.localRotation = originalRotation * xQuaternion;
		}
		
		if (Input.touchCount < 2 && lastTouch < 2) {
			
			rotationY += speed * -rotationSpeed * 0.8f;
			rotationY = ClampAngle(rotationY, -maximumTilt, -minimumTilt);
			var xQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);
			xForm.localRotation = originalRotation * xQuaternion;
			
			if (Input.touchCount==0) {
				lastTouch = 0;
			}

			if (Input.GetMouseButton(0)) {
				if (!dragRect.GetScreenRect(canvas).Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y))) {
					return;
				}
				holdTimer++;
			}
			if (Input.GetMouseButton(0) && holdTimer>3) {
				yaxis = -Input.GetAxis("Mouse Y");
				speed = yaxis;
			} else if (useLerping) {
				float lerp = Time.deltaTime * lerpSpeed;
				speed = Mathf.Lerp(speed,0,lerp);
			} else {
				speed = 0;
			}
			if (Input.GetMouseButtonUp(0)) {
				holdTimer = 0;
			}
		} else {
			lastTouch = Input.touchCount;
			speed = 0;
		}
		
	}
	
	/// <summary>
	/// Moves an angle beyond ±360 by one turn, then clamps it: 370 with limits -30..30 becomes 10
	/// and stays 10.
	/// </summary>
	static float ClampAngle (float angle, float min, float max) {
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}
}
