/*
 * Spawns pooled traffic vehicles, either alternately at left and right start points or along
 * TrafficNodePath routes. CreatePool instantiates one inactive vehicle per prefab of the current
 * theme and rebuilds only when the theme changes. OnEnable seeds the generator through onGetSeed
 * and onSetSeed so a recorded seed can be reused, resets the pool, and starts Spawn. Spawn
 * activates a free vehicle whenever fewer than maxActiveVehicles are active. EndTriggerReached
 * lowers that count, and StopSpawning ends the loop.
 */
using UnityEngine;
using System.Collections;

public class TrafficSpawner : MonoBehaviour
{
    int activeVehicles = 0;

    [System.NonSerialized]
    public TrafficNodePath[] paths;

    public ThemeSelectObject.ThemeSelectGameObjectArray themeVehiclePrefabPools;
    GameObject[] prefabs;
    GameObject[] vehicles;

    Transform leftSidePos;
    Transform rightSidePos;

	Transform vehiclesParent;

    Vector3 leftSideEndPoint;
    Vector3 rightSideEndPoint;

	bool justEnabled;
	bool spawning;

	public int maxActiveVehicles = 1;

	public float minSpawnDelay = 1f;
	public float maxSpawnDelay = 2f;

	int lastTheme = -1;

    bool prePopulate;

	bool leftSide = true;
	// Use this for initialization
	void Awake()
	{
		// Requires children named LeftSideStartPosition, RightSideStartPosition and Vehicles, with
		// each start having an EndPoint child.
		leftSidePos = transform.Find ("LeftSideStartPosition");
		rightSidePos = transform.Find ("RightSideStartPosition");

		vehiclesParent = transform.Find ("Vehicles");

		leftSideEndPoint = leftSidePos.Find ("EndPoint").position;
		rightSideEndPoint = rightSidePos.Find ("EndPoint").position;


        // The Paths child only acts as a switch: the routes are gathered from the whole hierarchy
        // and refreshed. Without it, paths stays null and side mode is used.
        Transform paths = transform.Find("Paths");
        if (paths != null)
        {
            this.paths = GetComponentsInChildren<TrafficNodePath>();
        }
        


        if (this.paths != null)
        {
            for (int i = 0; i < this.paths.Length; i++)
            {
                this.paths[i].RefreshPath();
            }
        }
        
    }

    void CreatePool()
    {
        prefabs = themeVehiclePrefabPools.result;

        lastTheme = ThemeInfo.currentIndex;


        //cap the maximum vehicles at the pool size
        if (maxActiveVehicles > prefabs.Length)
            maxActiveVehicles = prefabs.Length;

        //if the pools already exist, destroy current pooled vehicles
        if (vehicles != null)
        {
            foreach (GameObject v in vehicles)
                Destroy(v);
        }

        //generate pool
        vehicles = new GameObject[prefabs.Length];
        for (int i = 0; i < prefabs.Length; i++)
        {
            vehicles[i] = (GameObject)Instantiate(prefabs[i], Vector3.zero, Quaternion.identity);
            vehicles[i].transform.parent = vehiclesParent;
            vehicles[i].SetActive(false);
            // Back reference so each pooled vehicle can reach this spawner.
            vehicles[i].GetComponent<VehicleTraffic>().mySpawner = this;
        }
    }

	void OnEnable()
	{
        // With a seed source and recording allowed, -1 means no stored seed, so a fresh seed is
        // drawn, passed to onSetSeed and used. Any other value reuses that seed. Otherwise an
        // unseeded generator is used.
        if (onGetSeed != null && !bNoReplayRecording)
        {
            int seed = onGetSeed();
            if (seed == -1)
            {
                rng = new System.Random();
                seed = rng.Next();
                rng = new System.Random(seed);
                onSetSeed(seed);
            }  
            else
            {
                rng = new System.Random(seed);
            }
        }
        else
        {
            rng = new System.Random();
        }

        // Spawn flips leftSide before each side spawn, so the first vehicle appears opposite this
        // random pick.
        leftSide = rng.NextDouble() >= 0.5;

        


        if (ThemeInfo.currentIndex != lastTheme)
        {
            CreatePool();
        }
		//start pool off as all deactivated
		for (int i = 0; i < vehicles.Length; i++)
			vehicles[i].SetActive(false);

		activeVehicles = 0;

		spawning = true;

		justEnabled = true;

        firstFrameDelayed = false;

        // Path mode clears justEnabled and sets prePopulate, so the first spawns come on
        // consecutive frames with no delay. Routes are dealt round-robin from a random start, each
        // with a preset start node from GetEmptyNode.
        if (paths != null)
        {
            //set up for path traffic
            justEnabled = false;

            pathIndex = rng.Next(0, this.paths.Length);
            for (int i = 0; i < vehicles.Length; i++)
            {
               

                VehicleTraffic traffic = vehicles[i].GetComponent<VehicleTraffic>();
                traffic.usingPath = true;
                traffic.pathController = vehicles[i].GetComponent<VehicleTrafficPathController>();
                traffic.pathController.pathNodes = GetNextPath();
                traffic.pathController.currentNodeIndex = traffic.pathController.GetEmptyNode(ref rng);
               
                traffic.pathController.startNodePreset = true;

                prePopulate = true;
            }
        }



        StartCoroutine(Spawn());

        // Removed again in OnDisable.
        GameOverScreen.onDisplayed += ResetNodeStates;
	}

    int pathIndex = 0;
    /// <summary>
    /// Round-robin: with 3 paths and pathIndex 2, this returns path 2 and wraps the index to 0.
    /// </summary>
    PathNode[] GetNextPath()
    {
        PathNode[] returnPath = paths[pathIndex].path;
        pathIndex++;
        
        
        if (pathIndex == paths.Length)
            pathIndex = 0;
        return returnPath;
    }

    void OnDisable()
    {
        gameObject.SetActive(false);
        GameOverScreen.onDisplayed -= ResetNodeStates;
    }

    public void EndTriggerReached(GameObject vehicle)
    {
        // Deactivates the parent of the collider that entered, taken to be the pooled vehicle,
        // which frees it for reuse.
        vehicle.transform.parent.gameObject.SetActive(false);
        activeVehicles--;
    }

    public void StopSpawning()
    {
        // The Spawn loop ends at its next check and active vehicles stay. Node occupancy is
        // cleared for a later run.
        spawning = false;

        ResetNodeStates();
    }

    void ResetNodeStates()
    {
        if (paths == null)
            return;

        for (int i = 0; i < paths.Length; i++)
        {
            paths[i].ClearNodeStates();
        }
    }

    bool firstFrameDelayed;
    IEnumerator Spawn()
	{
        // OnEnable resets firstFrameDelayed, so each enable waits one frame before the first
        // spawn.
        if (!firstFrameDelayed)
        {
            firstFrameDelayed = true;
            yield return 0;
        }
        
		while (spawning)
		{
			

			//wait choice in seconds
			if (!justEnabled && !prePopulate)
			{
				// With min 1, max 2 and NextDouble 0.3, the wait is 1.3 seconds. It is skipped on
				// the first pass and during prepopulation.
				yield return new WaitForSeconds((float)rng.NextDouble () * (maxSpawnDelay - minSpawnDelay) + minSpawnDelay);
			}

			justEnabled = false;

			//spawn new vehicle
			if (activeVehicles < maxActiveVehicles)
			{
				// Starts at a random slot and walks forward with wraparound to the first inactive
				// vehicle. For example, with 4 vehicles where slot 3 is active and slot 0 is free,
				// a start at 3 picks 0.
				int randomVehicle = rng.Next (0, vehicles.Length);
				while (vehicles [randomVehicle].activeSelf)
				{
					randomVehicle++;
					if (randomVehicle == vehicles.Length)
						randomVehicle = 0;
				}

				VehicleTraffic traffic = vehicles [randomVehicle].GetComponent<VehicleTraffic> ();

                if (traffic.usingPath)
                {
                    // During prepopulation each vehicle keeps the route given in OnEnable.
                    if (!prePopulate)
                        traffic.pathController.pathNodes = GetNextPath();

                    PathNode pathNode = traffic.pathController.pathNodes[0];
                    if (traffic.pathController.startNodePreset)
                    {
                        // The vehicle is placed on the node before currentNodeIndex, so index 4
                        // places it on node 3.
                        int nodeIndex = traffic.pathController.currentNodeIndex- 1;
                        pathNode = traffic.pathController.pathNodes[nodeIndex];
                        
                    }
                        
                                

                    vehicles[randomVehicle].transform.position = pathNode.xForm.position;
                    vehicles[randomVehicle].transform.rotation = pathNode.xForm.rotation;

                    traffic.startVelocity = pathNode.targetVelocity;

                }
                else
                {

                    // Side mode alternates left, right, left with each spawn.
                    leftSide = !leftSide;
                    if (leftSide)
                    {
                        vehicles[randomVehicle].transform.position = leftSidePos.position;
                        vehicles[randomVehicle].transform.rotation = leftSidePos.rotation;

                        traffic.endPoint = leftSideEndPoint;
                        traffic.endPointXForm = leftSidePos.Find("EndPoint");
                    }

                    else
                    {
                        vehicles[randomVehicle].transform.position = rightSidePos.position;
                        vehicles[randomVehicle].transform.rotation = rightSidePos.rotation;

                        traffic.endPoint = rightSideEndPoint;
                        traffic.endPointXForm = rightSidePos.Find("EndPoint");

                    }
                }
                    


				vehicles [randomVehicle].SetActive (true);

				activeVehicles++;

                // Once the active count reaches the cap, prepopulation ends and later spawns wait
                // a random delay and take the next route.
                if (activeVehicles == maxActiveVehicles && prePopulate)
                    prePopulate = false;
			}


			// Yields every iteration, so the cap is rechecked once per frame.
			yield return null;
		}
	}

    public static System.Func<int> onGetSeed;
    public static System.Action<int> onSetSeed;

    public bool bNoReplayRecording = false;
    System.Random rng;

}
