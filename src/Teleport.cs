/*
 * Moves the parent of any collider tagged Player that enters this trigger to refPoint's position
 * and rotation.
 */
using UnityEngine;

public class Teleport : MonoBehaviour
{
    public Transform refPoint;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            var player = other.transform.parent;
            player.position = refPoint.position;
            player.rotation = refPoint.rotation;
        }
    }
}
