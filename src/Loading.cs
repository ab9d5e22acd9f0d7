using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty component with no behaviour.
/// </summary>
public class Loading : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }
}
