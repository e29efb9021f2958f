/*
 * Relays destruction and shots down a hierarchy of roots, then deactivates each one. On enable a
 * root subscribes to the nearest root above it, so a parent's pre events run the children's
 * handlers first, each raising its own events and deactivating itself. Every root raises pre
 * events, then post events, then turns its GameObject off.
 */
using System;
using UnityEngine;

public class DestructibleRoot : MonoBehaviour
{
	private DestructibleRoot destructibleParent;

	public event Action<Collider, bool> preDestruct;

	public event Action<Collider, bool> postDestruct;

	public event Action<Vector3, float> preShot;

	public event Action<Vector3, float> postShot;

	private DestructibleRoot FindDestuctibleParent()
	{
		Transform parent = base.transform.parent;
		// The search starts from the parent because GetComponentInParent on this transform would
		// find this root itself.
		return (!(parent == null)) ? parent.GetComponentInParent<DestructibleRoot>() : null;
	}

	private void OnEnable()
	{
		// An existing link prevents subscribing to the parent twice.
		if (this.destructibleParent != null)
		{
			return;
		}
		this.destructibleParent = this.FindDestuctibleParent();
		if (this.destructibleParent != null)
		{
			this.destructibleParent.preDestruct += this.OnDestruct;
			this.destructibleParent.preShot += this.OnShot;
		}
	}

	private void OnDisable()
	{
		if (this.destructibleParent == null)
		{
			return;
		}
		this.destructibleParent.preDestruct -= this.OnDestruct;
		this.destructibleParent.preShot -= this.OnShot;
		this.destructibleParent = null;
	}

	public void OnDestruct(Collider other, bool blasted = false)
	{
		if (this.preDestruct != null)
		{
			this.preDestruct(other, blasted);
		}
		if (this.postDestruct != null)
		{
			this.postDestruct(other, blasted);
		}
		// Deactivating triggers OnDisable, which unsubscribes from the parent.
		base.gameObject.SetActive(false);
	}

	public void OnShot(Vector3 fromDirection, float force)
	{
		if (this.preShot != null)
		{
			this.preShot(fromDirection, force);
		}
		if (this.postShot != null)
		{
			this.postShot(fromDirection, force);
		}
		base.gameObject.SetActive(false);
	}
}
