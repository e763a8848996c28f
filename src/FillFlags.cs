/*
 * Rebuilds the country flag buttons on every enable, one per entry in the content flag table, each
 * labelled with its localized name. Each button's SetFlag gets the profile controller, the flag id
 * and its marker object. The marker of the player's current flag is handed to the controller.
 * After the grid is laid out, the view scrolls to the row holding the current flag's name.
 */
using System.Collections.Generic;
using UnityEngine;

public class FillFlags : MonoBehaviour
{
    public GameObject flagButtonPrefab;
    public UIScrollView scrollView;
    public UserProfileController userProfileController;
    public int childDepth;

    void OnEnable()
    {        
        List<string> names = new List<string>();
        var myLocalizedName = "";
        // All children are destroyed first, so each enable starts from an empty grid.
        NGUITools.DestroyChildren(transform);
        foreach (var flag in Lanes.Content.CountryFlags)
        {
            GameObject child = NGUITools.AddChild(gameObject, flagButtonPrefab);
            
            var localizedName = InGame.Utils.LocUtils.Localize(flag.Value.name);
            names.Add(localizedName);
            
            child.name = flag.Value.id != "NO_FLAG" ? "flagSelect_" + localizedName : "aaa_flag_noflag";
            
            var flagDrag = child.GetComponent<UIDragScrollView>();
            flagDrag.scrollView = scrollView;                        
            child.GetComponent<UIWidget>().depth = childDepth;
            
            var spriteFlag = child.GetChildByName("flag_icon").GetComponent<UISprite>();
            var nameFlag = child.GetChildByName("Region_Label").GetComponent<UILabel>();
            var flagMarker = child.GetChildByName("Current Flag");            

            spriteFlag.spriteName = flag.Value.id.ToLower();
            nameFlag.text = localizedName;

            if (userProfileController.FlagId == flag.Value.id)
            {
                userProfileController.CurrentFlagMarker = flagMarker;
                myLocalizedName = localizedName;
            }

            var setFlag = child.GetComponent<SetFlag>();
            setFlag.userProfileController = userProfileController;
            setFlag.id = flag.Value.id;
            setFlag.flagMarker = flagMarker;
        }
        var grid = GetComponent<UIGrid>();
        grid.Reposition();

        // The row is taken from an alphabetically sorted copy of the names, not from the order the
        // children were created in.
        names.Sort();
        var index = names.FindIndex((x => x.StartsWith(myLocalizedName)));
        // Integer division gives the row, e.g. index 7 with 3 per line is row 2, and a move of
        // cellHeight times zero.
        index = index / grid.maxPerLine;
        scrollView.MoveRelative(new Vector3(0.0f, grid.cellHeight * (index-2), 0.0f));
    }        
}
