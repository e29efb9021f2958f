/*
 * Rotates this UI element about Z to show the player vehicle's speed, mapping
 * baseVelocity..peakVelocity linearly onto needleMin..needleMax. Example: base 0, peak 50, min 90,
 * max -90 and speed 25 give 90 + 25 * (-180) / 50 = 0 degrees.
 */
using UnityEngine;

public class SpeedoNeedle : MonoBehaviour {

	public float baseVelocity = 0;
	public float peakVelocity = 0;
	public float needleMin = 0;
	public float needleMax = 0;
	private RectTransform imageRect;

	void Awake(){
		imageRect= GetComponent<RectTransform>();
	}

	void NormaliseNeedleAngle(){
		float angle = (needleMin) + ((GameManager.instance.playerVehicle.rBody.velocity.magnitude - baseVelocity)
			* ((needleMax-needleMin)) / (peakVelocity - baseVelocity));

		angle = Mathf.Clamp(angle, needleMax, needleMin);
		imageRect.localEulerAngles = new Vector3 (0, 0, angle);
	}

	void Update () {
		// Skipped on frames when no player vehicle exists.
		if (GameManager.instance.playerVehicle == null) return;
		NormaliseNeedleAngle ();
	}
}
