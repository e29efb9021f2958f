/*
 * Holds one HSV recoloring rule: inclusive hue, saturation and value ranges that a color must fall
 * within, plus a multiply-then-add change for each component. The resulting hue wraps into 0..1,
 * while saturation and value are left unclamped.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "VertexFilterSettings")]
public class VertexFilterSettings : ScriptableObject {
	[Header("Input Values")]
	[Range(0f,1f)] public float hueMin = 0.145f;
	[Range(0f,1f)] public float hueMax = 0.249f;
	[Range(0f,1f)] public float satMin = 0.6999999f;
	[Range(0f,1f)] public float satMax = 1;
	[Range(0f,1f)] public float valMin = 0.1725f;
	[Range(0f,1f)] public float valMax = 0.718f;
	
	[Header("Output Values")]
	public float hueMul = 1;
	public float hueAdd = 0;
	public float satMul = 1;
	public float satAdd = 0;
	public float valMul = 1;
	public float valAdd = 0;
	
	/// <summary>
	/// Because each minimum must not exceed its maximum, a hue range cannot span the wrap from 1 to
	/// 0.
	/// </summary>
	public bool Matches (float hue, float sat, float val) {
		return 
			hue >= hueMin &&
			hue <= hueMax &&
			sat >= satMin &&
			sat <= satMax &&
			val >= valMin &&
			val <= valMax;
	}
	
	public void ApplyHSV (ref float hue, ref float sat, ref float val) {
		// For example, hue 0.9 with hueAdd 0.2 gives 1.1, which wraps to 0.1.
		hue = Mathf.Repeat (hue * hueMul + hueAdd, 1f);
		sat = sat * satMul + satAdd;
		val = val * valMul + valAdd;
	}
	
	/// <summary>
	/// Makes the same change as ApplyHSV but returns RGB and skips the range test.
	/// </summary>
	public Color ApplyModifier (float hue, float sat, float val) {
		return Color.HSVToRGB(Mathf.Repeat(hue * hueMul + hueAdd, 1f), sat * satMul + satAdd, val * valMul + valAdd);
	}	
}
