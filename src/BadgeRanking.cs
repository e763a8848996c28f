using UnityEngine;

/// <summary>
/// One star slot of the rank's row on the result screen.
/// </summary>
public class BadgeRanking : MonoBehaviour
{
    public enum TypeEnum
    {
        Shadow,
        Current,
        Won,
        Lost
    }

    public UISprite sprite;

    private TypeEnum type;

    void Awake()
    {
        if (sprite == null)
        {
            sprite = GetComponent<UISprite>();
        }
    }

    /// <summary>
    /// The slot's sprite is named after its kind ("badge_Current", ...).
    /// </summary>
    public TypeEnum Type
    {
        get { return type; }
        set
        {
            type = value;
            sprite.spriteName = "badge_" + value;
        }
    }

    /// <summary>
    /// A lost star burns away, leaving an empty slot.
    /// </summary>
    public void Burn()
    {
        Type = TypeEnum.Shadow;
    }
}
