/*
 * Trigger volume that hands CrashCam a fixed camera spot and FOV limits through static fields
 * while a non-ghost vehicle or driver is inside. The child CamXForm supplies the position and
 * rotation, copied on entry and every frame while this zone is active, so a moving CamXForm is
 * followed.
 */
using UnityEngine;

public class CrashCamZone : MonoBehaviour
{
   public static bool inCrashCamZone;
	public static Vector3 crashCamPos;
	public static Quaternion crashCamRot;
   Transform camXForm;
   bool iAmActive;

   public float minFOV = 20;
   public float maxFOV = 65;

   public static float sMinFOV = 20;
   public static float sMaxFOV = 65;

   void OnEnable ()
   {
      camXForm = transform.Find("CamXForm");

      inCrashCamZone = false;
   }

	void OnTriggerEnter(Collider other)
   {
      Vehicle vehicle = other.transform.root.GetComponent<Vehicle>();
      Driver driver = other.transform.root.GetComponent<Driver>();

      bool ghost = false;

      // A ghost vehicle or ghost driver at the collider's root is enough to ignore the entry.
      ghost |= vehicle != null && vehicle.bGhost;
      ghost |= driver != null && driver.isGhost;

      if (ghost)
      {
         return;
      }

      inCrashCamZone = true;
		iAmActive = true;
		UseMyData();
   }
	
   /// <summary>
   /// Any exiting collider clears the shared flag.
   /// </summary>
   void OnTriggerExit(Collider other)
   {
      inCrashCamZone = false;
		iAmActive = false;
   }

	void UseMyData()
	{
      crashCamPos = camXForm.position;
      crashCamRot = camXForm.rotation;

      sMinFOV = minFOV;
      sMaxFOV = maxFOV;
	}

	void Update ()
	{
		if (iAmActive)
		{
			UseMyData();
		}
	}
}
