/*
 * Records a coin's type and shows only the shape object at that index, hiding all the others.
 */
using UnityEngine;

public class CoinController : MonoBehaviour
{
    public int type = 0;
    public GameObject[] Shapes;

    public void SetType(int x)
    {
        type = x;
        foreach (var item in Shapes)
        {
            item.SetActive(false);
        }
        Shapes[x].SetActive(true);
    }
}
