using UnityEngine;

/// <summary>
/// The light put on a unit that launches its power; it follows the unit until switched off.
/// </summary>
public class SpotlightController : MonoBehaviour
{
    private Projector projector;
    private Transform target;

    void Awake()
    {
        projector = GetComponent<Projector>();
    }

    public void EnableSpotlight(GameObject targetObj, Color color)
    {
        target = targetObj != null ? targetObj.transform : null;
        projector.material.color = color;
        projector.enabled = target != null;
    }

    public void DisableSpotlight()
    {
        target = null;
        projector.enabled = false;
    }

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = new Vector3(target.position.x, transform.position.y, target.position.z);
        }
    }
}
