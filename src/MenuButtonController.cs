using UnityEngine;

/// <summary>
/// A header button: a click makes its panel the current one; the more-options button opens no panel.
/// </summary>
public class MenuButtonController : MonoBehaviour
{
    public GameObject panel;
    public bool bIsMoreOptions;

    void OnClick()
    {
        if (!bIsMoreOptions)
        {
            PanelHeaderManager.instance.SetCurrentPanel(panel, gameObject);
        }
    }
}
