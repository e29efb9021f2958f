/*
 * Hides its own object during a section generation when the section's mode flags do not meet the
 * required modes, and shows it again on teardown. Registration with the parent WorldSection
 * happens once per teardown cycle, because TearDown clears section.
 */
using System;
using UnityEngine;

public class SectionModeProp : MonoBehaviour
{
  [Tooltip("A space separated list of required modes.\nPrefix with '!' to require the section NOT be in a particular mode.")]
  public string modeRequirements;
  private ConditionFlags modeRequirementFlags;
  private WorldSection section;

  void Awake()
  {
    var rules = WorldBuilder.GetRules();
    modeRequirementFlags = rules.GetModeFlags(modeRequirements.Split(' '));
  }

  void OnEnable()
  {
    if (section != null) return;

    section = GetComponentInParent<WorldSection>();
    if (section == null) return;

    section.OnTearDown(TearDown);
    section.OnGenerate(Generate);
  }

  void Generate(System.Random rng)
  {
    if (!modeRequirementFlags.SatisfiedBy(section.modeFlags))
    {
      gameObject.SetActive(false);
    }
  }

  void TearDown()
  {
    section = null;

    if (!gameObject.activeSelf)
    {
      gameObject.SetActive(true);
    }
  }
}
