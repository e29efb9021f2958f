/*
 * Wobbles this object's local position with Perlin noise sampled along time, replacing local y
 * and/or local x with a value between about 0 and the scale each frame.
 */
using UnityEngine;

public class CameraNoise : MonoBehaviour {

	private Transform xForm;

	public float heightScale = 1.0f;
	public float widthScale  = 1.0f;
	public float yfrequency = 1.0f;
    public float xfrequency = 1.0f;

	public bool verticalNoise = true;
   public bool horizontalNoise;

	void  Awake (){
		xForm = transform;
	}

	void  Update (){
		// Frequency scales the time sample, so higher values wobble faster.
		float baseHeight = heightScale * Mathf.PerlinNoise(Time.time*yfrequency, 0);
		float baseWidth = widthScale * Mathf.PerlinNoise (Time.time * xfrequency, 0);

      Vector3 temp = xForm.localPosition;

      if (verticalNoise)
      {
         temp.y = baseHeight;
      }

      if (horizontalNoise)
      {
         temp.x = baseWidth;
      }

      xForm.localPosition = temp;
	}
}
