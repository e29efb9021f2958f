using System;
using UnityEngine;

/// <summary>
/// A season asset. SeasonsBase loads each one and calls BuildSeason, which must fill in season.
/// </summary>
public abstract class SeasonsObjectBase : ScriptableObject
{
    [NonSerialized]
    public Season season;

    public abstract void BuildSeason();
}
