/*
 * Loops a sprite animation on an image at a fixed frame rate.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingController : MonoBehaviour
{
    public Image target;
    public int framesPerSecond = 15;

    public Sprite[] frames;

    void Update()
    {
        // frames must not be empty. Example: at 2.3 s and 15 fps there are 34 frames elapsed, and
        // 34 % 12 gives index 10.
        int index = (int)(Time.time * framesPerSecond) % frames.Length;
        target.sprite = frames[index];
    }
}
