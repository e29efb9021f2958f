/*
 * Awards a coin when a non-ghost player collider enters, then shows a bling at the pickup's screen
 * position, raises onCoinCollected and spawns a collect effect before the base class plays the
 * sound and pools the pickup. Ghost status is read from a different component depending on whether
 * the collider is on the vehicle, driver or hamster ball layer.
 */
using System;
using UnityEngine;

public class CoinPickup : Pickup
{
    public static event Action onCoinCollected;

    protected override void OnCollected(Collider other)
    {
        var layer = other.gameObject.layer;
        // Colliders on any other layer count as non-ghost, so they still award a coin.
        bool ghost = false;
        if (layer == vehicleLayer)
        {
            ghost |= other.GetComponentInParent<Vehicle>().bGhost;
        }
        else if (layer == driverLayer)
        {
            ghost |= other.GetComponentInParent<Driver>().isGhost;
        }
        else if (layer == hamsterLayer)
        {
            ghost |= other.GetComponent<HamsterBall>().wasDriverGhost;
        }

        // If we're handling a ghost don't award coins
        if (!ghost)
        {
            GameData.AddCollectedCoin();

            Vector3 eventPosition = CoinBlinger.instance.canvasRect.WorldToCanvasPosition(CameraManager.instance.activeCamera, transform.position);
            CoinBlinger.instance.SpawnBling(eventPosition, GameData.GetCoinValue());

            if (onCoinCollected != null)
            {
                onCoinCollected();
            }
        }


        // We're going to boost the played velocity here a bit
        var otherBody = other.gameObject.layer == vehicleLayer ?
            other.transform.root.GetComponent<Vehicle>().rBody :
            other.GetComponent<Rigidbody>();
        if (otherBody != null)
        {
            var velocity = otherBody.velocity;
            // Only the effect gets this scaled velocity, and the body itself is not changed. For
            // example, (2, -3, 10) becomes (10, 5, 10).
            velocity = new Vector3(velocity.x * 5.0f, Mathf.Max(velocity.y, 5.0f), velocity.z);
            FXManager.instance.CreateFX(FXManager.FXType.CoinCollect, transform.position, Quaternion.identity, velocity);
        }

        base.OnCollected(other);
    }
}
