/*
 * Waits until a GameManager instance exists, then waits another delay seconds and destroys its own
 * GameObject.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using InGame;
using Lanes;
using Common;
using Messages;

public class DestroyOnGameLoad : MonoBehaviour
{
	public float delay;

	private IEnumerator Start()
	{
		while (GameManager.Instance == null)
		{
			yield return null;
		}

		yield return new WaitForSeconds(delay);
		Destroy(this.gameObject);
	}
}
