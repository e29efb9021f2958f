/*
 * Serializable bundle pairing an effect type with a material, sound, transform and particle tint.
 */
using UnityEngine;
using System;

[Serializable]
public class EffectsSet
{
	public FXManager.FXType effect;
	public Material material;
	public AudioManager.SoundType sound;
	public Transform location;
	public bool useTransformRotation;
	public Color particleTint = Color.white;
}
