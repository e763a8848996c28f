using UnityEngine;

namespace Inventory {

/// <summary>
/// An inventory entry for a stack of unit tokens; a wish made with it asks for that token.
/// </summary>
public class InventoryToken : MonoBehaviour
{
	public string tokenName;

	public string TokenName()
	{
		return tokenName;
	}
}

}
