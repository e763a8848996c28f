/*
 * Fills an NGUI grid with one row for each required token and each required material in a bundle.
 * Each row has an icon and a "have/needed" label coloured by whether the player owns enough. Token
 * counts are looked up by hero name and material counts by material id.
 */
using UnityEngine;
using ServiceMessages;

public class GridBundles : MonoBehaviour {

    public GameObject prefab;
    UIGrid grid;

    public void Initialize(Bundle bundle,string heroName) {
        grid = GetComponent<UIGrid>();
        // Old rows are removed first, so repeated calls do not stack rows from earlier bundles.
        NGUITools.DestroyChildren(grid.transform);
        Debug.Log(bundle.tokens);
        foreach (Token bundle_token in bundle.tokens)
        {
            // Entries with zero or negative quantity get no row.
            if(bundle_token.quantity <= 0)
                continue;
            Debug.Log(heroName);
            GameObject row = NGUITools.AddChild(grid.gameObject,prefab);
            UILabel label = row.transform.FindChild("current_value").GetComponent<UILabel>();
            UISprite icon = row.transform.FindChild("icon").GetComponent<UISprite>();
            icon.spriteName = bundle_token.id +"_token2d";
            int tokens_needed = bundle_token.quantity;
            // The count is looked up for heroName, not for bundle_token.id, so every token row
            // compares against the hero's token count.
            SetTokenValue(heroName, tokens_needed, label);
        }

        foreach (ServiceMessages.Material bundle_material in bundle.materials)
        {
            if (bundle_material.quantity <= 0)
                continue;
            GameObject row = NGUITools.AddChild(grid.gameObject, prefab);
            UILabel label = row.transform.FindChild("current_value").GetComponent<UILabel>();
            UISprite icon = row.transform.FindChild("icon").GetComponent<UISprite>();
            icon.spriteName = bundle_material.icon;
            SetMaterialValue(bundle_material.id, bundle_material.quantity,  label);
        }

        grid.Reposition();
    }

    void SetTokenValue(string hero,int tokens_needed, UILabel label) {
        int tokens = Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Lanes.Content.Parser, hero);
        // NGUI colour codes show the owned count in green when it covers the need and in red when
        // it does not, followed by a white "/needed". For example, 3 owned of 5 gives a red "3"
        // and then a white "/5".
        if (tokens >= tokens_needed)
            label.text = "[B5FF49FF]" + tokens.ToString() + "[FFFFFFFF]/" + tokens_needed;
        else
            label.text = "[D51D1DFF]" + tokens.ToString() + "[FFFFFFFF]/" + tokens_needed;
    }

    void SetMaterialValue(string mat_id, int materials_needed, UILabel label) {
        int materials = Lanes.UnitExtensions.GetNumMaterials(PlayerProfile.Instance.data, Lanes.Content.Parser, mat_id);
        if (materials >= materials_needed)
            label.text = "[B5FF49FF]" + materials.ToString() + "[FFFFFFFF]/" + materials_needed;
        else
            label.text = "[D51D1DFF]" + materials.ToString() + "[FFFFFFFF]/" + materials_needed;
    }
}
