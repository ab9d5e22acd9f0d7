/*
 * Hides the assigned container GameObject by deactivating it whenever TurnOff is called.
 */
using UnityEngine;

public class ArrowController : MonoBehaviour
{
    public GameObject container;

    public void TurnOff()
    {
        container.SetActive(false);
    }
}
