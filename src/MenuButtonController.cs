using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A header button: a click makes its panel the current one; the more-options button opens no panel.
/// </summary>
public class MenuButtonController : MonoBehaviour
{
    public GameObject panel;
    public bool bIsMoreOptions;

    /// <summary>
    /// Leftovers of the panel being left (e.g. the copies a mission reward's claim animation plays on): destroyed when
    /// another panel is chosen.
    /// </summary>
    internal static readonly List<GameObject> garbage = new List<GameObject>();

    void OnClick()
    {
        if (!bIsMoreOptions)
        {
            foreach (GameObject go in garbage)
                if (go)
                    Destroy(go);
            garbage.Clear();
            PanelHeaderManager.instance.SetCurrentPanel(panel, gameObject);
        }
    }
}
