/*
 * Optionally puts the Rigidbody to sleep at start, and after touching a Player-tagged object
 * ignores further contact with it.
 */
using PathologicalGames;
using UnityEngine;

public class DisableCollisionWithOther : MonoBehaviour
{
	public bool startAsleep = true;

	private void Awake()
	{
		if (this.startAsleep)
		{
			base.GetComponent<Rigidbody>().Sleep();
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.tag == "Player")
		{
			// Only the first collider under the player and this object's first collider are
			// paired.
			Physics.IgnoreCollision(collision.gameObject.GetComponentInChildren<Collider>(), base.GetComponent<Collider>());
		}
	}
}
