/*
 * Editor tool that walks the hierarchy under this object depth first, parents before children,
 * giving every Renderer the LayerName sorting layer and a rising sortingOrder, so children draw
 * over parents and later siblings over earlier ones. ChangeLayerName only renames the layer on
 * SpriteRenderers, inactive ones included.
 */
using UnityEngine;

public class SpriteLayerFixer : MonoBehaviour
{
    public string LayerName = "Default";

    [ContextMenu("Sort Layers")]
    public void SortLayers()
    {
        int startIndex = 0;

        fixChildren(transform, ref startIndex);

        print("Sorting complete, max order: " + startIndex);
    }

    public void ChangeLayerName(string layerName)
    {
        var renderers = GetComponentsInChildren<SpriteRenderer>(true);

        foreach (var s in renderers)
        {
            s.sortingLayerName = layerName;
        }
    }

    private void fixChildren(Transform t, ref int startIndex)
    {
        // Every node uses up a number even without a Renderer, so a root without one leaves order
        // 0 unused.
        setLayer(t, startIndex++);

        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            fixChildren(child, ref startIndex);
        }
    }

    private void setLayer(Transform t, int order)
    {
        Renderer renderer = t.GetComponent<Renderer>();

        if (renderer != null)
        {
            renderer.sortingLayerName = LayerName;
            renderer.sortingOrder = order;
        }
        else
        {
            if (t.gameObject.activeInHierarchy == false)
            {
                Debug.LogWarning(t.gameObject + " is not active!");
            }
        }
    }
}
