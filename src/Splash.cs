/*
 * Loads the GameFlow scene once delay seconds have passed after Start, by calling GameFlow through
 * Invoke by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour {
    public float delay;
    // Use this for initialization
	void Start () {
		this.Invoke ("GameFlow", delay);
	}

	void GameFlow () {
		UnityEngine.SceneManagement.SceneManager.LoadScene ("GameFlow");
	}
}
