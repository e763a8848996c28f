using UnityEngine;

/// <summary>
/// View of a tower: it takes the hint marks of powers aimed at it and leaves the scene a while
/// after it falls.
/// </summary>
public class TowerView : MonoBehaviour
{
    public float destroyTime = 3f;

    private HintTarget hintTarget;

    public void SetHintState(HintTarget.TargetState state, Color color)
    {
        if (hintTarget == null)
        {
            hintTarget = new HintTarget(gameObject);
        }
        hintTarget.SetHintState(state, color);
    }

    void OnViewDestroyed(Common.ViewEventArgs args)
    {
        if (hintTarget != null)
        {
            hintTarget.SetHintState(HintTarget.TargetState.Disabled, Color.clear);
        }
        Invoke("Hide", destroyTime);
    }

    void Hide()
    {
        gameObject.SetActive(false);
    }
}
