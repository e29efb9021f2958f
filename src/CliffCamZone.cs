/*
 * Trigger that marks cliff falls: a collider on the driver layer sets its Driver's cliffed flag,
 * and one on the vehicle layer calls its Vehicle's Cliffed.
 */
using UnityEngine;

public class CliffCamZone : MonoBehaviour
{
   static int vehicleLayer = -1;
   static int driverLayer = -1;

   void Awake ()
   {
      // The layer indices are static, so they are looked up once for all zones.
      if (vehicleLayer < 0 && driverLayer < 0)
      {
         vehicleLayer = LayerMask.NameToLayer ("Vehicle");
         driverLayer = LayerMask.NameToLayer ("Driver");
      }
   }

   void OnTriggerEnter(Collider other)
   {
      if (other.gameObject.layer == driverLayer)
      {
         Driver driver = other.transform.GetComponentInParent<Driver>();

         if (driver != null)
         {
            driver.cliffed = true;
         }
      }
      
      else if (other.gameObject.layer == vehicleLayer)
      {
        Vehicle vehicle = other.transform.GetComponentInParent<Vehicle>();

        if (vehicle != null)
        {
           vehicle.Cliffed();
        }
      }
   }
}
