/*
 * Keeps this object parented at zero local offset and rotation to whichever camera is active: the
 * gameplay camera on game start or a camera change, the cutscene camera, or the screenshot camera.
 * It subscribes in Awake and unsubscribes in OnDestroy, so it still follows camera changes while
 * disabled.
 */
using UnityEngine;

public class EnvSystemCameraController : MonoBehaviour
{
	Transform xForm;

	void Awake()
	{
		xForm = transform;
		Cutscene.onCameraChanged += UpdateCutsceneCameraParent;
		GameManager.onGameStarted += UpdateGameCameraParent;
		GameManager.onScreenShotToggled += UpdateScreenshotCameraParent;
		CameraManager.onCameraChanged += UpdateGameCameraParent;
	}

	private void OnDestroy()
	{
		Cutscene.onCameraChanged -= UpdateCutsceneCameraParent;
		GameManager.onGameStarted -= UpdateGameCameraParent;
		GameManager.onScreenShotToggled -= UpdateScreenshotCameraParent;
		CameraManager.onCameraChanged -= UpdateGameCameraParent;
	}

	void UpdateGameCameraParent()
	{
		xForm.parent = CameraManager.instance.activeCameraTransform;
		xForm.localPosition = Vector3.zero;
		xForm.localEulerAngles = Vector3.zero;
	}

	void UpdateCutsceneCameraParent()
	{
		xForm.parent = Cutscene.activeCameraXForm;
		xForm.localPosition = Vector3.zero;
		xForm.localEulerAngles = Vector3.zero;
	}

	void UpdateScreenshotCameraParent()
	{
		// When screenshot mode is off, the toggle returns the object to the gameplay camera.
		if( GameManager.instance.screenshotMode )
		{
			xForm.parent = ScreenShotCameraController.camXForm;
			xForm.localPosition = Vector3.zero;
			xForm.localEulerAngles = Vector3.zero;
		}
		else
		{
			UpdateGameCameraParent();
		}
	}
}
