/*
 * Shows the player's chosen wish as either a material icon or a unit token icon, and tells the
 * server when the choice changes. Start hides both icons and then restores the wish stored in the
 * profile through SetWish, which picks which of the two objects to show.
 */
using UnityEngine;
using System.Linq;

namespace Inventory {
public class WishController : MonoBehaviour {

    public UISprite materialSprite;
    public UISprite tokenSprite;
    public GameObject materialGameObject;
    public GameObject tokenGameObject;

    public void Start() {
        Clear();
        var profile = PlayerProfile.Instance.data;
        SetWish(profile.pub.wish);
    }

    public void SetWish (string name) {
        if (string.IsNullOrEmpty (name)) {
            return;
        }
        var profile = PlayerProfile.Instance.data;
        // Only a name that differs from the stored wish is sent, so the Start call with the stored
        // value sends nothing.
        if (name != profile.pub.wish) {
            Lanes.ClientSession.instance.Send ("ProfileSetWish", name);
        }
        Clear ();
        if (Lanes.Content.Materials.Values.Any(m => m.icon == name)) {
            var material = Lanes.Content.Materials
                .Where(m => m.Value.icon == name).FirstOrDefault().Value;
            materialSprite.spriteName = material.icon;
            materialGameObject.SetActive(true);
        }
        else {
            var unitData = Lanes.Content.UnitsData.Values
                .Where(o => o.token_name == name).FirstOrDefault();
            // A name that matches neither a material icon nor a unit token leaves both icons
            // hidden.
            if (unitData != null) {
                tokenSprite.spriteName = name + "_token2d";
                tokenGameObject.SetActive(true);
            }
        }
    }

    public void Clear () {
        materialGameObject.SetActive (false);
        tokenGameObject.SetActive (false);
    }
}

}
