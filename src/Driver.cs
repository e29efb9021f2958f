/*
 * Drives a ragdoll character seated in a vehicle, from riding through ejection until the body
 * comes to rest. While seated, the limb rigidbodies are kinematic and LateUpdate poses the body: a
 * car driver leans with the vehicle's yaw and pitch, and a bike rider gets animator blend values.
 * Eject makes the limbs dynamic, launches the chest and detaches the driver from the vehicle in
 * the next LateUpdate. After ejection, LateUpdate records distance and height into GameData,
 * applies tilt steering, corrects bodies that float or fall out of the world, and checks average
 * limb speed against restMag to end the run. Awake must cache the costume limbs before Start,
 * GameStarted or Eject use them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Driver : MonoBehaviour
{
	/// <summary>
	/// When this is assigned, CheckGameEnd calls it instead of doing the default end-of-run
	/// handling.
	/// </summary>
	public static Action onDriverRested;
	/// <summary>
	/// Called only when onDriverRested is null, just before rested is set and EndGame runs.
	/// </summary>
	public static Action onGhostRested;

	/// <summary>
	/// Raised by EndGame, and only for drivers that are not ghosts.
	/// </summary>
	public static event Action onStopRecordingGhost;

	public DriverInfo info;

	[NonSerialized]
	public Costume costume;

	public GameObject dizzyStars;

	public Transform dizzyStarsPos;

	/// <summary>
	/// Clamp in degrees on the body roll that UpdateCamera copies from vehicle yaw; at 30, yaw
	/// stays within 0..30 or 330..360.
	/// </summary>
	public float maxBodyLeanAngle = 30;
	/// <summary>
	/// Limit on average limb speed for the rest test, compared squared against mean sqrMagnitude,
	/// so 0.05 means a mean squared speed below 0.0025.
	/// </summary>
	public float restMag = 0.05f;
	/// <summary>
	/// Sideways force per unit of forward speed and tilt in RagdollSteer; the hamster-ball value
	/// applies to the ball's rigidbody instead.
	/// </summary>
	const float afterTouchForce = 40.0f;
	const float afterTouchForceHamsterBall = 0.5f;

	public float bodyPitchForce = 15.0f;
	public float ejectForce = 15.0f;
	public float bodyRollForce = 10000;
	float winceDuration = 0.25f;

	/// <summary>
	/// Bounds in seconds on the random interval between roll direction flips in RollAround.
	/// </summary>
	public float minRollDirectionDuration = 1f;
	public float maxRollDirectionDuration = 4f;

	[NonSerialized]
	public Vehicle myVehicle;

	[NonSerialized]
	public ArmIK leftArmIK;

	[NonSerialized]
	public ArmIK rightArmIK;

	[NonSerialized]
	public Rigidbody pelvis;

	[NonSerialized]
	public Rigidbody mainBody;

	[NonSerialized]
	public bool rested = false;

	[NonSerialized]
	public bool starsCreated = false;

	[NonSerialized]
	public bool cliffed = false;

	/// <summary>
	/// Added to the vehicle's last velocity and scaled by ejectForce to give the chest's launch
	/// velocity in Eject.
	/// </summary>
	public Vector3 ejectVector;

	Transform leftHand;
	Transform rightHand;

	/// <summary>
	/// Chest position captured in Awake and again in GameStarted; travelled distance is measured
	/// along z from here.
	/// </summary>
	Vector3 startingPosition;

	/// <summary>
	/// A value above -1 makes Start load this costume instead of the saved or replay costume.
	/// </summary>
	[NonSerialized]
	public int previewCostumeIndex = -1;

	bool ejected = false;

	[NonSerialized]
	public Rigidbody[] limbs;

	[NonSerialized]
	public DriverHead head;

	/// <summary>
	/// LateUpdate replaces a Wince expression once Time.time passes this value.
	/// </summary>
	float endWinceTime;

	/// <summary>
	/// Resting head pitch captured in Awake and used as the base for head pitch in UpdateCamera.
	/// </summary>
	float headPitchAngle;

	Vector3 startBodyAngle;

	/// <summary>
	/// Chest position at the moment of ejection, the baseline for thrown distance and height.
	/// </summary>
	Vector3 ejectedPosition;

	public bool wasRammed;

    Animator animator;

	/// <summary>
	/// Smoothed animator blend values that UpdateCamera moves toward their targets each frame.
	/// </summary>
	float currentRiderBlendValue;
	float currentRiderAirborneBlendValue;

	// Ghost control
	[NonSerialized]
	public bool isGhost = false;

	[NonSerialized]
	public bool bBigHead = false;

	/// <summary>
	/// Set by Eject so that detaching from the vehicle happens in LateUpdate rather than during the
	/// ejection call.
	/// </summary>
	bool unparentNextFrame;

	/// <summary>
	/// Distance from an earlier attempt, carried over when reviving so travelled distance keeps
	/// adding up.
	/// </summary>
	float startTravelledDistance;

	[NonSerialized]
	public Material silhouette = null;

	/// <summary>
	/// Frames that DelayCollision waits before limb collisions are turned back on after ejection.
	/// </summary>
	const int PHYSICS_DELAY_FRAMES = 1;

	private void OnEnable()
	{
		// These subscriptions are removed in OnDisable.
		StartScreen.onEasterEggHatched += BigHeadMode;
		Gamepad.OnDraranorSecretCodeCode += BigHeadMode;
		GameManager.onGameStarted += GameStarted;
		GameManager.onStartCutScene += CutsceneStarted;

		if( AudioManager.instance != null )
		{
			AudioManager.instance.SetClipArray( info.shortScreams, AudioManager.SoundType.ShortScream );
			AudioManager.instance.SetClipArray( info.screams, AudioManager.SoundType.PlayerScream );
			AudioManager.instance.SetClipArray( info.hurtSounds, AudioManager.SoundType.PlayerHurt );
		}
	}

	private void Awake()
	{
		// Limbs holds every rigidbody under the driver; SetPhysicsState, SetCollisionState and
		// IsBodyRested all work over this set.
		animator = GetComponent<Animator>();
		limbs = GetComponentsInChildren<Rigidbody>();
		myVehicle = GetComponentInParent<Vehicle>();
		costume = GetComponent<Costume>();

		head = costume.GetLimb( Costume.Limb.Head ).GetComponent<DriverHead>();
		mainBody = costume.GetLimb( Costume.Limb.Chest ).GetComponent<Rigidbody>();
		pelvis = costume.GetLimb( Costume.Limb.Pelvis ).GetComponent<Rigidbody>();
		leftHand = costume.GetLimb( Costume.Limb.HandLeft ).transform;
		rightHand = costume.GetLimb( Costume.Limb.HandRight ).transform;

		leftArmIK = costume.GetLimb( Costume.Limb.ArmLeftUpper ).GetComponent<ArmIK>();
		rightArmIK = costume.GetLimb( Costume.Limb.ArmRightUpper ).GetComponent<ArmIK>();

		dizzyStarsPos = head.transform.Find("DizzyStarsPos");
		// The seated pose is recorded here so UpdateCamera can rebuild it each frame.
		headPitchAngle = head.transform.localEulerAngles.x;
		startBodyAngle = mainBody.transform.localEulerAngles;
		startingPosition = mainBody.transform.position;

		bBigHead = false;
    }

	private void Start()
	{
		// Limbs start kinematic, without collisions or interpolation, and move with the vehicle's
		// velocity.
		SetPhysicsState( true, myVehicle.rBody.velocity, false, false );
		// A bike rider is posed by the vehicle's animator controller, so arm IK is off; an
		// Airborne value of -1 is the grounded end of the blend.
		if( myVehicle.isBike )
		{
			animator.runtimeAnimatorController = myVehicle.vehicleInfo.characterAnimController;
			animator.enabled = true;
			animator.SetTrigger( "Riding" );
			leftArmIK.enabled = rightArmIK.enabled = false;

			SetCollisionState( false );
			animator.SetFloat( "Airborne", -1f );
		}
		else
		{
			leftArmIK.enabled = rightArmIK.enabled = true;
		}

		// When not reviving, distance starts from zero.
		startTravelledDistance = GameManager.reviving ? GameData.travelledDistance : 0;

		if( AudioManager.instance != null )
		{
			AudioManager.instance.SetClipArray( info.shortScreams, AudioManager.SoundType.ShortScream );
			AudioManager.instance.SetClipArray( info.screams, AudioManager.SoundType.PlayerScream );
			AudioManager.instance.SetClipArray( info.hurtSounds, AudioManager.SoundType.PlayerHurt );
		}

		// The costume is loaded before the head shadow below, so the shadow copies the loaded head
		// mesh.
		if( previewCostumeIndex > -1 )
			LoadCostume( previewCostumeIndex );
		else
			LoadCostume();

		mainBody.transform.Find( "HeadShadow" ).GetComponent<MeshFilter>().mesh = head.GetComponent<MeshFilter>().mesh;

		// A silhouette material replaces the shared material on every mesh renderer under the
		// driver.
		if( silhouette != null )
		{
			MeshRenderer[] renderers = transform.GetComponentsInChildren<MeshRenderer>();
			foreach( MeshRenderer mr in renderers )
				mr.sharedMaterial = silhouette;
		}
	}

	private void OnDisable()
	{
		StartScreen.onEasterEggHatched -= BigHeadMode;
		Gamepad.OnDraranorSecretCodeCode -= BigHeadMode;
		GameManager.onGameStarted -= GameStarted;
		GameManager.onStartCutScene -= CutsceneStarted;
	}

	void CutsceneStarted()
	{
	}

	/// <summary>
	/// Resets the pelvis, chooses animator or arm IK by vehicle type and rebases startingPosition,
	/// so distance counts only from the start of the game.
	/// </summary>
	void GameStarted()
	{
		ChangeExpression( DriverHead.Expression.Shock );

		pelvis.transform.localPosition = Vector3.zero;
		pelvis.transform.localEulerAngles = Vector3.zero;

		if( myVehicle.isBike )
		{
			animator.enabled = true;
			animator.SetTrigger( "Riding" );
			leftArmIK.enabled = false;
			rightArmIK.enabled = false;

		}
		else
		{
			animator.enabled = false;
			leftArmIK.enabled = true;
			rightArmIK.enabled = true;
		}

		startingPosition = mainBody.transform.position;

		if( costume.objectTrail != ObjectTrail.Trail.None )
			ObjectTrail.instance.Init( costume.objectTrail );
	}

	public void BigHeadMode()
	{
		BigHeadMode( true );
	}

	/// <summary>
	/// Doubles the head's scale, sets a Shock face and sets bBigHead; the scream is skipped when
	/// playAudio is false.
	/// </summary>
	public void BigHeadMode( bool playAudio )
	{
		head.transform.localScale = new Vector3( 2, 2, 2 );

		if( playAudio )
			AudioManager.instance.PlaySoundEffect( AudioManager.SoundType.PlayerScream, false, false, null );

		ChangeExpression( DriverHead.Expression.Shock );

		bBigHead = true;
	}

	/// <summary>
	/// A ghost gets the ghost prefab as a custom costume. Any other driver takes the replay's
	/// costume when a replay is queued, otherwise the saved costume for its index, and copies the
	/// costume's crash effect.
	/// </summary>
	public void LoadCostume()
	{
		if( isGhost )
		{
			GameObject ghost = BrakesBundleManager.LoadCostumeGhostPrefabSync();
			costume.SetCustomCostume( Instantiate( ghost ) );
		}
		else
		{
			var id = !BrakesReplayManager.bReplayNext ? GameData.GetCostume( info.index ) : BrakesReplayManager.currentReplay.costumeID;
			costume.SetCostume( id );

			crashEffect = costume.crashEffect;
		}
	}

	public void LoadCostume( int costumeIndex )
	{
		costume.SetCostume( costumeIndex );
	}

	/// <summary>
	/// Applies the same settings to every limb; velocity is assigned before the kinematic flag is
	/// changed.
	/// </summary>
	public void SetPhysicsState( bool kinematic, Vector3 velocity, bool collision, bool interpolate = true )
	{
		foreach( Rigidbody part in limbs )
		{
			part.interpolation = interpolate ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None;
			part.detectCollisions = collision;
			part.velocity = velocity;
			part.isKinematic = kinematic;
		}
	}

	public void Eject( bool useEjectVector = true )
	{
		ejected = true;

		// Animator and IK are turned off so physics alone moves the limbs; the hands are set to
		// fixed side angles.
		animator.enabled = rightArmIK.enabled = leftArmIK.enabled = false;
		leftHand.localEulerAngles = new Vector3(0, 0, 90);
		rightHand.localEulerAngles = new Vector3(0, 0, 270);

		AudioManager.instance.PlaySoundEffect( AudioManager.SoundType.PlayerScream, true, true, head.gameObject.transform );

		unparentNextFrame = true;

		// A ghost's crash effect is skipped while a replay is being challenged.
		if( crashEffect != global::CrashEffect.Effect.None )
		{
			if( !isGhost || !BrakesReplayManager.ChallengingReplay() )
				CrashEffect.Activate( crashEffect );
		}

		// Limbs become dynamic with collisions off; a ghost's limbs start at rest instead of with
		// the vehicle's velocity.
		SetPhysicsState( false, !isGhost ? myVehicle.rBody.velocity : Vector3.zero, false );

		if( !isGhost )
		{
			// For example, ejectVector (0,1,1), last velocity (0,0,20) and ejectForce 15 give
			// (0,15,315) for a car; a bike uses 17.25 instead of 15.
			mainBody.velocity = useEjectVector ? (ejectVector + myVehicle.lastVelocity) * (!myVehicle.isBike ? ejectForce : ejectForce * 1.15f) : myVehicle.lastVelocity;
			mainBody.AddTorque( mainBody.transform.right * bodyPitchForce, ForceMode.Impulse );
		}

		ejectedPosition = mainBody.transform.position;

		// Only a launch that uses the eject vector turns off the windscreen collider.
		if( useEjectVector )
			if( myVehicle.windscreenCollider != null )
				myVehicle.windscreenCollider.SetActive(false);

		// Collisions come back after PHYSICS_DELAY_FRAMES frames via DelayCollision.
		StartCoroutine( DelayCollision() );
		ChangeExpression( DriverHead.Expression.Shock );
		// Reports a crash for each active section whose start z is below and end z is above the
		// ejection z, with the offset from that section's start.
		WorldBuilder.instance.ForEachActiveSection( ( section ) =>
		{
			Vector3 sectionStart = section.GetStartPoint().position;
			// Check section starts behind player
			if( sectionStart.z < ejectedPosition.z )
			{
				// Check section ends in front of player
				if( section.GetEndPoint().position.z > ejectedPosition.z )
				{
					Analytics.VehicleCrash( section.name, ejectedPosition - section.GetStartPoint().position );
				}
			}
		} );
	}

	IEnumerator DelayCollision()
	{
		for( int i = 0 ; i < PHYSICS_DELAY_FRAMES ; ++i )
			yield return null;

		SetCollisionState( true );
	}

	void SetCollisionState( bool state )
	{
		foreach( Rigidbody part in limbs )
		{
			part.detectCollisions = state;
		}
	}

	/// <summary>
	/// Detach, expression timeout, distance tracking and post-ejection checks all run here after
	/// physics for the frame.
	/// </summary>
	void LateUpdate()
	{
		if( unparentNextFrame )
		{
			transform.SetParent( null, true );
		}

		// After a wince the face becomes Relief if the dizzy stars exist, otherwise Shock.
		if( head.currentExpression == DriverHead.Expression.Wince && Time.time > endWinceTime )
			ChangeExpression( starsCreated ? DriverHead.Expression.Relief : DriverHead.Expression.Shock );

		if( !isGhost && !rested )
		{
			Vector3 pos = mainBody.transform.position;
			// For example, a carry-over of 40, a start z of 100 and a current z of 160 give a
			// travelled distance of 100.
			GameData.travelledDistance = startTravelledDistance + ( pos.z - startingPosition.z );

			if( ejected )
			{
				// Thrown height keeps the highest point above the ejection height seen so far.
				GameData.thrownDistance = pos.z - ejectedPosition.z;
				GameData.thrownHeight = Mathf.Max( GameData.thrownHeight, pos.y - ejectedPosition.y );

				RagdollSteer();
				CheckPositionErrors();

				CheckGameEnd();
			}
		}

		if( !ejected && CameraManager.instance != null )
			UpdateCamera();
	}

	/// <summary>
	/// Runs only after ejection and before rested is set.
	/// </summary>
	void CheckGameEnd()
	{
		if( IsBodyRested() )
		{
			if( onDriverRested != null )
				onDriverRested();
			else
			{
				if( onGhostRested != null )
					onGhostRested();

				rested = true;
				EndGame();
			}
		}
	}

	/// <summary>
	/// Adds the operation's result for each element; an empty array gives 0.
	/// </summary>
	float Sum<T>( T[] array, System.Func<T, float> operation )
	{
		float sum = 0;
		for( int i = 0 ; i < array.Length ; ++i )
			sum += operation( array[ i ] );

		return sum;
	}

	/// <summary>
	/// For example, ten limbs with squared speeds summing to 0.02 give an average of 0.002, which
	/// is under 0.0025, so the body counts as rested. With no limbs the average is NaN and the test
	/// is false.
	/// </summary>
	bool IsBodyRested()
	{
		float averageMag = Sum( limbs, ( limb ) => { return limb.velocity.sqrMagnitude; } ) / limbs.Length;
		return averageMag < restMag * restMag;
	}

	bool rollingLeft = false;
	float rollChangeTime = 0;

	/// <summary>
	/// Applies opposing yaw torque to pelvis and chest, switching direction at random intervals and
	/// playing a hurt sound with a wince on each switch.
	/// </summary>
	void RollAround()
	{
		float rollDir = rollingLeft ? bodyRollForce : -bodyRollForce;
		pelvis.AddTorque( pelvis.transform.up * rollDir, ForceMode.Force );
		mainBody.AddTorque( mainBody.transform.up * rollDir, ForceMode.Force );

		if( Time.time > rollChangeTime )
		{
			rollingLeft = !rollingLeft;

			// Play sound & expression
			AudioManager.instance.PlaySoundEffect( AudioManager.SoundType.PlayerHurt, true, true, head.transform );
			ChangeExpression( DriverHead.Expression.Wince );

			// This generates between min->max secs until next direct change 
			rollChangeTime = Time.time + UnityEngine.Random.Range( minRollDirectionDuration, maxRollDirectionDuration );
		}
	}

	public CrashEffect.Effect crashEffect;

	/// <summary>
	/// A constant yaw torque spins the chest every frame; tilt adds a sideways force scaled by
	/// forward speed, so a stopped body cannot be steered.
	/// </summary>
	void RagdollSteer()
	{
		mainBody.AddTorque( mainBody.transform.up * 100, ForceMode.Force );

		if( InputManager.tiltInput == 0 )
			return;

		// If the chest is inside a hamster ball, the force goes to the ball's rigidbody instead.
		HamsterBall ball = mainBody.GetComponentInParent<HamsterBall>();
		if( ball == null )
			mainBody.AddForce( mainBody.velocity.z * InputManager.tiltInput * afterTouchForce, 0, 0, ForceMode.Force );
		else
			ball.ballRB.AddForce( ball.ballRB.velocity.z * InputManager.tiltInput * afterTouchForceHamsterBall, 0, 0, ForceMode.Force );
	}

	public void ChangeExpression( DriverHead.Expression expression )
	{
		head.ChangeExpression( expression );
	}

	/// <summary>
	/// The dizzy stars are created only once. The game-over screen is queued only from the Crashed
	/// or Screenshot HUD screens.
	/// </summary>
	public void EndGame()
	{
		ShowDizzyStars();

		if( !isGhost )
		{
			if( Driver.onStopRecordingGhost != null )
				Driver.onStopRecordingGhost();
		}

		if( HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.Crashed ||
			HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.Screenshot )
			HUDManager.instance.ShowDelayedGameOverScreen();
	}

	void ShowDizzyStars()
	{
		if( starsCreated )
			return;

		var stars = Instantiate( dizzyStars, head.transform.position, Quaternion.identity ) as GameObject;
		stars.GetComponent<DizzyStars>().head = dizzyStarsPos;
		ChangeExpression( DriverHead.Expression.Relief );

		starsCreated = true;
	}

	/// <summary>
	/// Corrects the body after ejection: if it is more than 25 units above the ground it is pushed
	/// down, and if no ground is below it at all it is lifted and relaunched.
	/// </summary>
	void CheckPositionErrors()
	{
		RaycastHit hitDown = new RaycastHit();

		if( Physics.Raycast( mainBody.position, Vector3.down, out hitDown ) )
		{
			if( hitDown.distance > 25f )
				mainBody.AddForce( Vector3.down * 1000 );
		}
		// Nothing found 
		else
		{
			// Reposition pelvis above ground
			pelvis.transform.position += new Vector3( 0, 1.5f, 0 );
			// Relaunch velocity is (current pelvis x velocity, 5, 5) with collisions on.
			SetPhysicsState( false, new Vector3( pelvis.velocity.x, 5, 5 ), true ); 

			// For a costume with a crash effect, a fall with no ground below marks the body
			// rested, which stops further tracking.
			if( costume.crashEffect != global::CrashEffect.Effect.None )
				rested = true;
		}
	}

	/// <summary>
	/// Runs only before ejection and poses the seated driver. In cockpit view it holds a fixed
	/// pose; otherwise it blends a bike rider or leans a car driver.
	/// </summary>
	void UpdateCamera()
	{
		if( CameraManager.instance.cockpit )
		{
			if( myVehicle.isBike )
			{
				animator.SetFloat( "RiderPosition", 0f );
				animator.SetFloat( "Airborne", -1f );
			}
			else
				mainBody.transform.localEulerAngles = startBodyAngle;
		}
		else
		{
			if( myVehicle.isBike )
			{

				if( myVehicle.lastInputvalue < 0f )
				{
					// With Time.deltaTime 0.016, each step covers 16% of the remaining gap toward
					// the target, or 8% when easing back to 0 without input.
					currentRiderBlendValue = Mathf.Lerp( currentRiderBlendValue, -1.0f, Time.deltaTime * 10f );
				}
				else if( myVehicle.lastInputvalue > 0f )
				{
					currentRiderBlendValue = Mathf.Lerp( currentRiderBlendValue, 1.0f, Time.deltaTime * 10f );
				}
				else
				{
					currentRiderBlendValue = Mathf.Lerp( currentRiderBlendValue, 0f, Time.deltaTime * 5f );
				}

				animator.SetFloat( "RiderPosition", currentRiderBlendValue );

				if( myVehicle.airborne )
				{
					currentRiderAirborneBlendValue = Mathf.Lerp( currentRiderAirborneBlendValue, 1.0f, Time.deltaTime * 5f );
				}
				else
				{
					currentRiderAirborneBlendValue = Mathf.Lerp( currentRiderAirborneBlendValue, -1.0f, Time.deltaTime * 5f );
				}

				animator.SetFloat( "Airborne", currentRiderAirborneBlendValue );

			}
			else
			{
				// World yaw is clamped near zero: 45 becomes 30, 300 becomes 330 and 350 is kept,
				// with maxBodyLeanAngle at 30.
				float yAngle = myVehicle.rBody.transform.eulerAngles.y;

				if( yAngle < 180 )
				{
					if( yAngle > maxBodyLeanAngle )
						yAngle = maxBodyLeanAngle;
				}
				else
				{
					if( yAngle < 360 - maxBodyLeanAngle )
						yAngle = 360 - maxBodyLeanAngle;
				}

				// The chest is moved onto its parent's transform, then given the earlier local x
				// and y angles with the clamped yaw as its z roll, and put back at its earlier
				// local position.
				Vector3 tempPos = mainBody.transform.localPosition;
				Quaternion tempRot = mainBody.transform.localRotation;

				Vector3 parentPos = mainBody.transform.parent.position;
				Quaternion parentRot = mainBody.transform.parent.rotation;

				mainBody.transform.rotation = parentRot;
				mainBody.transform.position = parentPos;

				mainBody.transform.localEulerAngles = new Vector3( tempRot.eulerAngles.x, tempRot.eulerAngles.y, yAngle );

				mainBody.transform.localPosition = tempPos;

				mainBody.transform.localEulerAngles = new Vector3( mainBody.transform.localEulerAngles.x, mainBody.transform.localEulerAngles.y, yAngle );

				if( GameManager.gameStarted )
				{
					float xAngle = myVehicle.rBody.transform.eulerAngles.x;
					// Vehicle pitch below the rest pitch adds to it; otherwise the rest pitch is
					// used, so with a rest pitch of 10, a pitch of 5 gives 15 and 350 gives 10.
					head.transform.localEulerAngles = new Vector3( xAngle < headPitchAngle ? xAngle + headPitchAngle : headPitchAngle, mainBody.transform.localEulerAngles.y, yAngle );
				}
			}
		}
	}

	/// <summary>
	/// Sets the crash effect by enum name and shows its icon; Enum.Parse throws on an unknown name.
	/// It activates now only if requested and no dizzy stars exist yet.
	/// </summary>
	public void AddCrashEffect( string passedEffect, bool activateNow )
	{
		crashEffect = ( CrashEffect.Effect )Enum.Parse( typeof( CrashEffect.Effect ), passedEffect );
		CommonScreen.instance.EnableCrashEffectIcon( crashEffect );

		if( activateNow && !starsCreated )
			CrashEffect.Activate( crashEffect );
	}
}
