/*
 * Swings the object about z in a sine wave of up to rotaionDeg degrees either way, from a
 * coroutine started in Start; StopRotate stops it and resets the rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotatorEffect : MonoBehaviour
{
    public float moveSpeed = 10;
    public float rotaionDeg = 10;

    private Coroutine rotateRoutine;

    private void Start()
    {
        StartRotate();
    }

    public void StopRotate()
    {
        transform.rotation = Quaternion.identity;
        if (rotateRoutine != null)
        {
            StopCoroutine(rotateRoutine);
        }
    }

    public void StartRotate()
    {
        // The int overload excludes the max, so the phase speed is 20 to 29 radians per second,
        // one full swing taking about 0.2 to 0.3 seconds.
        moveSpeed = UnityEngine.Random.Range(20, 30);
        rotateRoutine = StartCoroutine(ObjectRotate());
    }

    IEnumerator ObjectRotate()
    {
        float timer = 0;
        while (true)
        {
            float angle = Mathf.Sin(timer) * rotaionDeg;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            timer += Time.deltaTime * moveSpeed;
            yield return null;
        }
    }
}
