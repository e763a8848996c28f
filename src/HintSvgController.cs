using UnityEngine;

/// <summary>
/// Vector drawing of a power's hint: tinted with the hint's colour.
/// </summary>
public class HintSvgController : MonoBehaviour
{
    public Common.UnitType unitType;

    public void SetColor(Color color)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.material.color = color;
        }
    }
}
