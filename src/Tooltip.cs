using UnityEngine;

/// <summary>
/// The localized text a widget shows as its tooltip.
/// </summary>
public class Tooltip : MonoBehaviour
{
	public string tidText;
}
