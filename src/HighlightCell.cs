/*
 * Marks one board cell: Init picks the background sprite for a map skin and SetColorHighlight
 * picks the border sprite for a team.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HighlightCell : MonoBehaviour
{
    public int index;
    public int cellIndex;
    public Text indexText;
    public SpriteRenderer borderHighlight;
    public Canvas uiCanvas;
    public Sprite[] highlightSprites;
    public Sprite[] backgroundCell;
    public SpriteRenderer backImage;

    public void Init(int MapSkinIndex)
    {
        backImage.sprite = backgroundCell[MapSkinIndex];
    }
    /// <summary>
    /// An index past the end of highlightSprites leaves the current border sprite.
    /// </summary>
    public void SetColorHighlight(int teamIndex)
    {
        if (teamIndex < highlightSprites.Length)
        {
            borderHighlight.sprite = highlightSprites[teamIndex];
        }
    }

    /// <summary>
    /// Starts from opaque red and lowers alpha by 1/frames each frame: 4 frames give 0.75, 0.5,
    /// 0.25 and 0, then the cell is deactivated.
    /// </summary>
    IEnumerator Fade(int frames)
    {
        Color newColor = Color.red;
        for (int i = 0; i < frames; i++)
        {
            newColor.a -= (1.0f / frames);
            newColor.a = Mathf.Clamp(newColor.a, 0f, 1f);
            indexText.color = newColor;
            yield return new WaitForEndOfFrame();
        }
        gameObject.SetActive(false);
    }
}
