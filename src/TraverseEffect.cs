/*
 * Moves localPosition from its Start value toward startPos plus moveVector, one leg every 1/speed
 * seconds, sliding back with pingPong or jumping back without it; z becomes 0.
 */
using UnityEngine;

public class TraverseEffect : MonoBehaviour
{
    public bool pingPong = true;
    public Vector2 moveVector = Vector2.left;
    private Vector2 startPos;
    public float speed = 1;

    void Start()
    {
        startPos = transform.localPosition;
    }

    void Update()
    {
        transform.localPosition = Vector2.Lerp(startPos, startPos + moveVector, pingPong ? Mathf.PingPong(Time.time * speed, 1) : Mathf.Repeat(Time.time * speed, 1));
    }
}
