/*
 * Sets this object's local Z angle each frame from the radian angle of the vector between the
 * first two touches, scaled by rotationScale.
 */
using UnityEngine;

public class TwistRotate : MonoBehaviour {
	Transform xForm;
	Vector2 v2;
	public float rotationScale = 1;
	void Awake() {
		xForm = transform;
	}
	void Update() {
		v2 = Input.GetTouch(0).position - Input.GetTouch(1).position;
		float angleZ = Mathf.Atan2(v2.y,v2.x);
		xForm.localEulerAngles = new Vector3(0,0,angleZ * rotationScale);
	}
}
