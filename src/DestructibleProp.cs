/*
 * Turns collisions and shots into destruction of a prop and plays its particle and sound effects.
 * Awake binds the prop to a DestructibleRoot and subscribes to that root's post events.
 * OnTriggerEnter decides by the other collider's layer whether to destroy. Destruct and Shot
 * forward to the root, which raises its events and deactivates its object. OnDestruct and OnShot
 * here therefore run through those events, and only after that do the optional callbacks fire.
 */
using System;
using UnityEngine;

public class DestructibleProp : MonoBehaviour
{
	public bool isTree;

	public bool canStopCar;

	public bool disableSelf;

	public EffectsSet[] effects;

	private DestructibleRoot destructibleRoot;

	private int driverLayer;

	private int vehicleLayer;

	private int projectileLayer;

	private int hamsterLayer;

	private int destructableLayer;

	public Action onDestructCallback;

	public Action onShotCallback;

	private void Awake()
	{
		this.driverLayer = LayerMask.NameToLayer("Driver");
		this.vehicleLayer = LayerMask.NameToLayer("Vehicle");
		this.projectileLayer = LayerMask.NameToLayer("Projectile");
		this.hamsterLayer = LayerMask.NameToLayer("HamsterBall");
		this.destructableLayer = LayerMask.NameToLayer("Destructible");
		if (!this.disableSelf)
		{
			// Without disableSelf the root is the nearest one above, or a new one added on the
			// scene root, so destruction deactivates that whole hierarchy rather than only this
			// prop.
			this.destructibleRoot = base.transform.GetComponentInParent<DestructibleRoot>();
			if (this.destructibleRoot == null)
			{
				this.destructibleRoot = base.transform.root.gameObject.AddComponent<DestructibleRoot>();
			}
		}
		else
		{
			// With disableSelf the root sits on this object, so only this object and its children
			// are deactivated.
			this.destructibleRoot = base.GetComponent<DestructibleRoot>();
			if (this.destructibleRoot == null)
			{
				this.destructibleRoot = base.gameObject.AddComponent<DestructibleRoot>();
			}
		}
		// OnDestruct and OnShot below run only when the root raises its post events, not when
		// Destruct or Shot are called directly.
		this.destructibleRoot.postDestruct += this.OnDestruct;
		this.destructibleRoot.postShot += this.OnShot;
	}

	private void OnTriggerEnter(Collider other)
	{
		int layer = other.gameObject.layer;
		if (layer == this.vehicleLayer)
		{
			// A stopping prop breaks only if the vehicle could survive the hit; otherwise it
			// returns and stays standing, counting a tree hit if it is a tree. If no Vehicle is
			// found, the prop is destroyed anyway.
			if (this.canStopCar)
			{
				Vehicle componentInParent = other.GetComponentInParent<Vehicle>();
				if (componentInParent != null)
				{
					if (!componentInParent.CouldSurviveHit())
					{
						if (this.isTree)
						{
							GameData.HitTree();
						}
						return;
					}
					// The hit point passed on is one unit above the prop's position.
					componentInParent.TakeHit(base.transform.position + Vector3.up);
				}
			}
			this.Destruct(other, false);
		}
		else if (layer == this.projectileLayer)
		{
			// Projectiles mark the destruction as blasted, so effects fly outward from the
			// projectile instead of following a body's velocity.
			this.Destruct(other, true);
		}
		else if (layer == this.driverLayer)
		{
			// Drivers break only props that cannot stop cars.
			if (!this.canStopCar)
			{
				this.Destruct(other, false);
			}
		}
		else if (layer == this.hamsterLayer)
		{
			this.Destruct(other, false);
		}
		else if (layer == this.destructableLayer)
		{
			this.Destruct(other, false);
		}
	}

	/// <summary>
	/// Falloff runs from 1 at the source to a floor of 0.1. With range 10, distance 4 gives 0.6,
	/// distance 9.5 gives 0.05 raised to 0.1, and anything beyond 10 gives 0.1.
	/// </summary>
	private float CalculateExplosionValue(Vector3 aSource, Vector3 aTarget, float aRange)
	{
		Vector3 lhs = aTarget - aSource;
		float magnitude = lhs.magnitude;
		if (magnitude > aRange)
		{
			return 0.1f;
		}
		float num = 1f - magnitude / aRange;
		return (num <= 0.10000000149011612) ? 0.1f : num;
	}

	public void Destruct(Collider other, bool blasted = false)
	{
		if (this.destructibleRoot != null)
		{
			this.destructibleRoot.OnDestruct(other, blasted);
		}
		if (this.onDestructCallback != null)
		{
			this.onDestructCallback();
		}
	}

	public void Shot(Vector3 fromDirection, float force)
	{
		if (this.destructibleRoot != null)
		{
			this.destructibleRoot.OnShot(fromDirection, force);
		}
		if (this.onShotCallback != null)
		{
			this.onShotCallback();
		}
	}

	private void OnDestruct(Collider other, bool blasted)
	{
		// The first Rigidbody under the other collider's root is only read in the non-blasted
		// branch.
		Rigidbody componentInChildren = other.transform.root.GetComponentInChildren<Rigidbody>();
		EffectsSet[] array = this.effects;
		for (int i = 0; i < array.Length; i++)
		{
			EffectsSet es = array[i];
			Vector3 initialVelocity = Vector3.zero;
			if (blasted)
			{
				// Speed is the missile's explosion force scaled by distance falloff to each effect
				// location. Direction points away from the projectile, and y is then overwritten
				// with half the speed.
				float d = this.CalculateExplosionValue(other.transform.position, es.location.position, Missile.explosionRadius) * Missile.explosionForce;
				Vector3 b = es.location.position - other.transform.position;
				initialVelocity = b.normalized * d;
				initialVelocity.y = 0.5f * d;
			}
			else
			{
				// Debris inherits the hitter's velocity plus 3 units upward.
				initialVelocity = componentInChildren.velocity;
				initialVelocity.y += 3f;
			}
			ParticleSystem particleSystem = FXManager.instance.CreateFX(es.effect, es.location.position, (!es.useTransformRotation) ? es.location.rotation : Quaternion.identity, initialVelocity);
			ParticleSystem.MainModule main = particleSystem.main;
			// The start colour is replaced outright by the tint here, whereas OnShot multiplies
			// the existing colour by it.
			main.startColor = new ParticleSystem.MinMaxGradient(es.particleTint);
			if (es.material != null)
			{
				particleSystem.GetComponent<ParticleSystemRenderer>().material = es.material;
			}
			if (es.sound != AudioManager.SoundType.NONE)
			{
				AudioManager.instance.PlaySoundEffect(es.sound, true, false, es.location);
			}
		}
		if (this.isTree)
		{
			GameData.HitTree();
		}
	}

	/// <summary>
	/// Effects spawn without initial velocity; particles are pushed by velocity over lifetime
	/// instead. For example, direction (1,0,0) with force 4 gives (4,2,0).
	/// </summary>
	private void OnShot(Vector3 fromDirection, float force)
	{
		EffectsSet[] array = this.effects;
		for (int i = 0; i < array.Length; i++)
		{
			EffectsSet effectsSet = array[i];
			ParticleSystem particleSystem = FXManager.instance.CreateFX(effectsSet.effect, effectsSet.location.position, (!effectsSet.useTransformRotation) ? effectsSet.location.rotation : Quaternion.identity);
			ParticleSystem.MainModule main = particleSystem.main;
			main.startColor = new ParticleSystem.MinMaxGradient(main.startColor.colorMin * effectsSet.particleTint);
			if (effectsSet.material != null)
			{
				particleSystem.GetComponent<ParticleSystemRenderer>().material = effectsSet.material;
			}
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particleSystem.velocityOverLifetime;
			// One default curve is reused for all axes; since MinMaxCurve is a struct, each
			// assignment copies it, so every axis keeps its own constantMax.
			ParticleSystem.MinMaxCurve x = default(ParticleSystem.MinMaxCurve);
			x.constantMax += fromDirection.x * force;
			velocityOverLifetime.x = x;
			x.constantMax = 0.5f * force;
			velocityOverLifetime.y = x;
			x.constantMax = fromDirection.z * force;
			velocityOverLifetime.z = x;
			if (effectsSet.sound != AudioManager.SoundType.NONE)
			{
				AudioManager.instance.PlaySoundEffect(effectsSet.sound, true, false, effectsSet.location);
			}
		}
	}
}
