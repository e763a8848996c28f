using UnityEngine;

/// <summary>
/// The menu scene's state: the panel PanelHeaderManager makes current is the one shown.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    public static MainMenuController instance;

    void Awake()
    {
        instance = this;
    }

    public void SetNewState(GameObject panel)
    {
        NGUITools.SetActive(panel, true);
    }
}
