/*
 * Keeps one round-robin pool of particle systems per effect kind, built once in Awake and reused
 * by CreateFX instead of instantiating on each call. The FXType value minus one indexes every
 * per-kind array, so the order of the count and prefab lists in Awake must follow the enum after
 * None. The current theme can swap prefabs before the pools are filled. The instance field is set
 * in Awake, so callers must wait until then.
 */
using UnityEngine;

public class FXManager : MonoBehaviour
{
	private const int FX_COUNT = 12;

	public int numSmallDustImpact;
	public GameObject smallDustImpactEffect;

	public int numCoinCollect;
	public GameObject coinCollectEffect;

	public int numFoliage;
	public GameObject foliageEffect;

	public int numTreeTrunk;
	public GameObject treeTrunkEffect;

	public int numFence;
	public GameObject fenceEffect;

	public int numGrass;
	public GameObject grassEffect;

	public int numSparks;
	public GameObject sparkEffect;

	public int numWaterSplash;
	public GameObject waterSplashEffect;

	public int numExplosion;
	public GameObject explosionEffect;

	public int numPrizeBurst;
	public GameObject prizeBurstEffect;

	public int numArmorBurst;
	public GameObject armorBurstEffect;
	
	public int numSnowballBurst;
	public GameObject snowballBurstEffect;

	public enum FXType
	{
		None,
		SmallDustImpact,
		CoinCollect,
		Foliage,
		TreeTrunk,
		Fence,
		Grass,
		Spark,
		WaterSplash,
		Explosion,
		PrizeBurst,
		ArmorBreak,
		SnowballBurst
	}

	public static FXManager instance;

	private int[] currentEffectIndex;
	private ParticleSystem[][] effectPools;
	private Color[] particleStartColors;
	private Material[] particleStartMaterials;

	private void Awake()
	{
		instance = this;

		int[] numFX = {numSmallDustImpact, numCoinCollect, numFoliage, numTreeTrunk,
			numFence, numGrass, numSparks, numWaterSplash, numExplosion, numPrizeBurst, numArmorBurst, numSnowballBurst};

		GameObject[] fxGO  = {smallDustImpactEffect, coinCollectEffect, foliageEffect, treeTrunkEffect,
			fenceEffect, grassEffect, sparkEffect, waterSplashEffect, explosionEffect, prizeBurstEffect, armorBurstEffect, snowballBurstEffect};

		BrakesThemeInfo themeInfo = ThemeInfo.current as BrakesThemeInfo;
		if(themeInfo.fxOverrides != null)
		{
			foreach (var fxOverride in themeInfo.fxOverrides)
			{
				// Enum values start at 1 after None, so for example Spark (7) replaces slot 6,
				// which holds sparkEffect.
				fxGO[(int)fxOverride.type - 1] = fxOverride.effect;
			}
		    
		}

		GameObject fxPool = new GameObject
		{
		    name = "FX_Pool"
		};

		effectPools = new ParticleSystem[FX_COUNT][];
		currentEffectIndex = new int[FX_COUNT];
		particleStartColors = new Color[FX_COUNT];
		particleStartMaterials = new Material[FX_COUNT];

		for (int i = 0; i < FX_COUNT; i++)
		{
			effectPools[i] = new ParticleSystem[numFX[i]];
			for (int j = 0; j < numFX[i]; ++j)
			{
			    effectPools[i][j] =
			        Instantiate(fxGO[i], Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
			    effectPools[i][j].gameObject.transform.parent = fxPool.transform;
			}

		    // Element 0 is read here, so each count must be at least one; its start color and
		    // material become the defaults restored on every reuse.
		    particleStartColors[i] = effectPools[i][0].main.startColor.color;

			particleStartMaterials[i] = effectPools[i][0].GetComponent<ParticleSystemRenderer>().material;
        }
	}

	public ParticleSystem CreateFX(FXType _type, Vector3 _pos, Quaternion _rot)
	{
		int fxIndex = (int) _type - 1;
		int effectIndex = currentEffectIndex[fxIndex];
		// Advances the cursor with wraparound: with three instances the calls hand out 0, 1, 2, 0,
		// so a fourth request reuses the first system even if it is still playing.
		currentEffectIndex[fxIndex] = (effectIndex + 1) % effectPools[fxIndex].Length;

		ParticleSystem pSystem = effectPools[fxIndex][effectIndex];
		pSystem.transform.position = _pos;
		pSystem.transform.rotation = _rot;
        ParticleSystem.MainModule main = pSystem.main;
        // Restoring the saved color and material undoes any change a caller made to a system it
        // got back earlier.
        main.startColor = particleStartColors[fxIndex];
		pSystem.GetComponent<ParticleSystemRenderer>().material = particleStartMaterials[fxIndex];
		pSystem.gameObject.SetActive(true);
		// Clear drops particles left from the previous use before Play restarts it.
		pSystem.Clear();
		pSystem.Play();

		return pSystem;
	}

	public ParticleSystem CreateFX(FXType _type, Vector3 _pos, Quaternion _rot, Vector3 force)
	{
		ParticleSystem pSystem = CreateFX(_type, _pos, _rot);
		ParticleSystem.VelocityOverLifetimeModule velocity = pSystem.velocityOverLifetime;
		
		velocity.enabled = true;

		// The module's curves are structs, so they are copied, edited and written back below; only
		// constantMax is set, with force x, y and z going to the matching axis.
		ParticleSystem.MinMaxCurve[] curveArray =
		{
			velocity.x,
			velocity.y,
			velocity.z
		};

		for (int i = 0; i < 3; i++)
		{
			curveArray[i].constantMax = force[i];
		}

		velocity.x = curveArray[0];
		velocity.y = curveArray[1];
		velocity.z = curveArray[2];
		return pSystem;
	}

	public void ApplyInheritedVelocityToParticleSystem(ParticleSystem pSystem, Vector3 velocity)
	{
		var velocityModule = pSystem.velocityOverLifetime;
		var inheritedVelocity = new ParticleSystem.MinMaxCurve();
		inheritedVelocity.constantMax += velocity.x;
		velocityModule.x = inheritedVelocity;

		inheritedVelocity.constantMax = velocity.y;
		velocityModule.y = inheritedVelocity;

		inheritedVelocity.constantMax = velocity.z;
		velocityModule.z = inheritedVelocity;
	}
}
