/*
 * Reuses deactivated components instead of destroying them. Returned objects are deactivated and
 * parented under the shared free-list object.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool<T> where T : Component
{
    List<T> freeList = new List<T>();

    public T instantiate(T prefab)
    {
        T obj;
        if (freeList.Count > 0)
        {
            // The most recently freed object is reused first. Taking it from the end avoids
            // shifting the list.
            obj = freeList[^1];
            freeList.RemoveAt(freeList.Count - 1);
        }
        else
        {
            obj = Object.Instantiate(prefab);
        }
        obj.gameObject.SetActive(true);
        return obj;
    }

    public void destroy(T obj)
    {
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(SystemHolder.instance.freeListObject.transform);
        freeList.Add(obj);
    }
}
