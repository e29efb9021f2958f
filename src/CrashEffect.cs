/*
 * Base class for costume crash abilities, plus a static pool holding one inactive instance per
 * Effect value. LoadInstances must run before Activate or GetEffectData. Activate turns the
 * instance on, shows the timer and calls the overridable TriggerEffect. Subclasses call ActivateUI
 * to start the countdown.
 */
using UnityEngine;

public class CrashEffect : MonoBehaviour {

    public enum Effect : int
    {
        None = 0,
        HamsterBall = 1,
        LowGravity = 2,
        RocketPack = 3,
        BombBoost = 4,
    }

    private static GameObject[] crashEffectInstances;

    public Sprite icon;

    public string pickupMessage;

    protected Driver driver;
    protected bool bGhost;

    public float duration;

    public static void LoadInstances ()
    {
        // Enum values double as array indexes, so they must run from 0 upward without gaps. Index
        // 0, None, gets no instance and stays null.
        int count = System.Enum.GetNames (typeof(CrashEffect.Effect)).Length;
        crashEffectInstances = new GameObject[count];
        for (int i = 1; i < count; i++)
        {
            crashEffectInstances[i] = Object.Instantiate (Resources.Load<GameObject> ("Common/Costumes/CostumeEffects/" + ((CrashEffect.Effect)i).ToString ()));
            crashEffectInstances[i].SetActive (false);
        }
    }

    public static void Activate (CrashEffect.Effect effect)
    {
        crashEffectInstances[(int)effect].GetComponent<CrashEffect> ().Initialize ();
    }

    public static CrashEffect GetEffectData (CrashEffect.Effect effect)
    {
        return crashEffectInstances[(int)effect].GetComponent<CrashEffect> ();
    }

    public void Awake ()
    {
        // Reads the player vehicle's driver, so GameManager must have its player vehicle set
        // before any effect object wakes.
        driver = GameManager.instance.playerVehicle.myDriver;
        bGhost = driver.isGhost;
    }

    public void Initialize ()
    {
        gameObject.SetActive (true);

        CommonScreen.instance.ShowCrashEffectTimer ();

        TriggerEffect ();
    }

    public virtual void TriggerEffect ()
    {
    }

    public void ActivateUI ()
    {
        CommonScreen.instance.ActivateCrashEffectTimer (duration);
    }
}
