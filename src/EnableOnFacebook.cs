/*
 * On enable, the attached button is enabled and shown normal only while Facebook login is active.
 */
using UnityEngine;

public class EnableOnFacebook : MonoBehaviour
{
    void OnEnable()
    {
        var button = GetComponent<UIButton>();
        var isLogged = SocialManager.Instance.IsFacebookLoggedIn;
        button.isEnabled = isLogged;
        button.SetState(isLogged ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
    }
}
