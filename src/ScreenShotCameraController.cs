/*
 * Orbits a camera for a screenshot preview. The Pivot child holds pitch, yaw and roll, while the
 * Camera child sits behind it at a local offset and uses its own local rotation for panning. Each
 * frame, Update takes input from one source: the gamepad stick, the mouse in the editor, or touch
 * on devices, where a two-finger pinch overrides a one-finger drag. It then pulls the camera
 * forward if a raycast behind the pivot hits something. Input is ignored while ScreenshotScreen is
 * in share state, and every enable resets angles, pan and field of view.
 */
using UnityEngine;

public class ScreenShotCameraController : MonoBehaviour {

	public GameObject[] disableOnStartObjects;

	Transform xForm;
	/// <summary>
	/// Static so other code can reach the camera transform; it is set in Awake and never cleared
	/// here.
	/// </summary>
	public static Transform camXForm;
	Camera cam;
	public float minFOV = 25;
	public float maxFOV = 90;

	float defaultFov;

	float pitch;
	float yaw;
	float roll;
	bool dragGesture;
	public float rotationSpeed = 1;
	Vector2 lastDragVector;
	Vector3 camPanEuler = Vector3.zero;
	Vector2 lastMPos;

	public float cameraZOffset = 8;
	public float cameraZCollisionBuffer = 1;

	public float cameraYCollisionBuffer = 0.25f;

	public LayerMask collisionMask;

	bool pinchGesture;
	Vector2 startPinchVector;
	float startPinchVectorMag;
	Vector2 lastPinchCenter;
	float startRoll;
	float startFOV;

	/// <summary>
	/// Minimum gap in screen pixels between the two touches before a pinch can start; it is
	/// compared squared to avoid a square root.
	/// </summary>
	const float rotGestureWidth = 25;
	
	Vector3 currentOffset;
	RaycastHit hit;

    void Awake() {
		xForm = transform.Find("Pivot");
		cam = xForm.Find("Camera").GetComponent<Camera>();
		defaultFov = cam.fieldOfView;
		camXForm = cam.transform;
		currentOffset = new Vector3(0,cameraYCollisionBuffer,-cameraZOffset);
		camXForm.localPosition = currentOffset;
	}
	void Start() {
		foreach (GameObject g in disableOnStartObjects) {
			g.SetActive(false);
		}
		// The object deactivates itself after Start, so it begins hidden, and each later
		// activation runs OnEnable to reset the camera.
		gameObject.SetActive(false);
	}


	void OnEnable() {
		ResetCamera();
	}

	void UpdatePinchGesture() {
		if (Input.touchCount < 2) {
			pinchGesture = false;
			return;
		}		
		if (!pinchGesture) {
			// start
			if (!ScreenshotScreen.instance.InputInsidePreviewRect(Input.GetTouch(0).position) || 
				!ScreenshotScreen.instance.InputInsidePreviewRect(Input.GetTouch(1).position)) {
				return;
			}
			var pinchVec = Input.GetTouch(1).position-Input.GetTouch(0).position;
			if (pinchVec.sqrMagnitude <= rotGestureWidth * rotGestureWidth) {
				return;
			}
			pinchGesture = true;
			startPinchVector = pinchVec;
			startPinchVectorMag = startPinchVector.magnitude;
			lastPinchCenter = Input.GetTouch(0).position + startPinchVector * 0.5f;
			startRoll = roll;
			startFOV = cam.fieldOfView;
		} else {
			//ongoing
			var newPinchVector = Input.GetTouch(1).position-Input.GetTouch(0).position;
			var newPinchVectorMag = newPinchVector.magnitude;

			// Vector2.Angle returns only 0 to 180, so the sign of the cross product's z picks the
			// roll direction.
			float rollChange = Vector2.Angle(startPinchVector, newPinchVector);

			var pinchCenter = Input.GetTouch(0).position + newPinchVector * 0.5f;

			Vector3 cross = Vector3.Cross(startPinchVector,newPinchVector);
			roll = startRoll - Mathf.Sign(cross.z) * rollChange;
			// Wraps roll into -180..180, for example 190 becomes -170.
			if (roll > 180) {
				roll -= 360;
			} else if (roll < -180) {
				roll +=360;
			}
			xForm.rotation = Quaternion.Euler(pitch,yaw,roll);
			// FOV scales inversely with finger spread: starting at 60 with fingers 200 px apart,
			// spreading to 400 px gives 30, which is then clamped to minFOV..maxFOV.
			cam.fieldOfView = Mathf.Clamp(startFOV * startPinchVectorMag / newPinchVectorMag, minFOV, maxFOV);

			var fov = cam.fieldOfView;
			var screenRect = ScreenshotScreen.instance.GetPreviewRect();
			var diffCenter = (pinchCenter-lastPinchCenter);
			// Moving the pinch center pans by that movement's share of the preview rect times the
			// FOV, limited to 40 percent of the FOV each way.
			camPanEuler += new Vector3(fov * diffCenter.y/screenRect.height,-fov * diffCenter.x/screenRect.width,0);
			camPanEuler.x = Mathf.Clamp(camPanEuler.x,-0.4f*fov,0.4f*fov);
			camPanEuler.y = Mathf.Clamp(camPanEuler.y,-0.4f*fov,0.4f*fov);
			camXForm.localEulerAngles = camPanEuler;
			
			lastPinchCenter = pinchCenter;			
			
			var phase = Input.GetTouch(0).phase;
			var phase2 = Input.GetTouch(1).phase;
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled || phase2 == TouchPhase.Ended || phase2 == TouchPhase.Canceled) {
				pinchGesture = false;
			}
		}
	}

	void UpdateDragGesture() {
		//drag
		if (Input.touchCount <= 0) {
			dragGesture = false;
			return;
		}
		var phase = Input.GetTouch(0).phase;
		if (!dragGesture) {
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) {
				return;
			}
			if (!ScreenshotScreen.instance.InputInsidePreviewRect(Input.GetTouch(0).position)) {
				return;
			}
			dragGesture = true;
			lastDragVector = Input.GetTouch(0).position;
		} else {
			var screenRect = ScreenshotScreen.instance.GetPreviewRect();
			var touchDrag = Input.GetTouch(0).position;
			
			var dragVect = touchDrag - lastDragVector;
			dragVect.x /= screenRect.width;
			dragVect.y /= screenRect.height;
			
			lastDragVector = touchDrag;
			
			// The normalized drag is rotated by the current roll before it is applied, so screen
			// swipes map onto yaw and pitch in the rolled view.
			float rollRad = roll * Mathf.Deg2Rad;
			float ss = Mathf.Sin(rollRad);
			float cs = Mathf.Cos(rollRad);
			
			var f = new Vector2(dragVect.x * cs - dragVect.y *ss, dragVect.x * ss + dragVect.y * cs);
			
			// A swipe across the full preview width at rotationSpeed 1 turns yaw 180 degrees; yaw
			// wraps into 0..360, while pitch is clamped to ±90.
			yaw += f.x * rotationSpeed * 180f;
			pitch -= f.y * rotationSpeed * 180f;
			
			yaw = Mathf.Repeat (yaw, 360);
			pitch = Mathf.Clamp (pitch, -90, 90);

			xForm.rotation = Quaternion.Euler(pitch,yaw,roll);
			
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) {
				dragGesture = false;
			}
		}

	}

	void UpdateJoystickInput() {
		var screenRect = ScreenshotScreen.instance.GetPreviewRect();
		// Stick input is scaled by 5 and ignored below magnitude 0.25, which is 0.05 on the raw
		// axes combined.
		var swipeFactor = new Vector2(Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_X),Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_Y)) * 5;
		if (swipeFactor.magnitude < 0.25f) {
			return;
		}
		swipeFactor.x /= screenRect.width;
		swipeFactor.y /= screenRect.height;
		
		
		float rollRad = roll * Mathf.Deg2Rad;
		float ss = Mathf.Sin(rollRad);
		float cs = Mathf.Cos(rollRad);
		
		var f = new Vector2(swipeFactor.x * cs - swipeFactor.y *ss, swipeFactor.x * ss + swipeFactor.y * cs);
		
		yaw += f.x * rotationSpeed * 180f;
		pitch -= f.y * rotationSpeed * 180f;
		
		yaw = Mathf.Repeat (yaw, 360);
		pitch = Mathf.Clamp (pitch, -90, 90);
		
		xForm.rotation = Quaternion.Euler(pitch,yaw,roll);	
	}
	
	void UpdateMouseInput() {
		var screenRect = ScreenshotScreen.instance.GetPreviewRect();
			
		// The delta is taken, and lastMPos updated, before the button check, so pressing a button
		// after moving causes no jump.
		Vector2 swipeFactor = ((lastMPos -(Vector2)Input.mousePosition) * 1);
		
		lastMPos = Input.mousePosition;

		if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1)) {
			return;
		}
		
		if (swipeFactor.magnitude < 0.25f) {
			return;
		}
		swipeFactor.x /= screenRect.width;
		swipeFactor.y /= screenRect.height;
		
		
		float rollRad = roll * Mathf.Deg2Rad;
		float ss = Mathf.Sin(rollRad);
		float cs = Mathf.Cos(rollRad);
		
		var f = new Vector2(swipeFactor.x * cs - swipeFactor.y *ss, swipeFactor.x * ss + swipeFactor.y * cs);
		
		yaw += f.x * rotationSpeed * 180f;
		pitch -= f.y * rotationSpeed * 180f;
		
		yaw = Mathf.Repeat (yaw, 360);
		pitch = Mathf.Clamp (pitch, -90, 90);
		
		xForm.rotation = Quaternion.Euler(pitch,yaw,roll);	
	}

	void Update() {
		if (ScreenshotScreen.shareState) {
			return;
		}
		if (Gamepad.UsingGamepad()) {
			UpdateJoystickInput();
		} else if (Application.isEditor) {
            UpdateMouseInput();
		} else {	
			UpdatePinchGesture();
			// An active pinch cancels any one-finger drag and also skips the collision test for
			// this frame.
			if (pinchGesture) {
				dragGesture = false;
				return;
			}
			UpdateDragGesture();
		}
		// collision
		CollisionTest();

	}

	void CollisionTest() {
		currentOffset.y = cameraYCollisionBuffer;
		if (Physics.Raycast(xForm.position, -xForm.forward,out hit,cameraZOffset,collisionMask)) {
			// A hit stops the camera cameraZCollisionBuffer short of it: with an offset of 8 and a
			// buffer of 1, a hit at distance 5 puts the camera at z = -4.
			currentOffset.z = -(hit.distance - cameraZCollisionBuffer);
		} else {
			currentOffset.z = -cameraZOffset;
		}
		camXForm.localPosition = currentOffset;
	}
	
	
	void ResetCamera() {
		pinchGesture = false;
		dragGesture = false;
		pitch = 0;
		yaw = 0;
		roll = 0;
		camPanEuler = Vector3.zero;
		xForm.rotation = Quaternion.identity;
		camXForm.localRotation = Quaternion.identity;
		cam.fieldOfView = defaultFov;
	}
}
