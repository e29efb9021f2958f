/*
 * Sets target, or this object if none is assigned, active or inactive once in Awake from the theme
 * boolean's result.
 */
using UnityEngine;

public class ThemeEnableObject : ThemeSelectObject
{
    public ThemeSelectBool themeEnableStates;
    public GameObject target;

    void Awake()
    {
        if (target == null)
        {
            target = base.gameObject;
        }


        target.SetActive(themeEnableStates.result);
    }
}
