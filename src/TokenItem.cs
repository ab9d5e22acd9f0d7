/*
 * Animates one collectible token on the board. Init places it and spawns it after a random delay.
 * Collect records the collector's count in boardManager.playersToken. If the role of the panel
 * passed to Init collected the token, it flies to that panel's token slot; otherwise it is removed
 * and the collector's panel count is updated.
 */
using UnityEngine;
using Norvenex.GameLogic;
using Norvenex.GameMessage;

public class TokenItem : MonoBehaviour
{
    public Animator animator;
    [HideInInspector()]
    public int id;

    float movementDuration = 0.6f;

    PlayerInfoUI currentPlayer;

    public MeshRenderer meshRendrer;
    public AnimationClip tokenAnimation;
    public AnimationClip movetokenAnimation;
    public GameObject glow;

    public void Init(Vector2 pos, PlayerInfoUI playerInfoUI)
    {
        transform.position = pos;
        currentPlayer = playerInfoUI;

        // Both draws give 0, 1 or 2, since the integer Range excludes its upper bound.
        int idleVariant = UnityEngine.Random.Range(0, 3);
        int delay = UnityEngine.Random.Range(0, 3);
        animator.SetInteger("Idle", idleVariant);
        StartCoroutine(Utils.DoDelayed(delay, () =>
        {
            animator.SetTrigger("Spawn");
            meshRendrer.sortingLayerName = "Piece";
            glow.gameObject.SetActive(true);
        }));
    }

    public void Collect(int teamIndex, Norvenex.GameLogic.TokenItem.Event tokenEvent)
    {
        GameController.Instance.boardManager.playersToken[teamIndex] = tokenEvent.collecterTokens;
        glow.SetActive(false);
        // teamIndex is compared with a role here and is used as a role index into playersInfo.
        if (currentPlayer.data.role != teamIndex)
        {
            animator.SetTrigger("CollectOther");
            // Layer 5 is Unity's built-in UI layer, so together with the HUD sorting layer the
            // token draws over the board during its collect clip.
            gameObject.layer = 5;
            meshRendrer.sortingLayerName = "HUD";
            meshRendrer.sortingOrder = 2;
            StartCoroutine(Utils.DoDelayed(tokenAnimation.length, () =>
            {
                Destroy();
                OppPlayersCollecting(teamIndex, tokenEvent);
            }));
        }
        else
        {
            // First token for this panel: shows its token container and swaps the plain dim image
            // for the token dim image.
            if (!currentPlayer.tokenContainer.activeSelf)
            {
                currentPlayer.tokenContainer.SetActive(true);
                currentPlayer.dimImage.gameObject.SetActive(false);
                currentPlayer.dimImageToken.gameObject.SetActive(true);
            }
            animator.SetTrigger("Collect");
            CurrentPlayerCollecting(tokenEvent);
        }
        AudioManager.PlayPickup();
    }

    void OppPlayersCollecting(int role, Norvenex.GameLogic.TokenItem.Event tokenEvent)
    {
        var player = GameController.Instance.boardManager.playersInfo[role];
        if (!player.tokenContainer.activeSelf)
        {
            player.tokenContainer.SetActive(true);
        }
        player.tokenCount.text = tokenEvent.collecterTokens.ToString();
    }

    void CurrentPlayerCollecting(Norvenex.GameLogic.TokenItem.Event tokenEvent)
    {
        gameObject.layer = 5;
        meshRendrer.sortingLayerName = "HUD";
        meshRendrer.sortingOrder = 2;
        // Sequence: wait for the collect clip, move to 2 units below tokenPlace in
        // movetokenAnimation.length / 2.2, wait half that clip, then show the count and destroy
        // the token. A 1.1 s clip gives a 0.5 s move and a 0.55 s wait.
        StartCoroutine(Utils.DoDelayed(tokenAnimation.length, () =>
        {
            var pos = currentPlayer.tokenPlace.position;
            StartCoroutine(Utils.MoveItem(transform, new Vector2(pos.x, pos.y - 2f), movetokenAnimation.length / 2.2f, () =>
            {
                StartCoroutine(Utils.DoDelayed(movetokenAnimation.length / 2, () =>
                {
                    currentPlayer.tokenCount.text = tokenEvent.collecterTokens.ToString();
                    Destroy();
                }));
            }));
        }));
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }

    [ContextMenu("Test")]
    public void Test()
    {
        animator.SetTrigger("Collect");
    }
}
