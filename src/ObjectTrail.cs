/*
 * Spawns pooled trail objects from the player driver's main body, either as a pile after the
 * driver comes to rest or as a stream from a crash until the driver rests or the game over screen
 * shows. Init picks the TrailType, fills the pool with its prefabs and subscribes the matching
 * events. Spawn then places one object per tick, and ObjectTrailObject handles each one's scaling
 * and release. Stopping deactivates this object, and OnDisable removes the subscriptions Init
 * made.
 */
using System.Collections;
using UnityEngine;

public class ObjectTrail : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so this refers to whichever trail woke most recently.
    /// </summary>
    public static ObjectTrail instance;
    public enum Trail
    {
        None = -1,
        圣诞节
    }

    [System.Serializable]
    public class TrailType
    {
        public Trail trailType;
        public GameObject[] trailObjects;
        public AudioClip audioFX;
        public float objPerSecond;
        public float scatterValue;
        public bool isPile;
        public bool spawnInOrder;
        public float inheritVelocityScale;
    }

    public TrailType[] objectTrailTypes;

    TrailType currentTrail;

    Transform emissionPoint;
    AudioSource source;

    [System.NonSerialized]
    public ObjectPool pool;

    [System.NonSerialized]
    public Driver driver;

    bool spawningTrail;
    bool spawning;

    /// <summary>
    /// The number of seconds a pile keeps spawning.
    /// </summary>
    float duration = 5.0f;

    void Awake()
    {
        instance = this;

        source = GetComponent<AudioSource>();
        pool = GetComponent<ObjectPool>();
    }

    public void Init(Trail trail)
    {
        for (int i = 0; i < objectTrailTypes.Length; i++)
        {
            // The first matching entry wins, and if nothing matches, currentTrail keeps its
            // previous value.
            if (trail == objectTrailTypes[i].trailType)
            {
                currentTrail = objectTrailTypes[i];
                break;
            }
        }

        pool.Init(currentTrail.trailObjects, true);

        if (currentTrail.isPile)
        {
            Driver.onDriverRested += StartSpawning;
        }
        else
        {
            Vehicle.onVehicleCrashed += StartSpawning;
            Driver.onDriverRested += StopSpawning;
            GameOverScreen.onDisplayed += StopSpawning;
        }
    }

    void OnDisable()
    {
        if(currentTrail == null)
        {
            return;
        }

        if(currentTrail.isPile)
        {
            Driver.onDriverRested -= StartSpawning;
        }
        else
        {
            Vehicle.onVehicleCrashed -= StartSpawning;
            Driver.onDriverRested -= StopSpawning;
            GameOverScreen.onDisplayed -= StopSpawning;
        }
    }

    void StartSpawning()
    {

        driver = GameManager.instance.playerVehicle.myDriver;
        emissionPoint =driver.mainBody.transform;

        if (currentTrail.audioFX)
        {
            source.clip = currentTrail.audioFX;
            source.Play();
        }

        if(!currentTrail.isPile)
        {
            spawningTrail = true;
        }
            
        // A second start while the loop runs is harmless, because Spawn returns at once when
        // spawning is already set.
        StartCoroutine(Spawn());
    }

    void StopSpawning()
    {
        if (!currentTrail.isPile)
        {
            spawningTrail = false;
        }
        // Deactivating triggers OnDisable, which unhooks the events chosen in Init.
        this.gameObject.SetActive(false);
        StopAllCoroutines();
    }

    IEnumerator Spawn()
    {
        if (!spawning)
        {
            spawning = true;
            float timeStamp = Time.time;
            int poolIndex = 0;
            while (spawning)
            {
                if (currentTrail.trailObjects.Length > 1)
                {
                    if (currentTrail.spawnInOrder)
                    {
                        // The index advances before use, so with three prefabs the order is 1, 2,
                        // 0, 1. A single prefab always uses index 0.
                        poolIndex = (poolIndex + 1) % currentTrail.trailObjects.Length;
                    }
                    else
                    {
                        poolIndex = Random.Range(0, currentTrail.trailObjects.Length);
                    }
                }

                // Instances come from the pool by prefab index, so the pool must have been filled
                // by Init first.
                ObjectTrailObject to = pool.GetObject(poolIndex).GetComponent<ObjectTrailObject>();

                to.gameObject.SetActive(true);
                to.transform.rotation = Random.rotation;
                to.transform.position = emissionPoint.position;
                if (currentTrail.scatterValue > 0.0f)
                {
                    float tempValue = currentTrail.scatterValue;
                    // Each axis gets its own offset within plus or minus scatterValue.
                    to.transform.position += new Vector3(Random.Range(-tempValue, tempValue), Random.Range(-tempValue, tempValue), Random.Range(-tempValue, tempValue));
                }

                to.Init(this);

                if (currentTrail.isPile)
                {
                    to.transform.position += Vector3.up * 5.0f;
                    // Piles stop once duration seconds have passed since the loop started.
                    if((Time.time - timeStamp) > duration)
                    {
                        spawning = false;
                    }
                }
                else
                {
                    if(currentTrail.inheritVelocityScale > 0.0f)
                    {
                        to.GetComponent<Rigidbody>().velocity = driver.pelvis.velocity * currentTrail.inheritVelocityScale;
                    }

                    if(!spawningTrail)
                        spawning = false;
                }
                // At an objPerSecond of 4, the wait is 0.25 seconds.
                yield return new WaitForSeconds(1.0f / currentTrail.objPerSecond);
            }
            StopSpawning();
        }
    }
}
