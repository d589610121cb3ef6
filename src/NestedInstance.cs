/*
 * Keeps exactly one instance of the prefab as this object's child, building it in Awake or on the
 * first Init call. Init clears any existing children, creates the copy and caches it, so later
 * calls return the same object. Because the cache field is not serialized, a reload rebuilds the
 * child.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class NestedInstance : MonoBehaviour
{
    public GameObject prefab;

    GameObject instance;

    public GameObject Init()
    {
        if (instance == null)
        {
            // Children are cleared before the new copy is made, so any leftover copies are
            // removed.
            RemoveAllChild();

            GameObject obj = Instantiate(prefab);
            Quaternion rot = obj.transform.localRotation;
            Vector3 scale = obj.transform.localScale;

            obj.transform.SetParent(transform, false);
            obj.transform.localPosition = Vector3.zero;

            obj.transform.localScale = scale;
            obj.transform.localRotation = rot;

            instance = obj;
        }

        return instance;
    }

    public T Init<T>()
    {
        Init();

        // Only the instance's root object is searched for the component.
        return instance.GetComponent<T>();
    }

    void Awake()
    {
        Init();
    }

    public void RemoveAllChild()
    {
        var children = new List<Transform>();

        // Children are collected first, since destroying them during the loop would shift the
        // indices.
        for (int i = 0; i < transform.childCount; ++i)
        {
            children.Add(transform.GetChild(i));
        }

        foreach (var child in children)
        {
            DestroyImmediate(child.gameObject);
        }
    }
}
