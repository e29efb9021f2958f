/*
 * Spawns crows the first time a Player-tagged collider enters after each enable, and hides a
 * placeholder mesh while they fly. A child named "Mesh", if present, replaces the inspector value.
 * Enabling again shows the mesh and re-arms the trigger.
 */
using UnityEngine;

public class CrowTrigger : MonoBehaviour
{
    public Transform[] spawnPoints;
    public GameObject crowMesh;
    bool spawned;

    void Awake()
    {
        Transform meshXform = transform.Find("Mesh");
        if (meshXform != null)
        {
            crowMesh = meshXform.gameObject;
        }
    }

    void OnEnable()
    {
        if (crowMesh != null)
        {
            crowMesh.SetActive(true);
        }
        spawned = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" && !spawned)
        {
            if (crowMesh != null)
            {
                crowMesh.SetActive(false);
            }

            // Two or more spawn points all spawn at once, bypassing the spawner's delay; a single
            // point goes through the throttled SpawnCrow, so it may spawn nothing.
            if (spawnPoints.Length > 1)
            {
                for (int i = 0; i < spawnPoints.Length; i++)
                {
                    CrowSpawner.instance.SpawnCrowImmediate(spawnPoints[i].position);
                }
            }
            else
            {
                CrowSpawner.instance.SpawnCrow(spawnPoints[0].position);
            }
            spawned = true;
        }
    }
}
