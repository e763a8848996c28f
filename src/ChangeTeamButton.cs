/*
 * Steps the player's selected army forward or back through the profile's army list. Update enables
 * the button only when a step in its direction stays in range. A click first saves any edits made
 * in the team grid, then moves the index, sends the new index to the server as ArmySelect and
 * broadcasts TEAM_CHANGED.
 */
using UnityEngine;

public class ChangeTeamButton : MonoBehaviour
{
    public enum button_types { NEXT, PREV };
	
	private UIButton button;

    public button_types button_type;
	
	private void Awake()
	{
		button = GetComponent<UIButton>();
	}
	
	private void Update()
	{
		if(button_type == button_types.NEXT)
		{
			// With three armies, NEXT is enabled at index 0 and 1 and disabled at index 2; PREV is
			// disabled only at index 0.
			button.isEnabled = PlayerProfile.Instance.data.currentArmy < PlayerProfile.Instance.data.armies.Count - 1;
		}
		else if(button_type == button_types.PREV)
		{
			button.isEnabled = PlayerProfile.Instance.data.currentArmy > 0;
		}
	}

    private void OnClick()
    {
        // Saving must come before the index changes, because TeamHasChanged compares the grid
        // against the army at the current index.
        SaveChanges();

        if (button_type == button_types.NEXT)
        {
            PlayerProfile.Instance.data.currentArmy++;
        }
        else if (button_type == button_types.PREV)
        {
            PlayerProfile.Instance.data.currentArmy--;
        }
        
        var msgArmySelect = ServiceMessages.Message.Create("ArmySelect", PlayerProfile.Instance.data.currentArmy);
        Lanes.ClientSession.instance.Send(msgArmySelect);

        Messenger.Broadcast(MessengerEventsEnum.TEAM_CHANGED);
    }

    void SaveChanges()
    {
        if (GridTeamManager.instance != null && GridTeamManager.instance.TeamHasChanged())
        {
            if (GridTeamManager.instance.TeamIsFull())
            {
                PanelHeaderManager.instance.SaveTeamConfig();
            }
            else
            {
                PanelHeaderManager.instance.SaveCurrentData();
            }
        }
    }
}
