using UnityEngine;

/// <summary>
/// The battle scene's view controls: the camera and the lane picker, and which unit is selected.
/// </summary>
public class VisualManager : MonoBehaviour
{
    public CameraController camc;
    public LaneSelectionController laneSelectionController;

    public static VisualManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Shows the selected unit's power hints and, with follow, keeps the camera on it.
    /// </summary>
    public void SelectUnit(GameObject unit, bool follow)
    {
        HintViewer hintViewer = unit != null ? unit.GetComponent<HintViewer>() : null;
        if (hintViewer != null)
        {
            hintViewer.StartHint();
        }
        else
        {
            HintViewer.DisableAnyHint();
        }
        if (follow)
        {
            camc.StartFollow(unit, false);
        }
    }
}
