using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Android back key presses the back button enabled last; with none enabled it sends BACK_BUTTON_CLICKED
/// (the exit prompt).
/// </summary>
public class ButtonBackAndroidCtrl : MonoBehaviour
{
    private readonly List<UIButton> buttons = new List<UIButton>();

    public void AddButtonToList(UIButton button)
    {
        buttons.Add(button);
    }

    public void RemoveFromList(UIButton button)
    {
        buttons.Remove(button);
    }

    void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }
        if (buttons.Count > 0)
        {
            buttons[buttons.Count - 1].SendMessage("OnClick");
        }
        else
        {
            Messenger.Broadcast(MessengerEventsEnum.BACK_BUTTON_CLICKED);
        }
    }
}
