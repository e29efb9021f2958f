/*
 * Keeps one stack of inactive spare instances per prefab, addressed by the prefab's array position
 * or by its name. GetObject pops a spare or instantiates a new one. ReleaseObject deactivates an
 * instance, parents it under the pool and pushes it back, finding the stack through the instance's
 * name, which is why new instances copy the prefab name. A per-prefab counter tracks instances
 * handed out and not yet returned. Init must run before any other call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

public class ObjectPool : MonoBehaviour
{
  public GameObject[] objects;
  private Dictionary<string, int> indexLookup;
  private Stack<GameObject>[] pool;
  private int[] checkoutCount;

  void Awake()
  {
    if (objects != null && objects.Length > 0 && pool == null)
    {
      Init(objects);
    }
  }

  public bool HasCheckouts()
  {
    // This is false before Init; after that it is true while any counter is nonzero.
    return checkoutCount != null && !Array.TrueForAll(checkoutCount, count => count == 0);
  }

  public void Init(GameObject[] objectArray, bool prewarm = false)
  {
    objects = objectArray;
    pool = new Stack<GameObject>[objects.Length];
    for (int i = 0; i < objects.Length; i++)
    {
      pool[i] = new Stack<GameObject>();
    }
    indexLookup = new Dictionary<string, int>(objects.Length);
    for (int i = 0; i < objects.Length; i++)
    {
      // Dictionary.Add throws on a repeated prefab name, so prefab names must be unique.
      indexLookup.Add(objects[i].name, i);
    }
    checkoutCount = new int[objects.Length];

    if (prewarm)
    {
      for (int i = 0; i < objects.Length; i++)
      {
        // Prewarming leaves one pooled instance per prefab.
        var obj = GetObject(i);
        ReleaseObject(obj);
      }
    }
  }

  public void Init(GameObject[][] objectArrays, bool prewarm = false)
  {
    int count = 0;
    foreach (var objectArray in objectArrays)
    {
      count += objectArray.Length;
    }
    var flattened = new GameObject[count];
    int offset = 0;
    foreach (var objectArray in objectArrays)
    {
      objectArray.CopyTo(flattened, offset);
      offset += objectArray.Length;
    }
    // Example: arrays of lengths 2 and 3 flatten to 5 prefabs, with the second array's prefabs at
    // indices 2 to 4.
    Init(flattened, prewarm);
  }

  public int GetObjectIndex(string objectName)
  {
    int index;
    if (!indexLookup.TryGetValue(objectName, out index))
    {
      return -1;
    }
    return index;
  }

  public GameObject GetPrefab(string objectName)
  {
    int index = GetObjectIndex(objectName);
    if (index < 0)
    {
      return null;
    }
    return GetPrefab(index);
  }

  public GameObject GetPrefab(int index)
  {
    return objects[index];
  }

  public GameObject GetObject(string objectName)
  {
    int index = GetObjectIndex(objectName);
    if (index < 0)
    {
      return null;
    }
    return GetObject(index);
  }

  public GameObject GetObject(int index = 0)
  {
    GameObject obj;
    if (pool[index].Count > 0)
    {
      obj = pool[index].Pop();
      obj.transform.SetParent(null, false);
    }
    else
    {
      obj = GameObject.Instantiate(objects[index]);
      obj.name = objects[index].name;
      // The brief activation runs the instance's activation callbacks once, and the instance is
      // still handed out inactive, like a popped spare.
      obj.SetActive(true);
      obj.SetActive(false);
    }

    checkoutCount[index]++;
    return obj;
  }

  public void ReleaseObject(GameObject obj)
  {
    if (obj.activeSelf)
    {
      obj.SetActive(false);
    }
    obj.transform.SetParent(transform, false);

    int index = indexLookup[obj.name];
    pool[index].Push(obj);

    checkoutCount[index]--;
  }

  public void LogCounts(string label)
  {
    string[] counts = new string[objects.Length];
    for (int i = 0; i < objects.Length; i++)
    {
      counts[i] = (pool[i].Count + checkoutCount[i]).ToString();
    }
  }
}
