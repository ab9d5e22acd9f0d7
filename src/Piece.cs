/*
 * Displays one game piece from its logic object. Init picks the role sprite and arrow colour from
 * the player's role, sets the direction animation speed, and in team games marks the badge as own
 * or other team. DimPieceVisual and ChangeRolePieceVisual switch between a greyed, lower-sorted
 * look and an enlarged, highlighted one. Both raise or lower the badge sorting orders together, so
 * the badges stay above the piece.
 */
using UnityEngine;

public class Piece : MonoBehaviour
{
    [Header("Properties")]
    public SpriteRenderer spriteRenderer;
    public Sprite[] teamBadgeSprites;
    public Sprite[] roleSprites;
    public ParticleSystem particle;
    public SpriteRenderer highlightSpr;
    public TrailRenderer trail;
    public SpriteRenderer spriteRendererArrow;
    public Animator directionAnim;
    public Animator arrowAnim;

    public Norvenex.GameLogic.GameLogic.Piece target;
    public GameObject ringObj;
    public GameObject arrowBorder;
    /// <summary>
    /// Set in Init to each role-colour channel divided by 1.3, with alpha 1; role 0 gives about
    /// (0.769, 0.142, 0.214).
    /// </summary>
    private Color arrowDimColor;

    public BoardManager.ArrowState arrowCurrntState = BoardManager.ArrowState.Up;

    public SpriteRenderer teamBadge;
    public SpriteRenderer circleteamBadge;

    public GameObject teamBadgeContainer;

    public void Init(Norvenex.GameLogic.GameLogic.Piece p)
    {
        target = p;
        spriteRenderer.sprite = roleSprites[target.player.role];
        spriteRendererArrow.color = GetColor(target.player.role);
        // Scales playback so one move clip lasts moveAnimTime: a 1 second clip with moveAnimTime
        // 0.5 runs at speed 2.
        directionAnim.speed = GameController.Instance.boardManager.moveAnimationClip.length / GameController.Instance.boardManager.moveAnimTime;
        arrowDimColor = new Color(spriteRendererArrow.color.r / 1.3f, spriteRendererArrow.color.g / 1.3f, spriteRendererArrow.color.b / 1.3f);

        // With teamId -1 the badge objects are left as they are.
        if (target.player.teamId != -1)
        {
            teamBadgeContainer.gameObject.SetActive(true);
            circleteamBadge.color = GetColorTeam(target.player.role);
            // teamBadgeSprites[0] marks the local player's team and [1] any other team.
            if (GameController.Instance.gameLogic.myPlayer.teamId == target.player.teamId)
            {
                teamBadge.sprite = teamBadgeSprites[0];
            }
            else
            {
                teamBadge.sprite = teamBadgeSprites[1];

            }
        }
    }
    /// <summary>
    /// Must run after Init, since it reads target and arrowDimColor. It resets the scale to 1 and
    /// drops the sorting orders below the highlighted values.
    /// </summary>
    public void DimPieceVisual()
    {
        transform.localScale = new Vector3(1f, 1f, 1f);
        spriteRenderer.color = Color.grey;
        spriteRendererArrow.color = arrowDimColor;
        particle.gameObject.SetActive(false);
        highlightSpr.gameObject.SetActive(false);
        spriteRenderer.sortingOrder = 3;
        spriteRendererArrow.sortingOrder = 0;

        if (target.player.teamId != -1)
        {
            teamBadge.color = Color.grey;
            circleteamBadge.sortingOrder = 4;
            teamBadge.sortingOrder = 5;
        }

    }
    /// <summary>
    /// Reverses DimPieceVisual with emphasis: 1.1 scale, white sprite, and the particle and
    /// highlight shown in the role colour.
    /// </summary>
    public void ChangeRolePieceVisual()
    {
        transform.localScale = 1.1f * Vector3.one;
        spriteRenderer.color = Color.white;
        spriteRendererArrow.color = GetColor(target.player.role);
        particle.gameObject.SetActive(true);
        highlightSpr.gameObject.SetActive(true);
        spriteRenderer.sortingOrder = 5;
        spriteRendererArrow.sortingOrder = 1;
        highlightSpr.color = GetColor(target.player.role);

        if (target.player.teamId != -1)
        {
            teamBadge.color = Color.white;
            circleteamBadge.sortingOrder = 6;
            teamBadge.sortingOrder = 7;
        }
    }
    /// <summary>
    /// Called with the player's role in this class; 0 to 3 give fixed RGB colours and anything else
    /// gives white.
    /// </summary>
    public Color GetColor(int teamIndex)
    {
        switch (teamIndex)
        {

            case 0:
                return new Color(1.0f, 0.1843f, 0.2784f);
            case 1:
                return new Color(0.1843f, 1f, 0.2784f);
            case 2:
                return new Color(0.1843f, 0.937f, 1f);
            case 3:
                return new Color(1.0f, 0.643f, 0.384f);
            default:
                return Color.white;

        }
    }
    /// <summary>
    /// Same index mapping as GetColor but with hex-coded shades; any other index gives white.
    /// </summary>
    public Color GetColorTeam(int teamIndex)
    {
        switch (teamIndex)
        {

            case 0:
                return ColorSetter.CodeToColor("E70014");
            case 1:
                return ColorSetter.CodeToColor("4CAB00");
            case 2:
                return ColorSetter.CodeToColor("0C6EB5");
            case 3:
                return ColorSetter.CodeToColor("F86D00");
            default:
                return Color.white;
        }
    }
    public void TrailOn(bool on)
    {
        trail.gameObject.SetActive(on);
    }

    /// <summary>
    /// The ring and the arrow border always switch together.
    /// </summary>
    public void RingOn(bool on)
    {
        ringObj.SetActive(on);
        arrowBorder.SetActive(on);
    }
}
