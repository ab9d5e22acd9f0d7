/*
 * Maps the skeleton's original material to the first character skin once at Start, so the Spine
 * character renders with that skin.
 */
using Spine.Unity;
using UnityEngine;
public class SnakeTest : MonoBehaviour
{
    public Material[] characterSkins;
    public SkeletonAnimator skeletonAnimator;
    public Material originalMaterial;

    private void Start()
    {
        skeletonAnimator.CustomMaterialOverride.Add(originalMaterial, characterSkins[0]);
    }

    private void Update()
    {
    }
}
