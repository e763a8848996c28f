/*
 * Fills the lobby header labels with the username, gem count and Joker token count from the player
 * profile, and exposes the last awakened instance through a static field.
 */
using UnityEngine;
using System.Linq;
using Lanes;
using ServiceMessages;

public class LabelsManager : MonoBehaviour
{
	public static LabelsManager instance;
	private const float MANA_RELOAD_FACTOR = 500;
	public string currentHeroId;
	public UILabel header_gems;
	public UILabel header_joker_tokens;
	public UILabel header_username;
	public Transform grid_buttons;

	void Awake ()
	{

		instance = this;
	}

	public void UpdateValues ()
	{
		UpdateHeader ();
	}

	public void UpdateHeader ()
	{
		header_username.text = PlayerProfile.Instance.data.pub.username;
		
		header_gems.text = PlayerProfile.Instance.data.gems.ToString ();
	
		var jokerTokens = PlayerProfile.Instance.data.tokens.Where (t => t.id == "Joker").FirstOrDefault ();
	
		// A missing Joker entry and a quantity of zero or less both show as 0.
		if (jokerTokens != null && jokerTokens.quantity > 0) {
			header_joker_tokens.text = jokerTokens.quantity.ToString();
		} else {
			header_joker_tokens.text = "0";
		}
	}
}
