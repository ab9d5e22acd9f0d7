/*
 * Puts a random clip from audioClips on the shared audioSource and returns it; a null or empty
 * array leaves the clip unchanged.
 */
using UnityEngine;

public class SFXSource : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] audioClips;

    public AudioSource GetSourceRandomed()
    {
        if (audioClips != null && audioClips.Length > 0)
        {
            audioSource.clip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];
        }

        return audioSource;
    }
}
