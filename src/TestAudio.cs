/*
 * Plays environment sound effect 0 through AudioManager when test is called.
 */
using UnityEngine;

public class TestAudio : MonoBehaviour
{
    public void test()
    {
        AudioManager.PlayEnvSFX(0);
    }
}
