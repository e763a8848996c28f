/*
 * Each time it is enabled, rebuilds the grid with one GiftToken row for each token that
 * Model.Gifts allows the player to request, named by token id and loaded with its quantity.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelGiftsRequest : MonoBehaviour
{
    public UIGrid grid;
    public GameObject prefab;

    void OnEnable()
    {
        NGUITools.DestroyChildren(grid.transform);

        PlayerProfile profile = PlayerProfile.Instance;

        List<ServiceMessages.Token> all = Model.Gifts.TokensAllowedToRequest(Lanes.Content.Parser, profile.data);
        
        foreach(ServiceMessages.Token t in all)
        {    
            GameObject go = NGUITools.AddChild(grid.gameObject, prefab);
            go.name = t.id;
            go.GetComponent<GiftToken>().LoadTokenGift(t.id, t.quantity);
        }

        grid.Reposition();
    }
}
