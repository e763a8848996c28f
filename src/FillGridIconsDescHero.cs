using UnityEngine;

/// <summary>
/// The info icons of the current hero: one icon per skill, its sprite named by the skill id.
/// </summary>
public class FillGridIconsDescHero : MonoBehaviour
{
    public UIGrid grid;
    public GameObject iconPrefab;

    public void populateIcons()
    {
        NGUITools.DestroyChildren(grid.transform);
        foreach (var skill in Lanes.Content.UnitsData[CurrentHero.id].skills)
        {
            NGUITools.AddChild(grid.gameObject, iconPrefab).GetComponent<UISprite>().spriteName = skill.id;
        }
        grid.Reposition();
    }
}
