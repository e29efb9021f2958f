/*
 * Turns off the non-trigger colliders under this object when prop collisions are disabled at
 * enable time, and turns them back on when the object is disabled.
 */
using System;
using UnityEngine;

public class DisableCollidersOnShieldActive : MonoBehaviour
{
	private Collider[] colliders;

	private bool collidersDisabled;

	private void OnEnable()
	{
		if (!GameManager.GetPropCollisionsEnabled())
		{
			this.DisableColliders();
		}
	}

	private void OnDisable()
	{
		if (this.collidersDisabled)
		{
			this.EnableColliders();
		}
		// Dropping the list makes the next disable gather children again, including any added
		// meanwhile.
		this.colliders = null;
	}

	private void DisableColliders()
	{
		if (this.colliders == null)
		{
			// Inactive children are included, and trigger colliders stay on.
			this.colliders = Array.FindAll<Collider>(base.GetComponentsInChildren<Collider>(true), (Collider collider) => !collider.isTrigger);
		}
		for (int i = 0; i < this.colliders.Length; i++)
		{
			this.colliders[i].enabled = false;
		}
		this.collidersDisabled = true;
	}

	private void EnableColliders()
	{
		if (this.colliders == null)
		{
			this.colliders = Array.FindAll<Collider>(base.GetComponentsInChildren<Collider>(true), (Collider collider) => !collider.isTrigger);
		}
		for (int i = 0; i < this.colliders.Length; i++)
		{
			this.colliders[i].enabled = true;
		}
		this.collidersDisabled = false;
	}
}
