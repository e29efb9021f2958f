/*
 * Instantiates the prefab named by the first symbol the prop rules produce from axiom under the
 * current theme states, and places it as a child at this transform's origin. Generate runs from
 * Awake and does nothing while a prop exists. TearDown destroys the prop so a later Generate can
 * make a new one.
 */
using System;
using UnityEngine;

public class RuleProp : MonoBehaviour
{
  public Mesh gizmoMesh;
  public string axiom;
  private GameObject prop;
  [NonSerialized]
  public bool isBaked;

  void Awake()
  {
    Generate();
  }

  void OnEnable()
  {
    if (prop != null && !prop.activeSelf)
    {
      prop.SetActive(true);
    }
  }

  public void Generate()
  {
    if (prop != null)
    {
      return;
    }

    var rules = WorldBuilder.GetPropRules();
    var states = rules.GetLogicState(ThemeInfo.current.stateFlags);
    if (WorldBuilder.additionalState != null)
    {
      states |= rules.GetLogicState(WorldBuilder.additionalState);
    }
    // A null random generator is passed here.
    var system = new SequenceProducer(rules, axiom, null, states);
    var name = system.GetNextSymbol();
    if (name == null) return;

    var prefab = WorldBuilder.instance.GetPrefab(name);
    if (prefab == null)
    {
      return;
    }

    prop = GameObject.Instantiate(prefab);
    prop.name = prefab.name;
    prop.transform.SetParent(transform, false);
    prop.transform.localPosition = Vector3.zero;
    prop.transform.localRotation = Quaternion.identity;
    prop.SetActive(true);
  }

  public void TearDown()
  {
    if (prop != null)
    {
      prop.SetActive(false);
      prop.transform.SetParent(null);
      GameObject.Destroy(prop);
      prop = null;
    }
  }
}
