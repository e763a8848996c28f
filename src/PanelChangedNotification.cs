/*
 * On click, broadcasts a menu-panel-changed message whose parameters carry this component's panel
 * name.
 */
using UnityEngine;

public class PanelChangedNotification : MonoBehaviour {


	public string panel_name;

	void OnClick(){
		Common.Parameters e = new Common.Parameters();

		e.Add("name", panel_name);
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.MENU_PANEL_CHANGED, e);
	}
}
