using UnityEngine;

public class SimpleRotate : MonoBehaviour
{
    public Vector3 axis;
    public float speed;

    // Start is called before the first frame update
    void Start()
    {
       
        
    }

    // Update is called once per frame
    void Update()
    {
        // rotation.y is a quaternion component, not an angle. Past ±0.6944444 the spin runs five
        // times faster.
        if(Mathf.Abs(transform.rotation.y) > 0.25 && Mathf.Abs(transform.rotation.y) > 0.6944444f)
        {
            transform.Rotate(axis * speed * 5 * Time.deltaTime);
        }
        else
        {
            transform.Rotate(axis * speed * Time.deltaTime);
        }
    }
}
