/*
 * Sets up a three-level LODGroup at startup from child mesh renderers whose names end in _LOD1 or
 * _LOD2. Start looks for such a suffix and for the largest bounds diagonal among the renderers. It
 * derives transition heights from that size, sorts the renderers into levels by suffix and applies
 * them. If no child has a suffix, the group is left as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This script was intended solely for use with the context it was introduced in.
/// Full support of all possible LOD configurations would be limited/redundant for now.
/// </summary>
[RequireComponent(typeof(LODGroup))]
public class LodFilter : MonoBehaviour
{
  private const int numLods = 3;
  /// <summary>
  /// These static buffers are shared by all instances; each Start call fills, applies and empties
  /// them.
  /// </summary>
  private static readonly List<Renderer>[] lists = new[]
  {
    new List<Renderer>(),
    new List<Renderer>(),
    new List<Renderer>(),
  };
  private static LOD[] lods = new LOD[numLods];

  [Range(0.01f,10f)]public float rangeBias = 1f;

  void Start()
  {
    var objData = transform;

    bool filter = false;
    var sizeMax = 0f;
    var renderers = objData.GetComponentsInChildren<MeshRenderer>();
    var lodCount = renderers.Length;
    for (int i = 0; i < lodCount; i++)
    {
      filter |= IsLodMesh(renderers[i].gameObject.name);

      var size = renderers[i].bounds.size.magnitude;
      if (size > sizeMax)
      {
        sizeMax = size;
      }
    }

    if (filter)
    {
      // Example: a largest diagonal of 50 gives (10 + 5) * 0.01 = 0.15, so LOD 1 starts at 0.15
      // and LOD 2 at 0.03; diagonals of 900 or more cap at 1 before rangeBias is applied.
      var transitionHeight = Mathf.Min(1f, (10f + sizeMax * 0.1f) * 0.01f) * rangeBias;

      var component = objData.GetComponent<LODGroup>();
      if (!ReferenceEquals(component, null))
      {
        lods[0].screenRelativeTransitionHeight = transitionHeight;
        lods[1].screenRelativeTransitionHeight = transitionHeight * 0.2f;
        lods[2].screenRelativeTransitionHeight = 0f;
        for (int i = 0; i < lodCount; i++)
        {
          lists[GetLodIndex(renderers[i].gameObject.name)].Add(renderers[i]);
        }
        for (int i = 0; i < numLods; i++)
        {
          lods[i].renderers = lists[i].ToArray();
        }
        component.SetLODs(lods);
        for (int i = 0; i < numLods; i++)
        {
          lods[i].renderers = null;
          lists[i].Clear();
        }
      }
    }
  }

  private bool IsLodMesh(string name)
  {
    var extIndex = name.Length;
    return extIndex > 5
      && name[extIndex - 5] == '_'
      && name[extIndex - 4] == 'L'
      && name[extIndex - 3] == 'O'
      && name[extIndex - 2] == 'D'
      && name[extIndex - 1] >= '1'
      && name[extIndex - 1] <= '2';
  }

  private int GetLodIndex(string name)
  {
    // Unsuffixed names go to LOD 0; the low four bits of '1' (0x31) and '2' (0x32) give 1 and 2.
    return IsLodMesh(name)
      ? name[name.Length - 1] & 0xf
      : 0;
  }
}
