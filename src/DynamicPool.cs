/*
 * Reuses components by active state. Get returns the first pooled item whose GameObject is
 * inactive, otherwise it clones the template under parent. It runs onInitialization only on new
 * clones. Release deactivates and reparents an item, and Get does not reactivate it.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicPool<T> where T : Component
{
    List<T> pool;
    T template;
    Transform parent;

    public DynamicPool(T template, Transform parent = null)
    {
        this.template = template;
        pool = new List<T>();
        this.parent = parent;
    }

    public T Get(System.Action<T> onInitialization = null)
    {
        foreach (var item in pool)
        {
            if (!item.gameObject.activeSelf)
            {
                return item;
            }
        }
        T newItem = Object.Instantiate(template, parent);
        if (onInitialization != null) onInitialization(newItem);
        pool.Add(newItem);
        return newItem;
    }

    public void Release(T item)
    {
        item.gameObject.SetActive(false);
        // Returns the item under the pool's parent, which is null by default.
        item.transform.parent = this.parent;
    }
}
