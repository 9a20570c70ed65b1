using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public static CameraShake cameraShake;

    void Awake()
    { cameraShake = this;}

    /// <summary>
    /// Jitters the camera by up to amount on x and y each frame for duration seconds, then puts it
    /// back where it stood.
    /// </summary>
    public static void Shake(float duration, float amount)
    {
        cameraShake.StartCoroutine(cameraShake.IEShake(duration, amount));
    }

    IEnumerator IEShake(float duration, float amount)
    {
        Vector3 originalPosition = transform.position;
        for (float elapsed = 0; elapsed < duration; elapsed += Time.deltaTime)
        {
            transform.position = originalPosition + new Vector3(Random.Range(-amount, amount), Random.Range(-amount, amount), 0);
            yield return null;
        }
        transform.position = originalPosition;
    }
}
