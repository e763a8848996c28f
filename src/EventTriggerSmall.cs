using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Small UIEvent trigger.
/// </summary>

public class EventTriggerSmall : MonoBehaviour
{
	static public EventTriggerSmall current;
	public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>
    /// Whether the collider is currently active.
    /// </summary>

    public bool isColliderEnabled
    {
        get
        {
            // If a 3D collider exists, its enabled state decides, even when a 2D one is present.
            Collider c = GetComponent<Collider>();
            if (c != null) return c.enabled;

            Collider2D c2 = GetComponent<Collider2D>();
            return (c2 != null && c2.enabled);
        }
    }

	/// <summary>
	/// Perform the actual callback.
	/// </summary>

	void OnClick ()
	{
		// Fires only with an enabled collider. Handlers can read current to find the sender, and a
		// click arriving while handlers run is ignored.
		if (current == null && isColliderEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}
