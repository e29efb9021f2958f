/*
 * Pool of Unity components addressed by index. Reading an index at or beyond Count clones the
 * template under parent until that index exists, and activates each clone. Items are never
 * removed. When only a template is given, the template is hidden. When an array is given, its
 * first element is the template and all elements keep their positions from 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicIndexedPool<T> where T : Component
{
    List<T> pool;
    Transform parent;
    T template;

    public DynamicIndexedPool(T template)
    {
        this.template = template;
        template.gameObject.SetActive(false);
        pool = new List<T>();
        parent = template.transform.parent;
    }

    public DynamicIndexedPool(T template, Transform parent)
    {
        this.template = template;
        template.gameObject.SetActive(false);
        pool = new List<T>();
        this.parent = parent;
    }

    public DynamicIndexedPool(T[] pool)
    {
        this.template = pool.First();
        this.pool = new List<T>(pool);
        parent = template.transform.parent;
    }

    public DynamicIndexedPool(T[] pool, Transform parent)
    {
        this.template = pool.First();
        this.pool = new List<T>(pool);
        this.parent = parent;
    }

    public T this[int index]
    {
        get
        {
            return Get(index);
        }
        protected set
        {
        }
    }

    public int Count
    {
        get
        {
            return pool.Count;
        }
    }

    T Get(int index)
    {
        // For example, with Count 2, reading index 4 creates clones at 2, 3 and 4 and then returns
        // the one at 4.
        while (index >= pool.Count)
        {
            var newItem = Object.Instantiate(template, parent);
            newItem.gameObject.SetActive(true);
            pool.Add(newItem);
        }
        return pool[index];
    }
}
