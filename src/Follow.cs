using UnityEngine;

/// <summary>
/// Keeps this object on another's position (not its rotation).
/// </summary>
public class Follow : MonoBehaviour
{
    public Transform follow;

    void LateUpdate()
    {
        if (follow != null)
        {
            transform.position = follow.position;
        }
    }
}
