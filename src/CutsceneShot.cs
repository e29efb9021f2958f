/*
 * Serializable data classes that describe a cutscene for Cutscene.ShotSequence. Each shot names
 * its set and camera, its duration, animation and timed events, with lists of timed sounds and
 * particle effects. The NonSerialized played, musicPlayed and vehicleMoved flags are runtime
 * state, so they are not saved by Unity.
 */
using UnityEngine;
using System;

[Serializable]
public class CutsceneShotSoundFX
{
	public float timeToPlay;
	public AudioManager.SoundType sound;
	[NonSerialized]
	public bool played;

	public bool spatial;
	public bool attach;
	public bool attachToPlayer;
	/// <summary>
	/// Used as the parent or position for the sound; replaced by the driver's head when
	/// attachToPlayer is set.
	/// </summary>
	public Transform location;
}

[Serializable]
public class CutsceneShotParticleFX
{
	public float timeToPlay;
	public FXManager.FXType effect;
	[NonSerialized]
	public bool played;

	public bool alignWithXForm;
	public Transform xForm;
}

[Serializable]
public class CutsceneShot {

	public GameObject set;
	/// <summary>
	/// Seconds the shot lasts; the timers startMusicTime, startMoveTime, expressionTime and
	/// timeToPlay count from the shot's start.
	/// </summary>
	public float duration = 1f;
	/// <summary>
	/// Left empty, no animation is started for this shot.
	/// </summary>
	public string driverAnimatorState = string.Empty;
	public AudioSource engineSource;
	public bool attachedToDriverPosition;
	public bool attachedToDriverHead;
	public bool setExpression;
	public float expressionTime;
	public DriverHead.Expression expression;
	public bool useDriverAnimator;
	public bool startMusic;
	[NonSerialized]
	public bool musicPlayed;
	public float startMusicTime;

	public Transform cameraXForm;

	public bool moveVehicle;
	[NonSerialized]
	public bool vehicleMoved;
	public float startMoveTime;
	public Transform moveVehicleXForm;
	public float movedStartVelocity = 26f;

    public CutsceneShotSoundFX[] sounds;
    public CutsceneShotParticleFX[] effects;
}
