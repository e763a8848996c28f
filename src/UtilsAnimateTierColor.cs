using UnityEngine;

/// <summary>
/// Marks a widget of a hero's button with the unit type it stands for (its tier colours are art).
/// </summary>
public class UtilsAnimateTierColor : MonoBehaviour
{
    public Common.UnitType unitType;
}
