/*
 * Spawns props for one spot of a world section each time the section generates, and despawns them
 * on teardown. OnEnable registers both callbacks once with the nearest WorldSection parent.
 * Generate combines the current theme's state flags with any extra builder state, runs the prop
 * rules from axiom and spawns one prop per produced symbol. A symbol may begin with control
 * characters that set the prop's orientation and scaling; the rest of the symbol names the prop.
 */
using System;
using UnityEngine;

public class RandomProp : MonoBehaviour
{
  public Mesh gizmoMesh;
  public string axiom;
  public float minScale = 1;
  public float maxScale = 2;
  public bool snapToGround;
  public bool randomScale;
  public bool inheritScale;
  private BoxCollider areaBox;
  public LayerMask LayerGround;
  private WorldSection section;

  void Awake()
  {
    areaBox = GetComponent<BoxCollider>();
  }

  void OnEnable()
  {
    // Once registered, later re-enables do not register again; TearDown clears section so the next
    // enable does.
    if (section != null) return;

    section = GetComponentInParent<WorldSection>();
    if (section == null) return;

    section.OnTearDown(TearDown);
    section.OnGenerate(Generate);
  }

  void TearDown()
  {
    section = null;

    if (WorldBuilder.instance == null)
    {
      return;
    }

    // Comparing with null also catches a component that Unity has already destroyed.
    if (this == null || transform == null)
    {
      return;
    }

    // Walking the children from the end keeps the remaining indices valid if despawning detaches
    // each child.
    for (int i = transform.childCount - 1; i >= 0; i--)
    {
      var prop = transform.GetChild(i).gameObject;
      WorldBuilder.instance.DespawnProp(prop);
    }
  }

  void Generate(System.Random rng)
  {
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    var rules = WorldBuilder.GetPropRules();
    var states = rules.GetLogicState(ThemeInfo.current.stateFlags);
    if (WorldBuilder.additionalState != null)
    {
      states |= rules.GetLogicState(WorldBuilder.additionalState);
    }
    var system = new SequenceProducer(rules, axiom, rng, states);
    string propName;
    while ((propName = system.GetNextSymbol()) != null)
    {
      SpawnProp(propName, rng);
    }
  }

  /// <summary>
  /// These are the six prefixes parsed at the start of each symbol in SpawnProp.
  /// </summary>
  internal const string controlChars = "|*-^+~";

  void SpawnProp(string propName, System.Random rng)
  {
    Vector3 sourcePos;
    var normal = Vector3.zero;
    float stepHeight;

    if (areaBox != null)
    {
      sourcePos = areaBox.bounds.min;
      stepHeight = areaBox.bounds.size.y;
    }
    else
    {
      sourcePos = transform.position;
      stepHeight = 4;
    }

    bool forceIdentity = false;
    bool forceRandom = false;
    bool forcePreflip = false;
    bool forceRotate = false;
    bool forcePostflip = false;
    bool forceArbitrary = false;

    var controlLength = 0;

    bool parseControls = true;
    while (parseControls)
    {
      parseControls = true;
      // Example: "^+rock" sets forcePreflip and forcePostflip and leaves controlLength at 2, so
      // the prop looked up is "rock".
      switch(propName[controlLength])
      {
        case '|':
          forceIdentity = true;
          controlLength++;
          break;
        case '*':
          forceRandom = true;
          controlLength++;
          break;
        case '-':
          forceRotate = true;
          controlLength++;
          break;
        case '+':
          forcePostflip = true;
          controlLength++;
          break;
        case '~':
          forceArbitrary = true;
          controlLength++;
          break;
        case '^':
          forcePreflip = true;
          controlLength++;
          break;

        default:
          parseControls = false;
          break;
      }
    }

    if (controlLength > 0)
    {
      propName = propName.Substring(controlLength);
    }

    var prop = WorldBuilder.instance.GetProp(propName);
    prop.transform.SetParent(transform, false);
    prop.transform.localPosition = Vector3.zero;

    RaycastHit hit;
    // The ray starts stepHeight above the spot and is stepHeight long, so it only hits ground
    // between the spot and that height.
    if (snapToGround && UnityEngine.Physics.Raycast(sourcePos + Vector3.up * stepHeight, -Vector3.up, out hit, stepHeight, LayerGround))
    {
      sourcePos.y = hit.point.y;
      normal = hit.normal;
    }
    prop.transform.position = sourcePos;

    if (forcePreflip)
    {
      // Preflip tilts the prop's up axis onto the ground normal and spins it in 90-degree steps;
      // the checks below then apply only the first of identity, random, rotate and postflip that
      // is set.
      prop.transform.rotation = Quaternion.FromToRotation(prop.transform.up, normal);
      prop.transform.Rotate(0, rng.Next(4) * 90f, 0);
    }

    if (forceIdentity)
    // do nothing, same orientation as prefab
    {
      prop.transform.localEulerAngles = Vector3.zero;
    }
    else
    if (forceRandom)
    // random orientation on 360 axis only
    {
      prop.transform.localEulerAngles = new Vector3(0, (float) rng.NextDouble()*360f, 0);
    }
    else
    if (forceRotate)
    // flip by 180 on Y axis
    {
      prop.transform.Rotate(0, 180f, 0);
    }
    else
    if (forcePostflip)
    // arbitrary orientation on 90 degree steps
    {
      prop.transform.Rotate(0, rng.Next(4) * 90f, 0);
    }

    // A '~' prefix turns off random scaling, so the code falls through to inheritScale's reset to
    // unit scale.
    if (randomScale && !forceArbitrary)
    // scale uniform
    {
      prop.transform.localScale = Vector3.one* Mathf.Lerp(minScale, maxScale, (float) rng.NextDouble());
    }
    else if (inheritScale)
    {
      prop.transform.localScale = Vector3.one;
    }

    prop.SetActive(true);
  }
}
