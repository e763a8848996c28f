using UnityEngine;

/// <summary>
/// Held down, the selected hero retreats; let go (or any other order), it stops.
/// </summary>
public class RetreatButtonController : MonoBehaviour
{
    private bool retreating;

    public static RetreatButtonController Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void OnPress(bool pressed)
    {
        if (pressed)
        {
            retreating = true;
            GameManager.Instance.OnRetreatUnitStart();
        }
        else
        {
            StopRetreat();
        }
    }

    public void StopRetreat()
    {
        if (retreating)
        {
            retreating = false;
            GameManager.Instance.OnRetreatUnitStop();
        }
    }
}
