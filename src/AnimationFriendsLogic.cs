/*
 * Fills up to six avatar slots of one friends layout with the avatars of a list of profiles.
 * OnEnable rebuilds three parallel lists from the inspector fields, so index i in each list refers
 * to the same slot. setAvatar loads an avatar into the sprite and texture of slot i through
 * AvatarManager. showFriendList therefore relies on OnEnable having filled the lists; this holds
 * when the owning controller activates the layout before rendering into it.
 */
using UnityEngine;
using System.Collections.Generic;
using ServiceMessages;

public class AnimationFriendsLogic : MonoBehaviour
{
    public GameObject container_1;
    public GameObject container_2;
    public GameObject container_3;
    public GameObject container_4;
    public GameObject container_5;
    public GameObject container_6;
    public UI2DSprite spr_container_1;
    public UI2DSprite spr_container_2;
    public UI2DSprite spr_container_3;
    public UI2DSprite spr_container_4;
    public UI2DSprite spr_container_5;
    public UI2DSprite spr_container_6;
    public UITexture text_container_1;
    public UITexture text_container_2;
    public UITexture text_container_3;
    public UITexture text_container_4;
    public UITexture text_container_5;
    public UITexture text_container_6;

    /// <summary>
    /// These parallel lists are indexed by slot position. They are emptied on disable and refilled
    /// on enable, so they hold nothing while the component is disabled.
    /// </summary>
    List<GameObject> containers = new List<GameObject>(6);
    List<UI2DSprite> spr_containers = new List<UI2DSprite>(6);
    List<UITexture> text_containers = new List<UITexture>(6);

    void OnDisable()
    {
        clearList();
    }

    void clearList()
    {
        containers.Clear();
        spr_containers.Clear();
        text_containers.Clear();
    }

    void OnEnable()
    {
        // Clearing first keeps each list at exactly six entries, however many times OnEnable runs.
        clearList();

        containers.Add(container_1);
        containers.Add(container_2);
        containers.Add(container_3);
        containers.Add(container_4);
        containers.Add(container_5);
        containers.Add(container_6);
        spr_containers.Add(spr_container_1);
        spr_containers.Add(spr_container_2);
        spr_containers.Add(spr_container_3);
        spr_containers.Add(spr_container_4);
        spr_containers.Add(spr_container_5);
        spr_containers.Add(spr_container_6);
        text_containers.Add(text_container_1);
        text_containers.Add(text_container_2);
        text_containers.Add(text_container_3);
        text_containers.Add(text_container_4);
        text_containers.Add(text_container_5);
        text_containers.Add(text_container_6);
    }

    public void showFriendList(List<PublicProfile> friendsList)
    {
        // At most five friends get their own slots, 0 to 4, which leaves room for the repeat
        // below.
        int showPictures = (friendsList.Count <= 5)?friendsList.Count:5;

        for (int i = 0; i < showPictures; ++i)
        {
            setAvatar(friendsList[i].avatar, i);
        }

        if (friendsList.Count == 1) 
            return;

        // With more than one friend, the first friend's avatar also goes into the slot after the
        // last one shown. For example, 3 friends fill slots 0 to 2 and slot 3 gets friend 0 again;
        // with five or more friends, slot 5 gets it.
        setAvatar(friendsList[0].avatar, showPictures);
    }

    void setAvatar(string avatarName, int pos)
    {
        AvatarManager.Instance.Show(null, spr_containers[pos], text_containers[pos], avatarName, AvatarManager.Type.sprite2d);
    }
}
