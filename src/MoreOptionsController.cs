using UnityEngine;

/// <summary>
/// The header's more-options button and the options it holds open.
/// </summary>
public class MoreOptionsController : MonoBehaviour
{
    public GameObject options;

    public void Hide()
    {
        options.SetActive(false);
    }
}
