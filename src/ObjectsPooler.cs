/*
 * Keeps reusable instances of one prefab under the current stage's parent. An inactive instance
 * counts as free, and callers activate whatever they take.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectsPooler : MonoBehaviour
{
    public static ObjectsPooler instance;
    public GameObject pooledObject;
    public int pooledAmount = 10;
    public bool willGrow = true;

    public List<GameObject> pooledObjects;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        pooledObjects = new List<GameObject>();
        for (int i = 0; i < pooledAmount; i++)
        {
            // This needs GameManager's current stage to be set before this Start runs.
            GameObject obj = Instantiate(pooledObject, GameManager.gameManager.currentStage.PooledObjectsParent);
            obj.SetActive(false);
            pooledObjects.Add(obj);
        }
    }

    public GameObject GetpooledObject()
    {
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            if (!pooledObjects[i].activeInHierarchy)
            {
                return pooledObjects[i];
            }
        }

        // When every instance is busy, a new one is added and left as instantiated rather than
        // deactivated; with growth off, the caller gets null.
        if (willGrow)
        {
            GameObject obj = Instantiate(pooledObject, GameManager.gameManager.currentStage.PooledObjectsParent);
            pooledObjects.Add(obj);
            return obj;
        }

        return null;
    }
}
