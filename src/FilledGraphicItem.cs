/*
 * Base for UI items made of a root Transform and an ordered list of Graphic components that
 * subclasses register. FillGraphics passes its i-th argument to Set on the i-th registered
 * graphic. Arguments must follow AddGraphic order and must not outnumber the graphics, or indexing
 * throws.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

abstract class FilledGraphicItem
{
    protected Transform root;
    List<Graphic> graphics;

    public FilledGraphicItem(Transform root)
    {
        graphics = new List<Graphic>();
        this.root = root;
    }

    public Transform transform
    {
        get
        {
            return root;
        }
    }

    public bool active
    {
        get
        {
            return root.gameObject.activeSelf;
        }
    }

    protected void AddGraphic(Graphic graphic)
    {
        graphics.Add(graphic);
    }

    protected virtual void FillGraphics(params object[] content)
    {
        for (int i = 0; i < content.Length; i++)
        {
            graphics[i].Set(content[i]);
        }
    }

    public void SetActive(bool on)
    {
        root.gameObject.SetActive(on);
    }
}
