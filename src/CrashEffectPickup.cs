/*
 * Cycles a display through the crash effects in CrashEffect.Effect while pulsing its scale, and on
 * collection gives the player's driver the chosen effect. Static hooks let replay code supply the
 * starting index, read back a recorded effect to reuse, and store the current one. Without them
 * the start index is random and the shown selection is used.
 */
using System;
using UnityEngine;

public class CrashEffectPickup : Pickup
{
    public delegate int HandleGetReplayCrashEffect();
    public delegate void HandleSetReplayCrashEffect(int id);
    public delegate void HandleGetSeedForCrashEffectPickup(ref int seed, int range);

    public static HandleGetReplayCrashEffect onHandleGetReplayCrashEffect;
    public static HandleSetReplayCrashEffect onHandleSetReplayCrashEffect;
    public static HandleGetSeedForCrashEffectPickup onHandleGetSeedForCrashEffectPickup;

    [SerializeField]
    float selectionDuration = 2.0f;
    public AnimationCurve effectPulse;

    int selectionIndex;
    float selectionTimestamp;

    Transform effectRoot;
    public GameObject[] effects;

    void Awake()
    {
        effectRoot = transform.Find("Base");
    }

    void Start()
    {
        SetProjectCrashEffects();

        if (onHandleGetSeedForCrashEffectPickup != null)
        {
            onHandleGetSeedForCrashEffectPickup(ref selectionIndex, effects.Length);
        }
        else
        {
            selectionIndex = UnityEngine.Random.Range(0, effects.Length);
        }
    }

    void SetProjectCrashEffects()
    {
        CrashEffect.Effect[] crashEffects = (CrashEffect.Effect[])Enum.GetValues(typeof(CrashEffect.Effect));
        // There is one slot per enum value except the first, so each value needs a child of
        // exactly that name under Base.
        effects = new GameObject[crashEffects.Length - 1];

        // Start at 1 to remove the CE.None entry
        for (int i = 0; i < effects.Length; i++)
        {
            effects[i] = effectRoot.Find(crashEffects[i + 1].ToString()).gameObject;
        }
    }

    void OnEnable()
    {
        if (effects == null)
        {
            SetProjectCrashEffects();
        }
    }

    void Update()
    {
        // t runs from 0 to 1 over selectionDuration seconds since the last cycle. With a duration
        // of 2 and one second elapsed, t is 0.5 and the pulse curve is sampled there.
        float t = (Time.time - selectionTimestamp) / selectionDuration;
        effectRoot.localScale = Vector3.one * effectPulse.Evaluate(t);

        if (t >= 1.0f)
        {
            CycleSelection();
        }
    }

    void CycleSelection()
    {
        effects[selectionIndex].SetActive(false);

        selectionIndex = selectionIndex >= (effects.Length - 1) ? 0 : selectionIndex + 1;

        effects[selectionIndex].SetActive(true);

        selectionTimestamp = Time.time;

        // Skip the slide and just cycle
        if (selectionIndex == 3)
        {
            CycleSelection();
        }
    }

    protected override void OnCollected(Collider other)
    {
        int replayId = -1;
        if (onHandleGetReplayCrashEffect != null)
        {
            replayId = onHandleGetReplayCrashEffect();
        }

        // A -1 from the hook, or no hook at all, means there is no recorded effect, so the current
        // selection is awarded.
        if (replayId == -1)
        {
            replayId = selectionIndex;
        }

        if (onHandleSetReplayCrashEffect != null)
        {
            onHandleSetReplayCrashEffect(selectionIndex);
        }

        GameManager.instance.playerVehicle.myDriver.AddCrashEffect(
            effects[replayId].name,
            GameManager.instance.playerVehicle.crashed && other.gameObject.layer == driverLayer);

        base.OnCollected(other);
    }
}
