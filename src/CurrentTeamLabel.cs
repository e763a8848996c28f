/*
 * Shows the selected army as a one-based position over the army count, rewritten every frame;
 * index 0 of 3 armies reads "1/3".
 */
using UnityEngine;

public class CurrentTeamLabel : MonoBehaviour 
{
   UILabel label;

    void Awake()
    {
        label = GetComponent<UILabel>();
    }

    void Update()
    {
        label.text = ((PlayerProfile.Instance.data.currentArmy + 1) + "/" + PlayerProfile.Instance.data.armies.Count);
    }
}
