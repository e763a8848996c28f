using System.Linq;
using ServiceMessages;
using UnityEngine;
using InGame.Utils;

/// <summary>
/// Destroys its object once Count has been called count times; a count already at or below 1 goes
/// on the first call.
/// </summary>
public class AutoDestroyOnCount : MonoBehaviour
{
	public int count;
	public void Count() { if (--count <= 0) Destroy(gameObject); }
}

public class QuestRewardController : MonoBehaviour
{
	public QuestRewardItemController gacha;
	
	internal void Setup(ServiceMessages.Bundle reward, bool claimed)
	{
		if (claimed)
		{
			SetupClaimed();
		}
		else
		{
			gacha.gameObject.SetActive(true);
			// Shows only the first gacha of the bundle; an empty list throws.
			gacha.SetGacha(reward.gachas[0]);
		}
	}
	
	private void SetupClaimed()
	{
		gacha.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Plays the claim animation on a copy so the original slot can switch to the claimed look at
	/// once; the copy removes itself after every tween finishes.
	/// </summary>
	internal void Claim()
	{
		var go = NGUITools.AddChild(transform.parent.gameObject, gameObject);
		MenuButtonController.garbage.Add(go);
		go.transform.localPosition = transform.localPosition;
		go.transform.localRotation = transform.localRotation;
		go.transform.localScale = transform.localScale;
		go.name = "Tweens " + name;
		
		var questReward = go.GetComponent<QuestRewardController>();
		// The copy drops this controller so it cannot be set up or claimed again.
		Destroy(questReward);
		
		var autoDestroy = go.AddMissingComponent<AutoDestroyOnCount>();
		
		var tweens = go.GetComponentsInChildren<UITweener>();
		foreach (var tween in tweens)
		{
			// One count per tween, so destruction waits for the last onFinished; a copy with no
			// tweens is never destroyed here.
			autoDestroy.count++;

			tween.enabled = true;
			tween.PlayForward();
			tween.onFinished.Add(new EventDelegate(() => autoDestroy.Count()));
		}
		
		SetupClaimed();
	}
}
