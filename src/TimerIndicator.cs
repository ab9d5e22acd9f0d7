/*
 * Plays the timer sound through AudioManager whenever PlaySound is called.
 */
using UnityEngine;

public class TimerIndicator : MonoBehaviour
{
    public void PlaySound()
    {
        AudioManager.PlayTimer();
    }
}
