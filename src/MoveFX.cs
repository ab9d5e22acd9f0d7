/*
 * Plays the piece-move sound whenever PlayMoveFX is called.
 */
using UnityEngine;

public class MoveFX : MonoBehaviour
{
    public void PlayMoveFX()
    {
		AudioManager.PlayMovePiece();
    }
}
