/*
 * Places pooled objects at random spawn points in an endless loop, with optional random rotation
 * about y, and enables their movement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectSpawner : MonoBehaviour
{
    [SerializeField] Transform[] SpawnPoints;

    public ObjectsPooler pooler;
    public float Interval;
    public bool RandomRotate=false;

    /// <summary>
    /// Each call starts another independent loop, and this class never stops one.
    /// </summary>
    public void StartSpawn()
    {
        StartCoroutine(Spawn());
    }

    IEnumerator Spawn()
    {
        while (true)
        {
            Transform pooledObject = pooler.GetpooledObject().transform;
            // The integer overload of Random.Range excludes its upper bound, so every spawn point
            // can be chosen.
            pooledObject.position = SpawnPoints[Random.Range(0, SpawnPoints.Length)].position;
            if (RandomRotate){
                pooledObject.GetChild(0).localRotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
            }
            else
            {
                pooledObject.GetChild(0).localRotation = Quaternion.identity;
            }
            pooledObject.GetComponent<UnitMovements>().enabled = true;
            pooledObject.gameObject.SetActive(true);
            // The wait shrinks as speed rises: Interval 2 at LevelSpeed 1.5 waits about 1.33 s.
            yield return new WaitForSeconds(Interval / GameManager.gameManager.LevelSpeed);
        }
    }
}
