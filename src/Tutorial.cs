using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The player's tutorial: the steps the profile has completed and the step running now (tutorialId).
/// Tutorials are on when the "tutorial" preference is bool.TrueString; DefaultEnabledState is its default.
/// </summary>
public class Tutorial : MonoBehaviour
{
	public static string DefaultEnabledState = bool.FalseString;

	public static Tutorial Instance { get; private set; }

	/// <summary>
	/// A step is running: the tutorial is enabled and has a step it has not completed.
	/// </summary>
	public static bool Running
	{
		get { return Instance != null && Instance.enabled && !string.IsNullOrEmpty(Instance.tutorialId) && !Instance.IsTutorialCompleted(Instance.tutorialId); }
	}

	public string tutorialId;

	private HashSet<string> completed = new HashSet<string>();

	void Awake()
	{
		Instance = this;
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, RefreshFromProfile);
		Messenger<Parameters>.AddListener(MessengerEventsEnum.TUTORIAL_BATTLE_FINISHED, OnBattleFinished);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, RefreshFromProfile);
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.TUTORIAL_BATTLE_FINISHED, OnBattleFinished);
	}

	/// <summary>
	/// A tutorial battle is over (the result screen leaves the scene to the tutorial): once the player has seen its
	/// result and continued, GameFlow takes them to the next step, a won battle's step being completed by then.
	/// </summary>
	private void OnBattleFinished(Parameters parameters)
	{
		if (Instance == this && GameManager.NextGameMode.IsTutorial())
			StartCoroutine(NextStepAfterResult(FindObjectOfType<ResultScreen>()));
	}

	private IEnumerator NextStepAfterResult(ResultScreen screen)
	{
		while (!screen.resultContainer.activeSelf)
			yield return null;
		while (screen.resultContainer.activeSelf)
			yield return null;
		SceneManager.LoadSceneAsync("GameFlow");
	}

	public bool IsTutorialCompleted(string id)
	{
		return completed.Contains(id);
	}

	public void RefreshFromProfile()
	{
		completed = new HashSet<string>(PlayerProfile.Instance.data.completed_tutorials);
	}

	/// <summary>
	/// Leaves the current step; the caller names the next one.
	/// </summary>
	public void Reset()
	{
		tutorialId = null;
	}

	/// <summary>
	/// Leaves the current step and turns the tutorial on (or off) for the step the caller names next.
	/// </summary>
	public void ResetCurrent(bool enable)
	{
		Reset();
		enabled = enable;
	}
}
