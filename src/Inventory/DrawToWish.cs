/*
 * Lets an inventory card or item be dragged onto the wish list to make it the current wish. When a
 * drag starts, children whose names match the destroyFromClone objects are removed, and the
 * dragged object is enlarged and its panels raised 1000 depth levels. Dropping it on an object
 * named "wishlist" reads the wish name from whichever item, hero card or token component it
 * carries and passes it to the WishController.
 */
using System.Linq;
using UnityEngine;

namespace Inventory {

public class DrawToWish : UIDragDropItem
{
    public GameObject[] destroyFromClone;
    UIPanel[] panels;

    protected override void Awake ()
    {
        panels = GetComponentsInChildren<UIPanel> ();
        base.Awake ();
    }

    protected override void OnDragDropStart()
    {
        base.OnDragDropStart();
        for (int i = transform.childCount - 1; i >= 0; --i)
                {
            // Children are matched only by name against the destroyFromClone list.
            if (destroyFromClone.ToList().Any(o => o.name == transform.GetChild(i).name)) 
            {
                Destroy(transform.GetChild(i).gameObject);
            }
          
        }

        transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);
        panels.ToList().ForEach(o => o.depth += 1000);
    }

    public override void Update()
    {
        // While not dragging and with at least two child panels, the depths are reset to fixed
        // values 203 and 202. This undoes the +1000 raise applied at drag start.
        if(!mDragging && panels.Length > 1){
            panels[0].depth = 203;
            panels[1].depth = 202;
        }

        base.Update();
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        if(surface != null && surface.name == "wishlist")
        {
            MakeWish ();
        }

        base.OnDragDropRelease(surface);
    }

    void MakeWish()
    {
        var item = transform.gameObject.GetComponent<InventoryItem>();
        var cardHero = transform.gameObject.GetComponent<CardController>();
        var token = transform.gameObject.GetComponent<InventoryToken>();

        // If several components are present, the later check wins: token over hero card over item.
        // With none of them, a null wish is passed on.
        string wishName = null;
        if (item != null)
            wishName = item.ItemName();
        if (cardHero != null)
            wishName = cardHero.GetTokenName();
        if (token != null)
            wishName = token.TokenName();

        FindObjectOfType<WishController>().SetWish(wishName);
    }
}

}
