/*
 * Turns the object about z in 60-degree jumps, sweeping 540 degrees a second: at 0.25 seconds, 135
 * snaps to 120.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    float angle = 0;
    float time = 0;
    public float DegreeStep = -0.1f;
    void Update()
    {
        time += Time.deltaTime;
        angle = time * 3 * 180;
        transform.eulerAngles = new Vector3(0, 0, ((int)(angle / 60)) * 60);
    }

}
