/*
 * Positions the box, hides its guaranteed-token icon and sparks, and drives its child tweens in
 * group 6. initialize caches and rewinds the tweens, and PlayTweens plays them forward and clears
 * the ready flag until setReady sets it again.
 */
using UnityEngine;

public class GachaBoxPrefab : MonoBehaviour {

	/*
	 * Public Variables
	 */
	public UISprite box_icon;
	public GameObject sparks;
	public UISprite box_icon_guaranteed_token;
	public UISprite box_icon_guaranteed_token_frame;
	/*
	 * Private Variables
	 */
	bool boxReady;
	/// <summary>
	/// Filled only by initialize, and every tween method below iterates over it, so they must not
	/// run before initialize.
	/// </summary>
	UITweener[] mTweens;

	public void initialize(Vector3 position) {
		this.transform.localPosition = position;
		this.box_icon_guaranteed_token.gameObject.SetActive (false);
		sparks.SetActive (false);
		boxReady = true;
		mTweens = this.transform.GetComponentsInChildren<UITweener> ();
		resetTweens (6);
	}

	public void setReady() {
		boxReady = true;
	}

	public bool isReady() {
		return boxReady;
	}

	public void resetTweens (int i)
	{
		foreach (UITweener tween in mTweens) if (tween.tweenGroup == i) tween.ResetToBeginning();
	}

	public void PlayTweens()
	{
		boxReady = false;
		playingTweens (6);
	}

	public void playingTweens (int i)
	{
		foreach (UITweener tween in mTweens) if (tween.tweenGroup == i) tween.PlayForward();
	}

	public void changeTweensDelay (int i, float delay) {
		foreach (UITweener tween in mTweens) if (tween.tweenGroup == i) tween.delay = delay;
	}

}
