/*
 * Plays the intro cutscene when GameManager raises its start event. The ShotSequence coroutine
 * steps through shots in order. Per shot, it sets up the set, engine audio, animation and
 * attachments, then runs a per-frame timeline of sounds, effects, the vehicle launch, the music
 * handover and the driver's expression. Listeners learn of the start, each camera change through
 * activeCameraXForm, and the end. The cutscene can be skipped by touch release or gamepad, but
 * only after one has already finished, and during replays.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;

public class Cutscene : MonoBehaviour {

	public static Cutscene instance;

	/// <summary>
	/// Static events, so subscribers outside the scene need no reference to this object.
	/// </summary>
	public static event Action onCutSceneStarted;
	public static event Action onCutSceneEnded;
	public static event Action onCameraChanged;

	public CutsceneShot[] shots;

	public GameObject frontendCamera;
	public bool test;
	bool testing;

	public AudioClip engineSound;
	public AudioSource engineSource;
	[NonSerialized]
	public AudioSource music;

	Animator driverAnimator;
	Transform driverPosition;
	public static Transform activeCameraXForm;

	void OnEnable()
	{
		instance = this;
		GameManager.onStartCutScene += StartCustScene;

		if (GameManager.instance != null)
		{
			// Copies the player's running clip and engine source so that shot-specific engine
			// sources can mimic its pitch and volume.
			engineSound = GameManager.instance.playerVehicle.runningClip;
			engineSource = GameManager.instance.playerVehicle.engineSoundSource;
		}
	}

	void Start()
    {
		music = transform.Find("Music").GetComponent<AudioSource>();
        if (AudioManager.instance.musicEnabled)
        {
            music.Play();
        }
		bSkipped = false;
	}

	void OnDisable()
	{
		GameManager.onStartCutScene -= StartCustScene;
	}

	float timeIntroStarted;
	bool checkForSkip;

	/// <summary>
	/// Hides the frontend camera, enables the driver's Animator for scripted states, starts the
	/// shot coroutine and arms skip checking.
	/// </summary>
	void StartCustScene()
	{
		Fader.instance.FadeIn(0.25f);
		if (onCutSceneStarted != null)
		{
			onCutSceneStarted();
		}

		frontendCamera.SetActive(false);

		driverAnimator = GameManager.instance.playerVehicle.myDriver.GetComponent<Animator>();
		driverAnimator.enabled = true;

		playerVehicle = GameManager.instance.playerVehicle;
		StartCoroutine(ShotSequence());
		timeIntroStarted = Time.time;
		checkForSkip = true;
	}

    float currentShotTime;
    Vehicle playerVehicle;

	/// <summary>
	/// Fires each sound once, when the shot's clock passes its timeToPlay; the played flag stops it
	/// from firing again on later frames.
	/// </summary>
	void EvaluateSounds(CutsceneShot shot)
	{
		for (int i = 0; i < shot.sounds.Length; i++)
		{
			if (currentShotTime >= shot.sounds[i].timeToPlay && !shot.sounds[i].played)
			{
				if (shot.sounds[i].attachToPlayer)
				{
					// Redirects the location to the driver's head before playing, which overwrites
					// the location stored on the shot.
					shot.sounds[i].location = playerVehicle.myDriver.head.transform;
				}

				AudioManager.instance.PlaySoundEffect(shot.sounds[i].sound, shot.sounds[i].spatial, shot.sounds[i].attach, shot.sounds[i].location != null ? shot.sounds[i].location : null);
				shot.sounds[i].played = true;
			}
		}
	}

	void EvaluateEffects(CutsceneShot shot)
	{
		for (int i = 0; i < shot.effects.Length; i++)
		{
			if (currentShotTime >= shot.effects[i].timeToPlay && !shot.effects[i].played)
			{
				FXManager.instance.CreateFX(shot.effects[i].effect, shot.effects[i].xForm.position, shot.effects[i].alignWithXForm ? shot.effects[i].xForm.rotation : Quaternion.identity);
				shot.effects[i].played = true;
			}
		}
	}

	/// <summary>
	/// Shots run back to back; each one's clock starts at zero and the loop yields one frame at a
	/// time until duration is reached, so every timed event checks against currentShotTime.
	/// </summary>
	IEnumerator ShotSequence()
	{
		if (music != null)
		{
			music.time = 0f;
		}

		for (int i = 0; i < shots.Length; i++)
		{
			if (i > 0)
			{
				// Only the previous shot's set is hidden here; CutsceneOver hides the last one.
				shots[i - 1].set.SetActive(false);
			}

			if (shots[i].engineSource != null)
			{
				shots[i].engineSource.clip = engineSound;
				shots[i].engineSource.pitch = engineSource.pitch;
				shots[i].engineSource.volume = GameManager.instance.playerVehicle.runningVolume;
				shots[i].engineSource.loop = true;
			}

			// A non-empty state is either played on the driver's Animator from time zero or fired
			// as a trigger on the set's own Animator.
			if (shots[i].driverAnimatorState != string.Empty)
			{
				if (shots[i].useDriverAnimator)
				{
					driverAnimator.Play(shots[i].driverAnimatorState, 0, 0f);
				}
                else
                {
                    shots[i].set.GetComponent<Animator>().SetTrigger(shots[i].driverAnimatorState);
                }
			}

			if (shots[i].attachedToDriverPosition)
			{
				shots[i].set.transform.parent = driverPosition;
				shots[i].set.transform.localEulerAngles = Vector3.zero;
				shots[i].set.transform.localPosition = Vector3.zero;
			}

			if (shots[i].attachedToDriverHead)
			{
				shots[i].set.transform.parent = GameManager.instance.playerVehicle.myDriver.head.transform;
				shots[i].set.transform.localPosition = Vector3.zero;
			}

			shots[i].set.SetActive(true);

			// Published before the shot's timeline starts, so listeners switch cameras at the
			// start of the shot.
			activeCameraXForm = shots[i].cameraXForm;
			if (onCameraChanged != null)
			{
				onCameraChanged();
			}

			currentShotTime = 0f;
			while (currentShotTime < shots[i].duration)
			{
				currentShotTime += Time.deltaTime;

				if (shots[i].sounds.Length > 0)
				{
					EvaluateSounds(shots[i]);
				}

				if (shots[i].effects.Length > 0)
				{
					EvaluateEffects(shots[i]);
				}

				// Launches the vehicle once: it is moved to the shot's transform, leaves attract
				// mode and gets startVelocity along its forward axis.
				if (shots[i].moveVehicle && !shots[i].vehicleMoved && currentShotTime >= shots[i].startMoveTime)
				{
					playerVehicle.MoveVehicle(shots[i].moveVehicleXForm.position, shots[i].moveVehicleXForm.rotation);
					playerVehicle.attractMode = false;
					playerVehicle.rBody.velocity = playerVehicle.transform.forward * playerVehicle.startVelocity;
					shots[i].vehicleMoved = true;
				}

				// Hands the music over to AudioManager at the local track's current time so
				// playback continues without restarting, then hides the local source.
				if (shots[i].startMusic && !shots[i].musicPlayed && currentShotTime >= shots[i].startMusicTime)
				{
					if (music != null)
					{
						AudioManager.instance.StartMusic(music.time);
                        music.gameObject.SetActive(false);
                    }
					else
					{
						AudioManager.instance.StartMusic(0f);
					}
					shots[i].musicPlayed = true;
				}

				// There is no once-only flag here: ChangeExpression is called on every frame after
				// expressionTime until the shot ends.
				if (shots[i].setExpression && currentShotTime >= shots[i].expressionTime)
				{
					GameManager.instance.playerVehicle.myDriver.ChangeExpression(shots[i].expression);
                }

				yield return null;
			}
		}
		
		CutsceneOver();
	}

	/// <summary>
	/// In test mode it only restores the frontend camera; otherwise it raises onCutSceneEnded,
	/// turns off the driver Animator except on bikes, and sets the Shock expression.
	/// </summary>
	void CutsceneOver()
	{
		if (onCutSceneEnded != null && !testing)
		{
			onCutSceneEnded();
		}
		// Once this key exists in PlayerPrefs, later runs of the cutscene can be skipped.
		PlayerPrefs.SetInt("CutsceneSkippable", 1);

		if (testing)
		{
			shots[shots.Length - 1].set.SetActive(false);
			frontendCamera.SetActive(true);
		}
		else
		{
			shots[shots.Length - 1].set.SetActive(false);
			if (!GameManager.instance.playerVehicle.isBike)
			{
				driverAnimator.enabled = false;
			}
			if (GameManager.instance != null)
			{
				GameManager.instance.playerVehicle.myDriver.ChangeExpression(DriverHead.Expression.Shock);
			}
		}
	}

	void Skip()
	{
		// Has no effect until a cutscene has finished at least once on this device; it then hides
		// every set and ends the cutscene at once with music from the start.
		if (PlayerPrefs.HasKey("CutsceneSkippable") && Time.time - timeIntroStarted > 0)
		{
			for (int i = 0; i < shots.Length; i++)
			{
				shots[i].set.SetActive(false);
			}
			CutsceneOver();
			AudioManager.instance.StartMusic(0f);
		}
	}

	private bool bSkipped = false;
	void Update()
	{
        // Replays always bypass the cutscene and call Skip every frame.
        if (BrakesReplayManager.ChallengingReplay() || BrakesReplayManager.PlayingReplay())
        {
            Skip();
        }

		if (checkForSkip)
		{
			// A touch arms the skip, and Skip fires on the first frame with no touches after it,
			// that is, on release.
			if(!bSkipped && Input.touches.Length > 0)
			{
				bSkipped = true;
			}
			else if (bSkipped && Input.touches.Length <= 0)
				{
					Skip();
				}

			if (Gamepad.GetButtonDown(Gamepad.Button.ACTION) || Gamepad.GetButtonDown(Gamepad.Button.BACK))
			{
				Debug.Log("dbg--Cutscene--Escape==" + Gamepad.Button.BACK + "--ACTION--" + Gamepad.Button.ACTION);
				Skip();
			}
		}

		// Ticking test in the inspector runs the sequence once in testing mode, which stops
		// onCutSceneEnded from being raised.
		if (test)
		{
            testing = true;
			test = false;

			frontendCamera.SetActive(false);
			StartCoroutine(ShotSequence());
		}
	}
}
