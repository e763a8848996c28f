/*
 * Fills one war lobby slot with a hero's Story-style avatar and, for tier 0, its localized name.
 * It also lights one of three element color objects.
 */
using Lanes;
using UnityEngine;
using Common;
using Model;
using Inventory;
using Messages;
using GameObject = UnityEngine.GameObject;

public class WarLobbySlotController : MonoBehaviour {
	
	public UI2DSprite heroIcon;
	public UILabel level_value;
	public bool isInvoker;
    public GameObject[] colors;
	
	void ResetValues()
	{
		if (level_value!=null)
		{
			level_value.text =string.Empty;
		}
		
		heroIcon.sprite2D = null;
	}

    void SetElementColor(string hero_name)
    {
        // At least three color objects are needed. Indexes 0, 1 and 2 stand for water, nature and
        // fire. Any other element leaves all of them off.
        if (colors.Length < 3)
            return;
        foreach (var item in colors)
        {
            item.SetActive(false);
        }
        string element = CardController.GetElement(hero_name);
        if (element == "water")            
            colors[0].SetActive(true);
        else if(element == "nature")
            colors[1].SetActive(true);
        else if(element == "fire")
            colors[2].SetActive(true);
    }
	
	public void SetHeroIconWarLobby(string heroName, int tier, int level)
	{
        ServiceMessages.Unit hero = Model.Unit.FindUnit(heroName, PlayerProfile.Instance.data);
        heroIcon.sprite2D = hero.GetAvatarS(isInvoker ? Lanes.Avatar.Story : Lanes.Avatar.Story);
		// The label shows the unit's localized name only when tier is 0; otherwise its text is
		// left unchanged.
		if(level_value!=null && tier == 0)
			level_value.text = InGame.Utils.LocUtils.Localize(Content.UnitsData[heroName].name);

        SetElementColor(heroName);
	}
	
	void OnClick()
	{
	}
}
