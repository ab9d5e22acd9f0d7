/*
 * Holds two inspector settings, a scroll bar width and a log limit, and no behavior.
 */
using UnityEngine;

public class LogHandler : MonoBehaviour
{
    public float scrollBarWidth = 20f;
    public int logLimit = 200;
}
