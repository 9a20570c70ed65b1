/*
 * Moves a ground piece forward once it passes x = -20, by three times its offset from its first
 * child.
 */
using UnityEngine;
public class GroundSpawner : MonoBehaviour
{
    float xDistance;
    public float fixedY = 0;

    void Start()
    {
        xDistance = (transform.position.x - transform.GetChild(0).position.x) * 3;
    }

    void Update()
    {
        if (transform.position.x <= -20)
        {
            transform.position = new Vector2(transform.position.x + xDistance, fixedY);
        }
    }
}
