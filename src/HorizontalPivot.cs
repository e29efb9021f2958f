/*
 * Spins this transform about its local Y axis from the right stick, or from horizontal mouse drags
 * that start inside dragRect. After the drag ends, speed eases toward zero each frame so the spin
 * coasts to a stop. Nothing moves while blockingObject is active. Speed is zeroed while two or
 * more touches are down and for one frame after they drop.
 */
using UnityEngine;

public class HorizontalPivot : MonoBehaviour {

	public GameObject blockingObject;
	public float rotationSpeed;
	public float initAngle;
	public bool useLerping = true;
	public float lerpSpeed;

	float speed;
	float holdTimer;
	float xAxis;
	int lastTouch;
	Transform xForm;
	public RectTransform dragRect;
	Canvas canvas;

	void Awake() {
		xForm = transform;
		canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
	}
	void OnEnable() {
		xForm.localEulerAngles = new Vector3(0,initAngle,0);
	}
	void Update() {
		if (blockingObject!=null && blockingObject.activeSelf) {
			return;
		}

		if (Mathf.Abs(Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_X))>0.2f) {
			xForm.Rotate(0,Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_X)*rotationSpeed,0);
		}
		if (Input.touchCount < 2 && lastTouch < 2) {
			xForm.Rotate(0,speed*rotationSpeed,0);
			if (Input.touchCount==0) {
				lastTouch = 0;
			}
			if (Input.GetMouseButton(0)) {
				// Mouse Y is flipped to measure from the top of the screen before it is tested
				// against dragRect's screen rect.
				if (!dragRect.GetScreenRect(canvas).Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y))) {
					return;
				}
				// holdTimer counts held frames, and a drag only drives speed after more than
				// three, so brief clicks do not spin the object.
				holdTimer++;
			}
			if (Input.GetMouseButton(0)  && holdTimer>3) {
				holdTimer++;
				xAxis = Input.GetAxis("Mouse X");
				speed = xAxis;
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
}
