/*
 * Holds references to a popup's panel, labels and two buttons.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
	public UIRect panel;
	public UILabel header;
	public UILabel body;

	public UIButton accept;
	public UIButton cancel;
}
