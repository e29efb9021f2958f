/*
 * Shows the player's shield effect. When the ability-status event reports the Shield turning on,
 * the particles play, the mesh grows from zero to its authored scale over 0.3 s, and prop
 * collisions are disabled. Update polls the shield's remaining time and calls TurnOff once one
 * second or less is left, so the shrink ends about when the ability runs out. Cliff and crash
 * events also call TurnOff. Prop collisions are turned back on only when the shrink coroutine
 * finishes.
 */
using System.Collections;
using UnityEngine;

public class ShieldFXController : MonoBehaviour
{
	public ParticleSystem fx;
	public GameObject mesh;

	Transform meshXForm;
	float shieldDuration;
	Vector3 initScale;
	float scaleUpDuration = 0.3f;
	/// <summary>
	/// Also used by Update as the threshold of remaining shield time at which the shrink starts.
	/// </summary>
	float scaleDownDuration = 1f;
	bool on;
	VehicleAbilityManager abilityManager;

	void Awake()
	{
		meshXForm = mesh.transform;
		initScale = meshXForm.localScale;
	}

	void OnEnable ()
	{
		VehicleAbilityManager.onPickupStatusChanged += ToggleShield;
		Vehicle.onVehicleCliffed += TurnOff;
		Vehicle.onVehicleCrashed += TurnOff;
	}
	
	void OnDisable ()
	{
		VehicleAbilityManager.onPickupStatusChanged -= ToggleShield;
		Vehicle.onVehicleCliffed -= TurnOff;
		Vehicle.onVehicleCrashed -= TurnOff;
	}

	void ToggleShield(Vehicle.Ability type, bool isOn)
	{
		if (type != Vehicle.Ability.Shield)
			return;

		if (isOn)
		{
			fx.Play();
			on = true;

			//this is here in case shield is charged up, but player dies then respawns
			abilityManager = GameManager.instance.playerVehicle.abilityManager;
			shieldDuration = abilityManager.GetAbilityDuration(Vehicle.Ability.Shield);

			StartCoroutine(ScaleShieldUp());
			GameManager.SetPropCollisionsEnabled(false);
		}
	}

	void Update()
	{
		// With scaleDownDuration at 1 s, turn-off starts when 1 s of shield remains, so the mesh
		// reaches zero scale just as the ability expires.
		if (on && abilityManager.GetAbilityCurrentDuration(Vehicle.Ability.Shield) <= scaleDownDuration)
			TurnOff();
	}

	void TurnOff()
	{
		// Without this guard, a crash after the shield has already ended would replay the off
		// sound and start a second shrink.
		if (!on)
			return;
		
		on = false;
		fx.Stop();
		
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.ShieldPickupOff, false, false, null);

		StartCoroutine(ScaleShieldDown());

	}

	IEnumerator ScaleShieldUp()
	{
		float dur = 0f;
		Vector3 startScale = initScale;
		
		float pct = 0f;
		
		meshXForm.localScale = Vector3.zero;
		mesh.SetActive(true);

		while (dur < scaleUpDuration)
		{
			dur += Time.deltaTime;
			pct = dur / scaleUpDuration;
			// dur can pass scaleUpDuration on the last frame (for example 0.32 / 0.3), so pct is
			// clamped to avoid a frame larger than the authored scale.
			if (pct > 1f)
				pct = 1f;
			meshXForm.localScale = startScale * pct;
			yield return null;
		}

		meshXForm.localScale = initScale;

	}

	IEnumerator ScaleShieldDown()
	{
		float dur = 0f;
		Vector3 startScale = initScale;

		float pct = 0f;

		while (dur < scaleDownDuration)
		{
			dur += Time.deltaTime;
			
			pct = 1f - dur / scaleDownDuration;

			if (pct < 0f)
				pct = 0f;

			meshXForm.localScale = startScale * pct;
			yield return null;
		}

		// The mesh scale is restored while the mesh is hidden, so the next ScaleShieldUp starts
		// from the right target.
		mesh.SetActive(false);
		meshXForm.localScale = initScale;

		GameManager.SetPropCollisionsEnabled(true);
	}
}
