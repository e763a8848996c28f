/*
 * Fills a scrolling grid with one item per reward from a gacha answer, in a fixed order: unlocked
 * heroes, tokens, materials, then a single gems total. Tokens and materials come from Bundle.Pack
 * over all reward bundles, while gems are summed here. Entries with a zero quantity are skipped.
 * Each item's scale tween starts one step later than the one before, so the items appear one after
 * another.
 */
using System;

using UnityEngine;
using ServiceMessages;

using InGame.Utils;

public class PopUpRewards : MonoBehaviour
{
	public GameObject reward_gems_prefab;
	public GameObject reward_unit_unlocked_prefab;
	public GameObject reward_tokens_prefab;
	public GameObject reward_materials_prefab;
	public UIGrid grid_rewards;
	public UIScrollView scrollView;
	GachaAnswer ListOfRewards;
	PlayerProfile profile;

	/// <summary>
	/// Stores the answer and rebuilds the grid at once; a later call replaces every earlier item.
	/// </summary>
	public void SetReward(GachaAnswer reward, PlayerProfile profile)
	{
		this.profile = profile;
		ListOfRewards = reward;
		FillGrid ();
	}

	private void FillGrid()
	{
		// A null answer leaves the grid as it was.
		if (ListOfRewards == null) {
			Debug.Log("Error: Bundle is null");
			return;
		}

		if (scrollView) {
			scrollView.ResetPosition (false);
		}

		// Delays start at step 5 and run on across all item kinds: the first item waits 0.3*5 =
		// 1.5, the second 1.8, and so on.
		float delayStep = 0.3f;
		int delayCount = 5;

		NGUITools.DestroyChildren (grid_rewards.transform);

		//Login Rewards case: Units
		foreach (Bundle b in ListOfRewards.rewards) {
			// Each bundle with a hero unlock gets its own item, so the same hero in two bundles is
			// shown twice.
			if (!String.IsNullOrEmpty(b.heroUnlock)) {
				GameObject item = NGUITools.AddChild (grid_rewards.gameObject, reward_unit_unlocked_prefab);
				item.transform.FindChild ("name_label").gameObject.GetComponent<UILabel> ().text = LocUtils.Localize(Lanes.Content.UnitsData [b.heroUnlock].name);
				GameObject avatar = item.transform.FindChild ("avatar").gameObject;
				Unit myUnit = Model.Unit.FindUnit (b.heroUnlock, PlayerProfile.Instance.data, false);
				avatar.GetComponent<UI2DSprite> ().sprite2D = Lanes.UnitExtensions.GetAvatarS (myUnit, Lanes.Avatar.Circle);
				item.GetComponent<TweenScale> ().delay = delayStep * (delayCount);
				delayCount++;
			}
		}

		//Login Rewards case: Token
		Bundle rewardBundle = Bundle.Pack (ListOfRewards.rewards);

		foreach (Token t in rewardBundle.tokens) {
			if(t.quantity != 0){
				GameObject item = NGUITools.AddChild (grid_rewards.gameObject, reward_tokens_prefab);
				item.transform.FindChild ("tokens_label").gameObject.GetComponent<UILabel> ().text = LocUtils.Localize(Lanes.Content.Tokens [t.id].name);
				item.transform.FindChild ("tokens_value").gameObject.GetComponent<UILabel> ().text = "+" + t.quantity;
				GameObject tokenIcon = item.transform.FindChild ("token/token_icon").gameObject;
				tokenIcon.GetComponent<UISprite> ().spriteName = t.id + "_token2d";
				item.GetComponent<TweenScale> ().delay = delayStep * (delayCount);
				delayCount++;
			}
		}

		//Login Rewards case: Materials
		foreach (ServiceMessages.Material m in rewardBundle.materials) {
			if(m.quantity != 0){
				GameObject item = NGUITools.AddChild (grid_rewards.gameObject, reward_materials_prefab);
				item.transform.FindChild("Materials_value").gameObject.GetComponent<UILabel>().text = "+" + m.quantity;
				item.transform.FindChild("Materials_label").gameObject.GetComponent<UILabel>().text = LocUtils.Localize(m.tid_name);
				item.transform.FindChild("icon").GetComponent<UISprite>().spriteName = Lanes.Content.Materials[m.id].icon;
				item.GetComponent<TweenScale> ().delay = delayStep * (delayCount);
				delayCount++;
			}
		}
			
		//Login Rewards case: Gems
		int gemsAmount = 0;
		// Gems from all bundles are totalled into one item, e.g. bundles with 10 and 5 gems show a
		// single +15.
		foreach(Bundle b in ListOfRewards.rewards){
			if( b.gems != 0){
				gemsAmount += b.gems;
			}
		}

		if (gemsAmount != 0) {
			GameObject item = NGUITools.AddChild (grid_rewards.gameObject, reward_gems_prefab);
			item.transform.FindChild ("gems_value").gameObject.GetComponent<UILabel> ().text = ("+" + gemsAmount.ToString ());
			item.GetComponent<TweenScale> ().delay = delayStep * (delayCount);
			delayCount++;
		}

        // The new children are laid out first, then the view is reset again so it fits the filled
        // grid.
        grid_rewards.Reposition();
		if (scrollView) {
			scrollView.ResetPosition (false);
		}
	}
}
