/*
 * Decides, on each collision of the vehicle body, whether the player crashes, shrugs off the hit,
 * or keeps going. OnCollisionEnter takes the first contact and any traffic vehicle that was hit,
 * then starts OnImpulse. The body of OnImpulse, up to its first yield, runs inside the collision
 * callback. The static flipping flag makes the next collision skip all handling once.
 */
using UnityEngine;
using System.Collections;

public class CollisionManager : MonoBehaviour {
    
    Rigidbody rBody;
    Vehicle myVehicle;
    
    public static bool flipping = false;
    
    void Awake()
    {
        rBody = GetComponent<Rigidbody>();
        myVehicle = GetComponentInParent<Vehicle>();
    }
    
    void OnCollisionEnter(Collision collision)
    {
        if(myVehicle.myDriver == null || myVehicle.crashed)
            return;
        ContactPoint contact = collision.contacts[0];
        Quaternion rot = Quaternion.FromToRotation(Vector3.up, contact.normal);
        VehicleTraffic vt = collision.gameObject.GetComponentInParent<VehicleTraffic>();
        StartCoroutine(OnImpulse(rot, vt, contact));
    }
    
    IEnumerator OnImpulse(Quaternion rot, VehicleTraffic vt, ContactPoint contact)
    {
        // SET UP
        Vector3 velocity = myVehicle.lastVelocity;
        Vector3 prevVelocity = velocity;
        if(flipping)
        {
            flipping = false;
            yield break;
        }
        
        if(!myVehicle.crashed)
        {
            Vector3 currentVelocity = rBody.velocity;
            // Delta is the velocity change from the vehicle's stored last velocity to the current
            // one. verticalBias is |dy| minus the mean of the three absolute components. Delta (0,
            // -3, 9) has magnitude about 9.5 and bias 3 - 4 = -1, so it counts as a crash. Delta
            // (0, 12, 0) has bias 12 - 4 = 8, so it is not treated as a crash.
            Vector3 delta = prevVelocity - currentVelocity;
            float verticalBias = Mathf.Abs(delta.y) - (Mathf.Abs(delta.x) + Mathf.Abs(delta.y) + Mathf.Abs(delta.z)) / 3f;
            if(delta.magnitude > 8f && verticalBias < 2f)
            {
                if(vt!=null)
                {
                    // your vehicle still crashed into the traffic at high speed
                    if(myVehicle.CouldSurviveHit())
                    {
                        vt.Crash(true);
                        rBody.velocity = velocity;
                        myVehicle.TakeHit();
                    } else {
                        vt.Crash(false);
                        myVehicle.Crash(contact.point, rot, false, false );
                    }
                } else 
                {
                    myVehicle.Crash(contact.point, rot, false, false );
                }
            } else {
                if(vt!=null && myVehicle.CouldSurviveHit())
                {
                    vt.Crash(true);
                    myVehicle.TakeHit();
                }
                rBody.velocity = velocity; // you're not actually crashing, but dumping more speed into you would make physics reeeeally sad
            }
        }
        
        yield return null;
        yield break;
    }
}
