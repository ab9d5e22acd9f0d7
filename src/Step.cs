/*
 * Unity component holding a sprite renderer, highlight object and number.
 */
using UnityEngine;

public class Step : MonoBehaviour
{
    public SpriteRenderer spr;
    public GameObject highlight;
    public int num;
}
