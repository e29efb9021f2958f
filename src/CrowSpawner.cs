/*
 * Spawns crows from a sibling ObjectPool through a static instance that triggers and crows call.
 * SpawnCrow only spawns once the random delay from the previous spawn has run out, while
 * SpawnCrowImmediate always spawns and also restarts that delay.
 */
using UnityEngine;

public class CrowSpawner : MonoBehaviour
{
    public static CrowSpawner instance;

    ObjectPool crowPool;
    int crowIndex = -1;
    float nextCrowTime;

    public float minSpawnDelayRate = 1f;
    public float maxSpawnDelayRate = 5f;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        crowPool = GetComponent<ObjectPool>();
        // Looked up in Start rather than Awake; SpawnCrow calls that arrive before Start would
        // pass the initial index of -1 to the pool.
        crowIndex = crowPool.GetObjectIndex("Crow");
    }

    public void ReleaseCrow(GameObject crow) {
        crowPool.ReleaseObject(crow);
    }

    public void SpawnCrowImmediate(Vector3 position)
    {
        GameObject crow = crowPool.GetObject(crowIndex);
        crow.transform.position = position;
        crow.SetActive(true);
        // The delay is a float drawn from [minSpawnDelayRate, maxSpawnDelayRate], e.g. 1 to 5
        // seconds.
        nextCrowTime = Time.time + Random.Range(minSpawnDelayRate, maxSpawnDelayRate);
    }

    public void SpawnCrow(Vector3 position)
    {
        if (Time.time >= nextCrowTime)
        {
            GameObject crow = crowPool.GetObject(crowIndex);
            crow.transform.position = position;
            crow.SetActive(true);
            nextCrowTime = Time.time + Random.Range(minSpawnDelayRate, maxSpawnDelayRate);
        }
    }
}
