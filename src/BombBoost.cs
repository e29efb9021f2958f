/*
 * Drops a spinning bomb above the player's driver once the driver comes to rest, burns its fuse
 * for the inherited duration, then blows it up. Driver.onDriverRested, subscribed in OnEnable,
 * calls ActivateBomb. ActivateBomb starts the BurnFuse coroutine, which ends by calling Explode.
 * TriggerEffect does nothing here. The firing flag, and the unsubscribe at the end of Explode,
 * keep the sequence to one run.
 */
using UnityEngine;
using System.Collections;

public class BombBoost : CrashEffect {
    
    public float force;
    public float radius;
    public LayerMask forceMask;

    GameObject fuseFX;
    Transform bomb;
    bool firing = false;
    AudioSource sound;
    int destructableLayer;
    int destructableSmallLayer;
    ParticleSystem debris;

    public AnimationCurve bombBurst;

    void Awake()
    {
        // Unity calls only this Awake, so the base Awake is run by hand to fill driver and bGhost
        // when driver is not set yet.
        if(!driver)
            base.Awake();
        bomb = transform.Find("Bomb");
        fuseFX = transform.Find("Bomb/Fuse/FX").gameObject;
        debris = bomb.Find("Debris").GetComponent<ParticleSystem>();
        destructableLayer = LayerMask.NameToLayer("Destructible");
        destructableSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
        sound = transform.Find("Bomb/Sound").GetComponent<AudioSource>();
    }

    void OnEnable()
    {
        Driver.onDriverRested += ActivateBomb;
    }

    public override void TriggerEffect ()
    {
    }
    
    void ActivateBomb()
    {
        if (firing)
            return;

        bomb = transform.Find("Bomb");
        bomb.transform.position = driver.mainBody.position - Vector3.forward * 1.5f + Vector3.up * 4;
        bomb.gameObject.SetActive(true);
        // Each torque axis is a random value from 0 to 1 times 500, so the bomb tumbles with a
        // different spin each time.
        bomb.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.value, Random.value, Random.value) * 500f, ForceMode.Impulse);
        firing = true;

        StartCoroutine(BurnFuse());
    }
    
    IEnumerator BurnFuse()
    {
        fuseFX.SetActive(true);
        sound.Play();
        ActivateUI();
        
        Transform fuse = bomb.Find("Fuse");
        float t = 0;
        while(t < 1)
        {
            // Dividing by duration makes t reach 1 after duration seconds. For 3 seconds at 60
            // frames a second that is about 180 frames, while the fuse sinks from height 0.3 to
            // 0.15.
            t += Time.deltaTime / duration;
            fuse.localPosition = Vector3.Lerp(new Vector3(0, 0.3f, 0), new Vector3(0, 0.15f, 0), t);
            yield return null;
        }
        // The sound sits under the bomb, which Explode deactivates, so moving it under this object
        // keeps it playing.
        sound.transform.parent = transform;
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerScream, true, true, GameManager.instance.playerVehicle.myDriver.head.transform);
        Explode();
    }

    void Explode()
    {
        FXManager.instance.CreateFX(FXManager.FXType.Explosion, bomb.position, Quaternion.identity);
        FXManager.instance.CreateFX(FXManager.FXType.Spark, bomb.position, Quaternion.identity);

        // add force to player
        if (!bGhost)
        {
            GameManager.instance.playerVehicle.myDriver.SetPhysicsState(false, (Vector3.forward + Vector3.up * 0.3f) * force, true, true);
        }

        // destroy nearby destructables!?
        Collider[] colliders = Physics.OverlapSphere(bomb.position, radius, forceMask, QueryTriggerInteraction.Collide);
        foreach(Collider coll in colliders)
        {
            if(coll.gameObject.layer == destructableLayer || coll.gameObject.layer == destructableSmallLayer)
            {
                DestructibleProp prop = coll.gameObject.transform.parent.GetComponentInChildren<DestructibleProp>();
                if(prop!=null)
                    prop.Destruct(bomb.GetComponent<Collider>(), true);
            }
        }

        // Detached so the debris keeps playing after the bomb object is turned off below.
        debris.transform.parent = null;
        debris.transform.forward = Vector3.forward + Vector3.up * 0.6f;
        debris.Play();

        bomb.gameObject.SetActive(false);

        Driver.onDriverRested -= ActivateBomb;
    }

    void OnDisable()
    {
        Driver.onDriverRested -= ActivateBomb;
    }
}
