using UnityEngine;

/// <summary>
/// Capture bar of a control bonus: how far the local side holds it (0 to 1) and the bonus's icon.
/// </summary>
public class ControlBonusUI : MonoBehaviour
{
    public UIBasicSprite domination;
    public UISprite icon;

    public void SetDomination(float value)
    {
        domination.fillAmount = value;
    }

    public void SetIcon(string bonusName)
    {
        icon.spriteName = bonusName;
    }
}
