/*
 * Plays an impact sound and may spawn an effect for each collision, both driven by relative speed.
 */
using UnityEngine;

public class CollisionSound : MonoBehaviour {

	private AudioSource source;
	public FXManager.FXType fx;
	public float lowPitchRange = 0.5f;
	public float highPitchRange = 1.0f;
	public float velToVol = 0.2f;
	public float impactFXMag = 1f;

	void Awake() {

		source = GetComponent<AudioSource>();

	}
	
	void OnCollisionEnter (Collision coll) {

		//create the effect
		Vector3 impact = coll.relativeVelocity;
		if(impact.magnitude > impactFXMag)
			FXManager.instance.CreateFX(fx, coll.contacts[0].point, Quaternion.identity);

		//modify the sound and play it
		source.pitch = Random.Range(lowPitchRange, highPitchRange);
		// Volume is speed times velToVol, so at the default 0.2 a hit at 3 units a second plays at
		// 0.6.
		float vol = coll.relativeVelocity.magnitude * velToVol;
		source.volume = vol;
		source.Play();

	}
}
