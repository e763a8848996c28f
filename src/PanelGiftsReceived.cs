/*
 * Each time it is enabled, empties the grid and adds one GiftReceived row per gift in GiftList,
 * named by the gift's profile id. With no list set, the grid is only emptied.
 */
using UnityEngine;

public class PanelGiftsReceived : MonoBehaviour
{
    public UIGrid grid;
    public GameObject prefab;

    public ServiceMessages.GiftReceivedList GiftList { get; set; }

    void Start()
    {
        
    }

    void OnEnable()
    {
        NGUITools.DestroyChildren(grid.transform);

        if (this.GiftList != null)
        {
            foreach(ServiceMessages.GiftReceived gift in GiftList.gifts)
            {        
                GameObject row = NGUITools.AddChild(grid.gameObject, prefab);
                row.name = gift.profile.id;               
                row.GetComponent<GiftReceived>().LoadReceivedGift(gift);
            }
        }

        grid.Reposition();
    }
}
