/*
 * Scales a quad to fill an orthographic camera's view. The height is twice the orthographic size
 * and the width is that times the screen's width/height ratio. For size 5 at 1920x1080, the scale
 * is about 17.78 by 10. It is rescaled on enable, when the orientation changes, and whenever the
 * camera size changes.
 */
using UnityEngine;

public class OrthoGraphicQuadScale : MonoBehaviour {

	public Camera myCamera;
	private float lastOrthosSize;

    void OnEnable()
    {
        UpdateScale();
        GameManager.onOrientationChanged += UpdateScale;
    }

    void OnDisable()
    {
        GameManager.onOrientationChanged -= UpdateScale;
    }

	void UpdateScale(){
		float screenHeigh = Screen.width;
		float screenWidth = Screen.height;
		float screenRatio = screenHeigh / screenWidth;

		float newOSize = myCamera.orthographicSize * 2;
		float newY = newOSize * screenRatio;

		transform.localScale = new Vector3(newY,newOSize,1); 

		lastOrthosSize = myCamera.orthographicSize;
	}

	void LateUpdate () {
		// Catches size changes that raise no event, by comparing against the size stored in the
		// last UpdateScale.
		if(lastOrthosSize != myCamera.orthographicSize){
			UpdateScale();
		}
	}
}
