using UnityEngine;

/// <summary>
/// Stands in for the battle object of a view shown outside a battle (a menu's 3D unit), so its
/// effects know the side and kind of unit.
/// </summary>
public class FakeModel : MonoBehaviour
{
    public Common.GameObject model = new Common.GameObject();
}
