/*
 * Crash camera that watches the driver's head after a crash. Each frame UpdateTrackPos eases it
 * toward a chase point, and UpdatePosition jumps it ahead when the head gets too far ahead in z or
 * out of sight. UpdateFieldOfView sizes the view so that fovHeight units fill the frame at the
 * target's depth, and UpdateLookatTarget eases the aim. Replay (ghost) mode swaps in its own
 * heights, offsets, rates and FOV limits, and a CrashCamZone overrides position and FOV limits.
 */
using UnityEngine;

public class CrashCam : MonoBehaviour
{
   public static CrashCam instance;

	public CameraManager myManager;

   public LayerMask groundMask;
   public LayerMask lineOfSightmask;

   public Transform target;
	public Transform xForm;

	Camera myCamera;

	public float courseWidth = 20;
	
	public float minGroundHeight = 5;
   public float maxGroundHeight = 5;

   public float minGhostGroundHeight = 3;

	public float minTrackDistance = 5;
	public float maxDistance = 50;
   public float maxGhostDistance = 50;

   public float crashZOffset = 25;
   public float ghostZOffset = 25;
   public float ghostXOffset = 5;

	public float fovHeight = 2;
   public float ghostFOVHeight = 2;

	public float minFov = 35;
	public float maxFov = 65;

   public float minGhostFov = 20;
	public float maxGhostFov = 75;

   public float yOffset = 2;
   public float ghostYOffset = 5;

   public float trackRate = 1;
   public float restedTrackRate = 0.25f;
   public float ghostTrackRate = 0.5f;

   public float lookAtRate = 5;
   public float restedLookAtRate = 1;
   public float ghostLookAtRate = 10;

   public Vector3 targetOffset;

	GameObject smoothedTarget;
	Vector3 targetVector;

   float lastTransition;

   void Awake ()
   {
		instance = this;
      
      xForm = transform;

      myCamera = GetComponent<Camera>();

      target = GameManager.instance.playerVehicle.myDriver.head.transform;

      // Starts inactive; CameraManager turns it on for the crash view.
      gameObject.SetActive(false);

      // Doubled here, so the rate used is twice the inspector value.
      ghostLookAtRate *= 2;
   }

   void OnEnable ()
   {
      // Overwrites the normal limits with the ghost values; they stay overwritten on later
      // enables.
      if (BrakesReplayManager.PlayingReplay())
      {
         minGroundHeight = minGhostGroundHeight;
         minFov = minGhostFov;
         maxFov = maxGhostFov;
         fovHeight = ghostFOVHeight;
      }

      targetVector = target.position;

      UpdatePosition(true);

      UpdateFieldOfView();

      UpdateLookatTarget();
   }

   void LateUpdate ()
   {
      float maxD;

      if (BrakesReplayManager.PlayingReplay())
      {
         maxD = maxGhostDistance;
      }

      else
      {
         maxD = maxDistance;
      }

      // True when something blocks sight of the head, but only if more than a second has passed
      // since the last jump, so the camera can't jump every frame.
      bool inertPlayer = Physics.Linecast(transform.position, target.position, lineOfSightmask) && (Time.time - lastTransition > 1);

		//Set the position of the camera based on the lanes
		if (CrashCamZone.inCrashCamZone)
		{
			xForm.position = CrashCamZone.crashCamPos;
		}

		else
		{
			Vector3 temp = target.position;

			// Jumps when the head is more than maxD ahead in z or out of sight, unless the driver
			// has gone over a cliff.
			if (temp.z - xForm.position.z > maxD || inertPlayer)
			{
				if (!GameManager.instance.playerVehicle.myDriver.cliffed)
				{
					lastTransition = Time.time;

					UpdatePosition(inertPlayer);
				}
			}
		}

      if (!myManager.myVehicle.cliffed && !GameManager.instance.playerVehicle.myDriver.cliffed)
      {
         UpdateTrackPos();
      }

      UpdateFieldOfView();

      UpdateLookatTarget();
   }

   void UpdateFieldOfView()
   {
      Vector3 vectorToTarget = target.position - xForm.position;

      // Depth along the camera's view axis, not straight-line distance.
      float distanceToTarget = Vector3.Dot(vectorToTarget, xForm.forward);

      // fovHeight 2 at depth 2.75 gives atan(0.364), about 20°, so the FOV is about 40°; depth 1
      // would give 90°, which is clamped to maxFov. A target behind the camera gives a negative
      // angle, which is raised to the minimum.
      float angle = Mathf.Atan(fovHeight * 0.5f / distanceToTarget);

      myCamera.fieldOfView = angle * 2 * Mathf.Rad2Deg;

      // Inside a crash zone the zone's FOV limits replace this camera's own.
      if (CrashCamZone.inCrashCamZone)
      {
         if (myCamera.fieldOfView > CrashCamZone.sMaxFOV)
         {
            myCamera.fieldOfView = CrashCamZone.sMaxFOV;
         } 

         else if (myCamera.fieldOfView < CrashCamZone.sMinFOV)
         {
            myCamera.fieldOfView = CrashCamZone.sMinFOV;
         }
      }

      else if (myCamera.fieldOfView > maxFov)
      {
         myCamera.fieldOfView = maxFov;
      }
      
      else if (myCamera.fieldOfView < minFov)
      {
         myCamera.fieldOfView = minFov;
      }
   }

   void UpdateLookatTarget()
   {
      // Replay uses the ghost rate, and a driver with starsCreated uses the slower rested rate.
      float rate = lookAtRate;

      if (BrakesReplayManager.PlayingReplay())
      {
         rate = ghostLookAtRate;
      }

      else if (GameManager.instance.playerVehicle.myDriver.starsCreated)
      {
         rate = restedLookAtRate;
      }

		// The aim follows a smoothed point rather than the head itself, so sudden head moves turn
		// the camera gradually.
		targetVector = Vector3.Lerp(targetVector, target.position + targetOffset, Time.deltaTime * rate);
		xForm.rotation = Quaternion.LookRotation(targetVector - xForm.position);
   }
	
	void UpdateTrackPos()
   {
      float y = yOffset;

      if (BrakesReplayManager.PlayingReplay())
      {
         y = ghostYOffset;
      }

      // The chase point sits the height offset above the head and minTrackDistance behind it in z.
      Vector3 targetPos = new Vector3 (target.position.x, target.position.y + y, target.position.z - minTrackDistance);

      float rate = trackRate;
      
      if (BrakesReplayManager.PlayingReplay())
      {
         rate = ghostTrackRate;
      }

      else if (GameManager.instance.playerVehicle.myDriver.starsCreated)
      {
         rate = restedTrackRate;
      }

      xForm.position = Vector3.Lerp(xForm.position, targetPos, rate * Time.deltaTime);

      RaycastHit hit;

		// Cast a ray from the spin down directly to the ground - used to check the distance
		if (Physics.Raycast(xForm.position, Vector3.down, out hit, 250, groundMask))
      {
         //Cap the ground distance
         if (hit.distance < minGroundHeight)
         {
            xForm.position = new Vector3(xForm.position.x, hit.point.y + minGroundHeight, xForm.position.z);
         }

         // In a replay, before the player has crashed, a camera that is too high and has clear
         // sight sinks slowly toward the ground.
         if (hit.distance > maxGroundHeight && (BrakesReplayManager.PlayingReplay() && !GameManager.instance.playerVehicle.crashed))
         {
            if (!Physics.Linecast(xForm.position, targetPos, lineOfSightmask))
            {
               xForm.position = new Vector3(xForm.position.x, Mathf.Lerp(xForm.position.y, hit.point.y, 0.5f * Time.smoothDeltaTime), xForm.position.z);
            }
         }
      }
      
      else
      {
         // With no ground within 250 units, the camera falls back to the chase camera's position.
         xForm.position = CameraManager.instance.xForm.position;
      }
	}

	void UpdatePosition (bool firstUpdate)
	{
		// Set the position of the camera relative to the player
      bool ghostMode = BrakesReplayManager.PlayingReplay();

      float xPos = target.position.x;

      if (ghostMode)
      {
         // Ghost mode puts the camera on the opposite side of x = 0 from the head; a head at x 3
         // with ghostXOffset 5 gives x -5.
         if (xPos > 0)
         {
            xPos = -ghostXOffset;
         }
         
         else
         {
            xPos = ghostXOffset;
         }
      }
      
      xPos = Mathf.Clamp (xPos, -courseWidth, courseWidth);

      float zOffset = crashZOffset;

      if (ghostMode)
      {
         zOffset = ghostZOffset;
      }
      
      // Placed zOffset ahead of the head; the sight check tests from the head to a point 20 units
      // ahead at that x.
      Vector3 wantedPos = new Vector3 (xPos, target.position.y, target.position.z + zOffset);

      Vector3 lookPos = wantedPos;
      lookPos.z = target.position.z + 20;

      // The first placement and replays only check sight, and use the chase camera's position when
      // it is blocked.
      if (firstUpdate || ghostMode)
      {
         if (!Physics.Linecast (target.position, lookPos, lineOfSightmask))
         {
         xForm.position = wantedPos;
         }

         else
         {
            xForm.position = CameraManager.instance.xForm.position;
         }

         firstUpdate = false;

         return;
      }

      if (Physics.Linecast(target.position, lookPos, lineOfSightmask))
      {
         // Blocked sight falls back to the chase camera unless the driver has rested.
         if (!myManager.myVehicle.myDriver.rested)
         {
            xForm.position = CameraManager.instance.xForm.position;
            return;
         }
         
      }

      //Otherwise move position to match the ground height of the player
      RaycastHit hit;

      
		// Cast a ray from the spin down directly to the ground - used to check the distance
		if (Physics.Raycast(wantedPos, Vector3.down, out hit, 250, groundMask))
      {
         // A ground hit at y 10 with minGroundHeight 5 gives y 18.
         wantedPos.y = hit.point.y + minGroundHeight + 3;
      }

      xForm.position = wantedPos;
	}
}
