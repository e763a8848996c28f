/*
 * Hides its own GameObject whenever Do is called.
 */
using UnityEngine;

public class Deactivate : MonoBehaviour
{
	public void Do()
	{
		this.gameObject.SetActive(false);
	}
}
