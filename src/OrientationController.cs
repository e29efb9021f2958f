/*
 * Repositions and reconfigures this camera for portrait or landscape. The orientation is derived
 * from whether the screen is wider than it is tall. Only when that differs from the last applied
 * value does the camera copy the matching anchor's position and rotation, field of view, and, if
 * enabled, near clip plane and orthographic size. LateUpdate rechecks every frame, rereading the
 * screen size when it changed or when forceUpdate is on.
 */
using UnityEngine;

public class OrientationController : MonoBehaviour {
	
	Camera myCamera;
	public bool forceUpdate;
	public bool isOrthographic;
	public float portraitFOV;
	public float landscapeFOV;
	
	public bool useClipValues;
	public float portraitNearClip = 0.3f;
	public float portraitOrthoSize = 25f;
	
	public float landscapeNearClip = 0.3f;
	public float landscapeOrthoSize = 25f;
	
	public Transform portraitXForm;
	public Transform landscapeXForm;
	
	Transform xForm;
	Vector2 screenResolution;
	public ScreenOrientation orientation;
	 
	/// <summary>
	/// Starts as AutoRotation, which Awake's forced check replaces with Landscape or Portrait, so
	/// the first check always applies a layout.
	/// </summary>
	ScreenOrientation lastOrientation = ScreenOrientation.AutoRotation;
	
	void Awake() {
		xForm = transform;
		myCamera = GetComponent<Camera>();
		screenResolution = new Vector2(Screen.width,Screen.height);
		CheckOrientation(true);
	}

	void CheckOrientation(bool forceCheck) {
		if (forceCheck || screenResolution.x != Screen.width || screenResolution.y != Screen.height) {
 			screenResolution = new Vector2(Screen.width,Screen.height);
			// A square screen, for example 1080 by 1080, counts as portrait.
			if (screenResolution.x > screenResolution.y) {
				orientation = ScreenOrientation.Landscape;
			} else {
				orientation = ScreenOrientation.Portrait;
			}
		}
		if (orientation!=lastOrientation) {
			switch (orientation) {
				case ScreenOrientation.Landscape:
					xForm.position = landscapeXForm.position;
					xForm.rotation = landscapeXForm.rotation;
					myCamera.fieldOfView = landscapeFOV;
					if (useClipValues) {
						myCamera.nearClipPlane = landscapeNearClip;
					}
					if (isOrthographic) {
						myCamera.orthographicSize = landscapeOrthoSize;	
					}																		
					break;
				case ScreenOrientation.Portrait:
					xForm.position = portraitXForm.position;
					xForm.rotation = portraitXForm.rotation;
					myCamera.fieldOfView = portraitFOV;
					if (useClipValues) {
						myCamera.nearClipPlane = portraitNearClip;
					}
					if (isOrthographic) {
						myCamera.orthographicSize = portraitOrthoSize;	
					}					
					break;
			}
			lastOrientation = orientation;
		}
	}
	void LateUpdate() {
		CheckOrientation(forceUpdate);
	}
}
