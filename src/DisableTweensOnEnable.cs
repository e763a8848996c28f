using UnityEngine;

/// <summary>
/// Resets every child tweener, inactive ones included, to its start and stops it, so a reopened
/// panel never shows a half-played animation.
/// </summary>
public class DisableTweensOnEnable : MonoBehaviour {
	void OnEnable() {
		UITweener[] tweens = gameObject.GetComponentsInChildren<UITweener> (true);
		foreach (UITweener tween in tweens) {
			tween.ResetToBeginning();
			tween.enabled = false;
		}
	}

	public void DisableTweens() {
		UITweener[] tweens = gameObject.GetComponentsInChildren<UITweener> (true);
		foreach (UITweener tween in tweens) {
			tween.ResetToBeginning();
			tween.enabled = false;
		}
	}
}
