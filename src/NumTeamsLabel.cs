/*
 * Writes the number of armies in the player profile into the attached label every frame.
 */
using UnityEngine;

public class NumTeamsLabel : MonoBehaviour 
{
    UILabel label;

    void Awake()
    {
        label = GetComponent<UILabel>();
    }

    void Update()
    {
        label.text = ("" + PlayerProfile.Instance.data.armies.Count);
    }
}
