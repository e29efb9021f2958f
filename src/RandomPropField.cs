/*
 * Scatters props over a grid of 2-unit tiles inside a section, row by row along z, with the tiles
 * of each row running across x. Each row picks a random number of free tiles and takes a prop name
 * from the rules for each one. The spawned props are recorded so TearDown can despawn them.
 * TileRangeSet tracks which tile indices in a row are still free. When spacedOut is set, tiles
 * next to props in the previous row, and next to props of same-axiom fields in the previous
 * section, are blocked so props do not sit side by side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomPropField : MonoBehaviour
{
  public string axiom;
  public bool spacedOut = true;
  public int min;
  public int max;
  public int gridSize = 2;
  public bool snapToGround;
  private BoxCollider areaBox;
  private WorldSection section;
  private GameObject[] props;
  private bool attached;

  void Awake()
  {
    section = GetComponentInParent<WorldSection>();
    areaBox = GetComponent<BoxCollider>();
  }

  void TearDown()
  {
    foreach (var prop in props)
    {
      WorldBuilder.instance.DespawnProp(prop);
    }
    props = null;
    attached = false;
  }

  void OnEnable()
  {
    // The attached flag stops double registration; TearDown clears it so the next enable registers
    // again.
    if (attached) return;
    attached = true;

    section.OnTearDown(TearDown);
    section.OnGenerate(Generate);
  }

  /// <summary>
  /// Holds the free tile indices as sorted, disjoint inclusive pairs, stored flat as min, max, min,
  /// max; total is the count of indices they cover.
  /// </summary>
  class TileRangeSet
  {
    List<int> ranges;
    public int total;

    public TileRangeSet(int min, int max)
    {
      ranges = new List<int>(8);
      ranges.Add(min);
      ranges.Add(max);
      total = max - min + 1;
    }

    public void Remove(int min, int max)
    {
      for (int i = 0; i < ranges.Count; i += 2)
      {
        int rangeMin = ranges[i];
        int rangeMax = ranges[i+1];

        // The pairs are sorted, so once a pair starts after max, no later pair can overlap.
        if (max < rangeMin) break;
        if (min > rangeMax) continue;

        if (min <= rangeMin)
        {
          if (max >= rangeMax)
          {
            ranges.RemoveRange(i, 2);
            // Stepping back two revisits the pair that moved into this slot.
            i-= 2;
            total -= rangeMax- rangeMin + 1;
          }
          else
          {
            ranges[i] = max + 1;
            total -= max - rangeMin + 1;
          } 
        }
        else // min >= rangeMin
        {
          if (max >= rangeMax)
          {
            ranges[i+1] = min - 1;
            total -= rangeMax- min + 1;
          }
          else
          {
            // Example: removing 2..3 from the pair 0..5 splits it into 0..1 and 4..5 and drops
            // total from 6 to 4.
            ranges.Insert(i+1, min-1);
            ranges.Insert(i+2, max+1);
            i+= 2;
            total -= max - min+ 1;
          }
        }
      }
    }

    public int GetTile(int index)
    {
      for (int i = 0; i < ranges.Count; i += 2)
      {
        int rangeMin = ranges[i];
        int rangeMax = ranges[i+1];


        int rangeLength = rangeMax - rangeMin + 1;
        // The index counts through the pairs in order. With pairs 0..1 and 4..5, index 2 passes
        // the first pair of length 2 and returns 4; an index at or past total gives -1.
        if (index < rangeLength)
        {
          return rangeMin + index;
        }
        index -= rangeLength;
      }
      return -1;
    }
  }

  void Generate(System.Random rng)
  {
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    var rules = WorldBuilder.GetPropRules();
    var system = new SequenceProducer(rules, axiom, rng, 0);

    Vector3 sourcePos;
    int minTileIndex;
    int maxTileIndex;
    float maxStep;
    int stepCount;
    if (areaBox != null)
    {
      sourcePos = areaBox.bounds.min;
      sourcePos.x += 1;
      sourcePos.z += 1;
      minTileIndex = 0;
      // Example: a box 10 wide with gridSize 2 gives RoundToInt(8) / 2 = 4, so the tiles run from
      // 0 to 4.
      maxTileIndex = Mathf.RoundToInt(areaBox.bounds.size.x - gridSize) / gridSize;
      maxStep = areaBox.bounds.size.y;
      stepCount = Mathf.RoundToInt(areaBox.bounds.size.z) / gridSize;
    }
    else
    {
      sourcePos = transform.position;
      sourcePos.z += 1;
      minTileIndex = -3;
      maxTileIndex = 5;
      maxStep = 4;
      stepCount = section.sectionSteps;
    }

    var freeTiles = new TileRangeSet(minTileIndex, maxTileIndex);
    // remove previous overlapping tiles
    if (spacedOut && section.previous != null)
    {
      var propFields = section.previous.GetComponentsInChildren<RandomPropField>();
      foreach (var propField in propFields)
      {
        if (this.axiom != propField.axiom)
        {
          continue;
        }
        foreach (var prop in propField.props)
        {
          var relativeSrcPos = prop.transform.position - sourcePos;
          // detectping overlap by leaving 1 tile gap on side
          if (relativeSrcPos.z < -2) continue;
          var tileIndex = Mathf.RoundToInt(relativeSrcPos.x / 2f);
          freeTiles.Remove(tileIndex-1, tileIndex+1);
        }
      }
    }

    var propList = new List<GameObject>();
    int i = 0;
    while (true)
    {
      var isFixedCount = max <= min;
      // Using max + 1 makes the upper bound inclusive; when max is at or below min, each row gets
      // exactly min props.
      var count = isFixedCount
        ? min
        : rng.Next(min, max + 1);

      var distList = new List<GameObject>();
      for (int j = 0; j < count; j++)
      {
        // A row stops early once every tile is taken.
        if (freeTiles.total <= 0)
        {
          break;
        }
        var pos = rng.Next(freeTiles.total);

        var tileIndex = freeTiles.GetTile(pos);
        if (spacedOut)
        {
          freeTiles.Remove(tileIndex-1, tileIndex+1);
        }
        else
        {
          freeTiles.Remove(tileIndex, tileIndex);
        }

        var name = system.GetNextSymbol();
        // Resetting after each symbol makes every prop a fresh draw from the axiom.
        system.Reset(axiom, rng);

        var rotateIdentity = name.StartsWith("+");
        var rotateRandom = name.StartsWith("*");
        if (rotateIdentity || rotateRandom)
        {
          name = name.Substring(1);
        }

        var prop = WorldBuilder.instance.GetProp(name);
        prop.transform.SetParent(transform);
        var newSrcPos = sourcePos + new Vector3(tileIndex * 2, 0, i * 2);

        RaycastHit hit;
        if (snapToGround && UnityEngine.Physics.Raycast(newSrcPos + Vector3.up * maxStep, -Vector3.up, out hit, maxStep))
        {
          newSrcPos.y = hit.point.y;
        }
        prop.transform.position = newSrcPos;

        if (rotateIdentity)
        // do nothing, same orientation as prefab
        {
          prop.transform.localEulerAngles = Vector3.zero;
        }
        else
        // random orientation on 360 axis
        if (rotateRandom)
        {
          prop.transform.localEulerAngles = new Vector3(0, (float) rng.NextDouble()*360f, 0);
        }
        else
        // arbitrary orientation on 90 degree steps
        {
          prop.transform.localEulerAngles = new Vector3(0, rng.Next(4) * 90f, 0);
        }

        distList.Add(prop);
        prop.SetActive(true);
      }

      propList.AddRange(distList);
      if (++i >= stepCount) break;

      // Each row starts with all tiles free; only the props of the row just placed, not earlier
      // rows, are blocked below.
      freeTiles = new TileRangeSet(minTileIndex, maxTileIndex);

      if (!spacedOut)
      {
        continue;
      }
      // align free boundaries with last row
      foreach (var prop in distList)
      {
        var relativeSrcPos = prop.transform.position - sourcePos;
        var tileIndex = Mathf.RoundToInt(relativeSrcPos.x / 2f);
        freeTiles.Remove(tileIndex-1, tileIndex+1);
      }
    }
    props = propList.ToArray();
  }
}
