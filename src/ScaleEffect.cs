/*
 * Pulses localScale between minScale and maxScale, one leg every 1/speed seconds; z becomes 0.
 */
using UnityEngine;

public class ScaleEffect : MonoBehaviour
{
    public Vector2 minScale;
    public Vector2 maxScale;
    public float speed = 1f;

    void Update()
    {
        transform.localScale = Vector2.Lerp(minScale, maxScale, Mathf.PingPong(Time.time * speed, 1));
    }
}
