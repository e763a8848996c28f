/*
 * Fills one inventory card for a hero unit and routes clicks on it to the hero profile. The card
 * shows the avatar sprite and atlas, a level label, an element color frame, the upgrade progress
 * bar and notification markers. Locked units (level 0) get the grayscale atlas and the locked
 * frame, with level and bar hidden; unlocked units get the color atlas and their element's frame.
 * Units at the maximum level swap the level label for a max-level label and hide the bar.
 * DrawToWish reads the stored token name when the card is dropped on the wish list.
 */
using Common;
using InGame.Utils;
using ServiceMessages;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

namespace Inventory {
public class CardController : MonoBehaviour
{
    public UISprite avatar;
    public GameObject locked, notification, new_notification, readyEffect;
    public GameObject[] colors;//0 water 1 nature 2 fire
    public UILabel labelMaxLevel, levelValue;
    public UISprite bar_fill;

    [HideInInspector]
    public string tokenName;
    string unit_name;
    public UIAtlas atlasBW;
    public UIAtlas atlasColor;

    public void InitWithUnit(ServiceMessages.Unit unit, ServiceMessages.PlayerProfileData playerProfile)
    {
        tokenName = Lanes.Content.UnitsData[unit.name].token_name;
        unit_name = unit.name;
        new_notification.SetActive(unit.isNew);
        avatar.spriteName = unit_name + "_avatar";
        locked.SetActive(unit.level == 0);
        if (unit.level == 0)
        {
            avatar.atlas = atlasBW;
            SetElementColor("locked");
            levelValue.gameObject.SetActive(false);
            bar_fill.gameObject.SetActive(false);
        }
        else
        {
            avatar.atlas = atlasColor;
            levelValue.text = LocUtils.Localize("TID_LEVEL_CHAR")+ unit.level.ToString();
            SetElementColor(unit_name);
            levelValue.gameObject.SetActive(true);
            bar_fill.gameObject.SetActive(true);
        }
        // The fill is computed even when the bar is hidden, because the markers below read it. An
        // exactly full bar lights both the notification and the ready effect. The notification
        // also lights for any available upgrade. New units show neither marker.
        bar_fill.fillAmount = FillBarRequeriments.fillBar(unit.name, FillBarRequeriments.Type.Unit);
        notification.SetActive((bar_fill.fillAmount == 1 || Model.Unit.AnyUpgradeAvailable(unit.name, playerProfile, Lanes.Content.Parser)) && !unit.isNew);
        readyEffect.SetActive((bar_fill.fillAmount == 1) && !unit.isNew);

		// This runs after the branches above, so for max-level units it overrides their label and
		// bar visibility.
		if(labelMaxLevel != null && unit != null && unit.level == Lanes.Content.Globals.GetInt("MAX_UNIT_LEVEL")){
            levelValue.gameObject.SetActive(false);
			labelMaxLevel.gameObject.SetActive(true);
			labelMaxLevel.text = LocUtils.Localize("TID_MAX_LEVEL");
			labelMaxLevel.color = Color.white;
            bar_fill.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// colors is indexed 0 water, 1 nature, 2 fire and 3 locked. All four are hidden first, so at
    /// most one stays visible. An element other than the three named leaves none shown.
    /// </summary>
    void SetElementColor(string hero_name){
        foreach (var color in colors){
            color.SetActive(false);
        }
        if (hero_name == "locked")
        {
            colors[3].SetActive(true);
        }
        else
        {
            string element = GetElement(hero_name);
            if (element == "water"){
                colors[0].SetActive(true);
            }
            else if (element == "nature"){
                colors[1].SetActive(true);
            }
            else if (element == "fire"){
                colors[2].SetActive(true);
            }
        }
    }

    public string GetTokenName()
    {
        return tokenName;
    }

    /// <summary>
    /// An unknown unit logs an error and falls back to nature. Otherwise the element's name is
    /// lowercased to match the strings compared in SetElementColor.
    /// </summary>
    public static string GetElement(string unit_name){
        if (!Lanes.Content.UnitsData.ContainsKey (unit_name)) {
            Debug.Log ("ERROR: La unit: '" + unit_name + "' no se encuentra en CoreContent.Units");
            return "nature";
        } else {
            return Lanes.Content.UnitsData[unit_name].element.ToString().ToLowerInvariant();
        }
    }

    public void OnClick()
    {
        // Passing true makes PanelHeaderManager save the team configuration while opening the
        // profile.
        PanelHeaderManager.instance.HeroButtonClicked(unit_name, true);
    }
}
}
