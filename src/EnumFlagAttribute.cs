using UnityEngine;

/// <summary>
/// Marks an enum field as a set of flags, shown in the inspector under the given name as a
/// multiple choice. It changes nothing at run time.
/// </summary>
public class EnumFlagAttribute : PropertyAttribute
{
    public string enumName;

    public EnumFlagAttribute(string name)
    {
        enumName = name;
    }
}
