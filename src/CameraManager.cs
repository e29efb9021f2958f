/*
 * Drives the player's cameras: a smoothed chase camera on this object, a cockpit camera and a
 * crash camera. Vehicle and GameManager events switch between them through CrashedState,
 * CliffedState and ScreenshotModeState, while ChangeView handles the player's cockpit toggle and
 * saves it in PlayerPrefs. Each LateUpdate runs CheckState to pick the Grounded or Airborne
 * settings entry and ease the follow distance, then sets camera rendering and shadow distance by
 * HUD screen, then moves the chase camera behind currentTarget. activeCamera and
 * activeCameraTransform hold the camera chosen by the last switch, and the switch methods raise
 * onCameraChanged.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class CameraManager : MonoBehaviour
{
   /// <summary>
   /// Set in Awake, so the last CameraManager to wake is the one used; CrashCam reads xForm through
   /// it as a fallback position.
   /// </summary>
   public static CameraManager instance;

   /// <summary>
   /// Not serialized, so other code must assign it before Start, which dereferences it to find the
   /// COM and the driver head.
   /// </summary>
   [System.NonSerialized] public Vehicle myVehicle;
   public GameObject crashCam;
   public GameObject cockpitCam;
  
   /// <summary>
   /// Components on cockpitCam, switched off when a crash forces the view out of cockpit.
   /// </summary>
   Lookat cockpitLookat;
   DynamicFOV cockpitDynamicFOV;

   /// <summary>
   /// When set, the chase camera's yaw is pinned to 0 instead of following the target's heading.
   /// </summary>
   public bool vrcam;
   /// <summary>
   /// Current view choice; ChangeView mirrors it to the CockpitView PlayerPref.
   /// </summary>
   public bool cockpit;

	public Transform xForm;
	public Transform target;
   public Transform crashedTarget;
   public Transform cockpitPosition;
   /// <summary>
   /// Authored local position of target, captured in Start; CheckOrientation offsets from it so
   /// repeated orientation changes don't accumulate.
   /// </summary>
   Vector3 startLocalTargetPosition;

   /// <summary>
   /// Only y is set, from landscapeTargetHeightOffset in Awake; a value of 1 raises the look target
   /// one unit in landscape.
   /// </summary>
   Vector3 landscapeOffsetVector;
   public float landscapeTargetHeightOffset = 1;

   public GameObject myCameraGO;
   /// <summary>
   /// One entry per CameraState. CheckState finds the entry matching the current state, and
   /// LateUpdate reads height, damping and horizontal rate from it; distance, height and FOV are
   /// picked by screen orientation.
   /// </summary>
   [System.Serializable]
   public class CameraSettings
    {
      public CameraState state = CameraState.Grounded;
      [Header("Landscape Settings")]
      public bool doTrack;
      public float landscapeDistance = 4;
      public float landscapeHeight = 2;
      public float heightDamping = 3.0f;
      public float rotationDamping = 3.0f;
      public float horizontalRate = 0.5f;
      public float landscapeFOV = 65;

      [Header("Portrait Settings")]
      public float portraitDistance = 5;
      public float portraitHeight = 1;
      public float portraitFOV = 65;

   }

public CameraSettings[] stateSettings;

   /// <summary>
   /// How fast distanceLerp climbs to 1 after a state change; at 1 it takes about one second.
   /// </summary>
   public float distanceLerpRate = 1;
   public float xPositionMax = 100;
   private int currentStateIndex;

   public Transform skyCameraXForm;

   public enum CameraState
   {
      None,
      Grounded,
      Airborne,
      Crashed,
      CliffZone,
      Replay
   };

   /// <summary>
   /// lastState lags currentState by one CheckState call, so a change can be detected and the
   /// distance blend restarted.
   /// </summary>
   CameraState currentState = CameraState.Grounded;
   CameraState lastState = CameraState.Grounded;

   /// <summary>
   /// Current follow distance, eased toward the state's distance by CheckState every frame.
   /// </summary>
   float distance = 15;
   float height = 5;
   float heightDamping = 3.0f;
   float rotationDamping = 3.0f;
   float horizontalRate = 0.5f;
   /// <summary>
   /// Blend factor from 0 to 1, reset to 0 on each state change.
   /// </summary>
   float distanceLerp;

   public Transform activeCameraTransform;
   Transform vehicleCOM;

   CameraNoise mainCamNoise;

   Camera drivingCamera;
   public Camera activeCamera;
   Camera cockpitCamera;
   Camera crashCamera;

   public static event Action onCameraChanged;

   void Awake()
   {
      xForm = transform;

      activeCameraTransform = xForm;

      instance = this;

      myCameraGO = GetComponentInChildren<Camera>().gameObject;

      drivingCamera = myCameraGO.GetComponent<Camera>();
      activeCamera = drivingCamera;

      mainCamNoise = GetComponentInChildren<CameraNoise>();
      
      cockpitLookat = cockpitCam.GetComponent<Lookat>();
      cockpitDynamicFOV = cockpitCam.GetComponent<DynamicFOV>();

      // CrashCamZone keeps this flag in a static field, which keeps its value across scene loads,
      // so it is cleared here.
      CrashCamZone.inCrashCamZone = false;

      landscapeOffsetVector.y = landscapeTargetHeightOffset;

   }

   void OnEnable ()
   {
      Vehicle.onVehicleCrashed += CrashedState;
      Vehicle.onVehicleCliffed += CliffedState;
      GameManager.onOrientationChanged += CheckOrientation;
      GameManager.onScreenShotToggled += ScreenshotModeState;
   }

   void OnDisable ()
   {
      Vehicle.onVehicleCrashed -= CrashedState;
      Vehicle.onVehicleCliffed -= CliffedState;
      GameManager.onOrientationChanged -= CheckOrientation;
      GameManager.onScreenShotToggled -= ScreenshotModeState;
   }

   /// <summary>
   /// Ignored once the cliff camera has taken over. In screenshot mode only the state is recorded,
   /// so leaving screenshot mode can replay this switch; otherwise it hides the chase camera,
   /// leaves cockpit view and makes the crash camera live.
   /// </summary>
   void CrashedState ()
   {
      if (currentState == CameraState.CliffZone)
      {
         return;
      }

      currentState = CameraState.Crashed;

      if (screenshotMode)
      {
         return;
      }

      myCameraGO.SetActive(false);

      // Shown again because cockpit view hides the driver head.
      myVehicle.myDriver.head.gameObject.SetActive(true);

      if (cockpit)
      {
         cockpit = false;
         cockpitCam.SetActive (false);
         cockpitLookat.enabled = false;
         cockpitDynamicFOV.enabled = false;
         myVehicle.ShowWindScreen(true);
      }

      crashCam.SetActive(true);

      activeCameraTransform = crashCam.transform;

      activeCamera = crashCamera;

      if (onCameraChanged != null)
      {
         onCameraChanged();
      }
   }

   /// <summary>
   /// Skipped while a crash effect is set; otherwise forces the chase camera back on and turns off
   /// the crash and cockpit cameras, so LateUpdate then only turns the chase camera toward target.
   /// </summary>
   void CliffedState ()
   {
      if (GameManager.instance.currentCrashEffect != CrashEffect.Effect.None)
      {
         return;
      }

      currentState = CameraState.CliffZone;

      cockpit = false;
      myCameraGO.gameObject.SetActive(true);

      activeCameraTransform = xForm;
      activeCamera = drivingCamera;

      crashCam.SetActive(false);
      cockpitCam.SetActive(false);
      myVehicle.myDriver.head.gameObject.SetActive(true);
      myVehicle.ShowWindScreen(true);

      if (onCameraChanged != null)
      {
         onCameraChanged();
      }
   }

   bool screenshotMode;

   void ScreenshotModeState ()
   {
      screenshotMode = !screenshotMode;

      // Entering screenshot mode turns every managed camera off and shows the driver head and
      // windscreen; leaving it reapplies the camera the current state calls for.
      if (GameManager.instance.screenshotMode)
      {
        myCameraGO.SetActive(false);
        crashCam.SetActive(false);
        cockpitCam.SetActive(false);
        myVehicle.myDriver.head.gameObject.SetActive(true);
        myVehicle.ShowWindScreen(true);
      }
      else
      {
         if (currentState == CameraState.Crashed)
         {
            CrashedState();
            return;
         }

         if (currentState == CameraState.CliffZone)
         {
            CliffedState();
            return;
         }

         ChangeView(cockpit);
      }
   }

   /// <summary>
   /// Builds currentTarget as a child of target at zero offset, so the chase camera follows target
   /// until TransitionCurrentTarget blends it toward the COM. It detaches the crash camera from the
   /// rig so it moves on its own, and parents the cockpit camera to cockpitPosition at zero offset.
   /// </summary>
   void Start()
	{

	 	vehicleCOM = myVehicle.transform.Find("Body/COM");
      currentTarget = new GameObject().transform;
      currentTarget.name = "CurrentCameraTarget";
      currentTarget.parent = target;
      currentTarget.localPosition = Vector3.zero;
      currentTarget.localEulerAngles = Vector3.zero;

      crashedTarget = myVehicle.myDriver.head.transform;
      crashCam.GetComponent<CrashCam>().target = crashedTarget;
      crashCam.transform.parent = null;
      crashCamera = crashCam.GetComponent<Camera>();

      cockpitCam.GetComponent<Lookat>().target = crashedTarget;
      cockpitCam.transform.parent = cockpitPosition;
      cockpitCam.transform.localPosition = Vector3.zero;
      cockpitCam.transform.localEulerAngles = Vector3.zero;
      cockpitCamera = cockpitCam.GetComponent<Camera>();

      
      startLocalTargetPosition = target.localPosition;

      // The first run stores 0 and leaves the driving camera from Awake active; later runs restore
      // the saved view.
      if (!PlayerPrefs.HasKey("CockpitView"))
      {
         PlayerPrefs.SetInt("CockpitView", 0);
      }

      else
      {
         cockpit = (PlayerPrefs.GetInt("CockpitView") == 1);
         ChangeView(cockpit);
      }

      CheckOrientation();

      // Unity treats a 0 entry as the camera's far clip plane, so only the three named layers are
      // culled early; objects on Shadows, for example, are dropped past 125 units.
      float[] distances = new float[32]; // an array the size of Unity's total layers

      int destructibleLayerIndex = LayerMask.NameToLayer("Destructible");
      int destructibleSmallLayerIndex = LayerMask.NameToLayer("DestructibleSmall");
      int shadowLayerLayerIndex = LayerMask.NameToLayer("Shadows");
      
      distances[destructibleLayerIndex] = 300;
      distances[destructibleSmallLayerIndex] = 200;
      distances[shadowLayerLayerIndex] = 125;

      
      drivingCamera.layerCullDistances = distances;
      cockpitCamera.layerCullDistances = distances;
      crashCamera.layerCullDistances = distances;

      if (onCameraChanged != null)
      {
         onCameraChanged();
      }

   }

   /// <summary>
   /// Landscape-left raises target by landscapeOffsetVector; any other orientation restores the
   /// authored position.
   /// </summary>
   void CheckOrientation ()
   {
      if (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft)
      {
         target.localPosition = startLocalTargetPosition + landscapeOffsetVector;
      }

      else
      {
         target.localPosition = startLocalTargetPosition;
      }
   }
   
    /// <summary>
    /// Linear search that falls back to entry 0 when no settings entry matches the state.
    /// </summary>
    int GetStateIndex ()
   {
      for (int i = 0; i < stateSettings.Length; i ++)
      {
         if (stateSettings[i].state == currentState)
         {
            return i;
         }
      }

      return 0;
   }

   public void SetState (CameraState state)
   {
      currentState = state;
      CheckState ();
   }

   /// <summary>
   /// Crashed, CliffZone and Replay are left untouched here, so only SetState or the switch methods
   /// move the camera out of them.
   /// </summary>
   void CheckState ()
   {  
      if (currentState == CameraState.Crashed || currentState == CameraState.CliffZone || currentState == CameraState.Replay)
      {
         return;
      }

      if (BrakesReplayManager.PlayingReplay())
      {
         currentState = CameraState.Replay;
         CrashedState();
         return;
      }
       

      // Camera noise is turned off in the air and back on when grounded.
      if (myVehicle.airborne)
      {
         currentState = CameraState.Airborne;

         mainCamNoise.enabled = false;
      }

      else
      {
         currentState = CameraState.Grounded;

         mainCamNoise.enabled = true;
      }

       if (lastState != currentState)
      {
         currentStateIndex = GetStateIndex();

         lastState = currentState;

         distanceLerp = 0;
      }

      // With distanceLerpRate 1 at 60 fps, distanceLerp grows by about 0.017 per frame. The Lerp
      // below applies it as t to an already moved distance, so the approach speeds up and distance
      // lands on the state's value once t reaches 1, about a second after the change.
      if (distanceLerp < 1)
      {
         distanceLerp += Time.deltaTime * distanceLerpRate;
      }

      else
      {
         distanceLerp = 1;
      }

      // Any orientation other than Portrait uses the landscape values.
      if (GameManager.instance.orientation == ScreenOrientation.Portrait)
      {
         drivingCamera.fieldOfView = stateSettings[currentStateIndex].portraitFOV;
         distance = Mathf.Lerp(distance, stateSettings[currentStateIndex].portraitDistance, distanceLerp);
      }

      else
      {
         drivingCamera.fieldOfView = stateSettings[currentStateIndex].landscapeFOV;
         distance = Mathf.Lerp(distance, stateSettings[currentStateIndex].landscapeDistance, distanceLerp);
      }
   }

   /// <summary>
   /// Flips the view and returns the new cockpit flag.
   /// </summary>
   public bool ToggleView ()
   {
      if (cockpit)
      {
         ChangeView(false);
      }

      else
      {
         ChangeView(true);
      }

      return cockpit;
   }

   /// <summary>
   /// Cockpit view hides the driver head and windscreen, and the chase view shows them; both
   /// branches save the choice and raise onCameraChanged.
   /// </summary>
   public void ChangeView (bool inCockpit)
   {
      if (inCockpit)
      {
         cockpit = true;
         myCameraGO.gameObject.SetActive(false);
         cockpitCam.SetActive(true);

         activeCameraTransform = cockpitCam.transform;
         activeCamera = cockpitCamera;

         myVehicle.myDriver.head.gameObject.SetActive(false);
         myVehicle.ShowWindScreen(false);

         PlayerPrefs.SetInt("CockpitView", 1);

         if (onCameraChanged != null)
         {
            onCameraChanged();
         }
      }

      else
      {
         //Cockpit is off, normal view
         cockpit = false;
         myCameraGO.gameObject.SetActive(true);

         activeCameraTransform = xForm;
         activeCamera = drivingCamera;

         cockpitCam.SetActive(false);
         myVehicle.myDriver.head.gameObject.SetActive(true);
         myVehicle.ShowWindScreen (true);

         PlayerPrefs.SetInt("CockpitView", 0);

         if (onCameraChanged != null)
         {
            onCameraChanged();
         }
      }
   }

   /// <summary>
   /// When FlipCarTrigger.inRoll changes, starts a blend of currentTarget over transitionDuration
   /// between target's pose and the COM's, then holds the end pose. A new blend can only start
   /// after the current one finishes.
   /// </summary>
   void TransitionCurrentTarget()
   {
      if (FlipCarTrigger.inRoll && !targetIsCOM && !transitioning)
      {
         transitioning = true;
         targetIsCOM = true;
         transitionLerp = 0;

      }

      if (!FlipCarTrigger.inRoll && targetIsCOM && !transitioning)
      {
         transitioning = true;
         targetIsCOM = false;
         transitionLerp = 0;
      }

      if (transitioning)
      {
         // Reparented to the COM's parent so the COM's local pose can be copied straight in.
         currentTarget.parent = vehicleCOM.parent;

         transitionLerp += Time.deltaTime;

         // 0.3 s into the default 0.75 s blend gives percent 0.4; values past 1 are clamped.
         float percent = transitionLerp/transitionDuration;

         if (percent > 1)
         {
            percent = 1;
         }

         if (targetIsCOM)
         {
            // Zero damping makes this frame's LerpAngle and height Lerp return the current values,
            // which freezes the camera. LateUpdate reloads damping from stateSettings before each
            // call, so this lasts only while the blend toward the COM runs.
            if (!FlipCarTrigger.dampCamHeight)
            {
               heightDamping = 0;
            }

            if (!FlipCarTrigger.dampCamRotation)
            {
               rotationDamping = 0;
            }

            currentTarget.localPosition = Vector3.Lerp(target.localPosition, vehicleCOM.localPosition, percent);

            currentTarget.localRotation = Quaternion.Slerp(target.localRotation, vehicleCOM.localRotation, percent);
         }

         else
         {
            currentTarget.localPosition = Vector3.Lerp(vehicleCOM.localPosition, target.localPosition, percent);
            currentTarget.localRotation = Quaternion.Slerp(vehicleCOM.localRotation, target.localRotation, percent);
         }

         // Snaps to the exact end pose so no remainder from the blend is left.
         if (percent >= 1)
         {
            transitioning = false;

            if (targetIsCOM)
            {
               currentTarget.localPosition = vehicleCOM.localPosition;
               currentTarget.localRotation = vehicleCOM.localRotation;
            }

            else
            {
               currentTarget.localPosition = target.localPosition;
               currentTarget.localRotation = target.localRotation;
            }
         }
      }
   }

   /// <summary>
   /// The point the chase camera follows and aims at; created in Start.
   /// </summary>
   Transform currentTarget;
   float transitionLerp;
   float transitionDuration = 0.75f;
   bool transitioning;
   bool targetIsCOM;

   float currentRotationAngle;
	float wantedRotationAngle;
	float currentHeight;
	float wantedHeight;
  float wantedHorizontal;
  float currentHorizontal;

	Vector3 newPos;

	void LateUpdate ()
	{
      CheckState();

      HUDManager.Screen screen = HUDManager.instance.GetCurrentScreen();

      // These HUD screens cover the view, so the active camera stops rendering and shadow distance
      // is fixed at 30.
      if (screen == HUDManager.Screen.Prize || screen == HUDManager.Screen.GiftCollect || screen == HUDManager.Screen.PresentCollect || screen == HUDManager.Screen.None || screen == HUDManager.Screen.ShopPanel)
      {
         if (activeCamera.enabled)
         {
            activeCamera.enabled = false;
         }

         QualitySettings.shadowDistance = 30;
      }

      else if (GameManager.instance.screenshotMode)
      {
        if (!activeCamera.enabled)
         {
            activeCamera.enabled = true;
         }

         QualitySettings.shadowDistance = 12;
      }

      else
      {
         if (!activeCamera.enabled)
         {
            activeCamera.enabled = true;
         }

         // Shadow distance is the gap from the live camera to what it watches plus a margin; a
         // chase camera 6 units from target gets 9.
         if (currentState != CameraState.Crashed)
         {
             if (cockpit)
            {
               QualitySettings.shadowDistance = Vector3.Distance(cockpitCam.transform.position, target.position) + 3; 
            }

            else
            {
               QualitySettings.shadowDistance = Vector3.Distance(xForm.position, target.position) + 3;
            }
           
         }

         else
         {
            QualitySettings.shadowDistance = Vector3.Distance(crashCam.transform.position, CrashCam.instance.target.position) + 4;
         }
      }

      // After a crash or cliff the chase camera stops moving and only turns to face target.
      if (myVehicle.crashed || myVehicle.cliffed)
      {
         xForm.LookAt(target);

         return;
      }

      if (!target)
        { return; }

      // States whose settings turn tracking off leave the camera where it is.
      if (!stateSettings[currentStateIndex].doTrack)
      {
         return;

      }

      if (GameManager.instance.orientation == ScreenOrientation.Portrait)
      {
         height = stateSettings[currentStateIndex].portraitHeight;
      }

      else
      {
         height = stateSettings[currentStateIndex].landscapeHeight;
      }

		heightDamping = stateSettings[currentStateIndex].heightDamping;
		rotationDamping = stateSettings[currentStateIndex].rotationDamping;
		horizontalRate = stateSettings[currentStateIndex].horizontalRate;
      
      // Runs after the damping values are loaded, so its zeroing overrides them for this frame.
      TransitionCurrentTarget();

		wantedRotationAngle = currentTarget.eulerAngles.y;
		wantedHeight = currentTarget.position.y + height;
      wantedHorizontal = currentTarget.position.x;

		currentRotationAngle = xForm.eulerAngles.y;
		currentHeight = xForm.position.y;
      currentHorizontal = xForm.position.x;

		if (!vrcam)
		{
			// Damping times deltaTime is the share of the gap closed per frame; rotationDamping 3
			// at 60 fps closes 5% of the remaining angle each frame.
			currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
		}

		else
		{
			currentRotationAngle = 0.0f;
		}

		currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);
      currentHorizontal = Mathf.Lerp(currentHorizontal, wantedHorizontal, horizontalRate * Time.deltaTime);

		// Convert the angle into a rotation
		Quaternion currentRotation = Quaternion.Euler (0, currentRotationAngle, 0);

      // Starts at the target and steps distance back along the smoothed heading: target at z 10,
      // yaw 0 and distance 4 give z 6. x and y are then replaced by their separately smoothed
      // values.
      newPos = currentTarget.position;
		newPos = newPos - currentRotation * Vector3.forward * distance;

      newPos.x = currentHorizontal;
      newPos.y = currentHeight;

		// Set the position of the camera
		xForm.position = newPos;

		// Always look at the target
		xForm.LookAt(currentTarget);
	}
}
