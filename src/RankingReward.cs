/*
 * Fills a rank reward popup and handles claiming it. show looks up the rank's instant and season
 * bundles in Content.RankStars, toggles their panels, fills the icons and the season slots, then
 * sets the claim button from the player's ranking_rewards entry for that rank. ClaimOnClick
 * applies the claim locally through Model.Rank.ClaimReward, sends "Claim" to the server,
 * broadcasts a box counter update and tracks the reward, while a coroutine reveals the claimed
 * notice a second later. rank, profile and boxName are stored by show and read by ClaimOnClick, so
 * show has to run before a claim.
 */
using InGame.Utils;
using Lanes;
using ServiceMessages;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RankingReward : MonoBehaviour
{
	public GameObject rewards;

	public GameObject grid;

	public GameObject instant_reward_panel;

	public GameObject season_reward_panel;

	public GameObject claimed_notification;

	public UILabel instant_reward_label;

	public UILabel season_reward_label;

	public GameObject box_icon;

	public UISprite box_icon_sprite;

	public UIButton claim_button;

	public GameObject item_1;

	public GameObject item_2;

	public GameObject item_3;

	public UIGrid grid_season_reward;

	public UIAtlas gemAtlas;

	public UIAtlas Atlas;

	public UILabel globalNotification;

    /// <summary>
    /// Badge passed to show; it is the key into RankStars and ranking_rewards and is sent with the
    /// claim.
    /// </summary>
    private int rank;

	private PlayerProfile profile;

	/// <summary>
	/// Type of the first box in the instant reward, reported to tracking on claim.
	/// </summary>
	private string boxName;

	/// <summary>
	/// Both panels start hidden on every enable, so a rank without an instant reward leaves the
	/// popup with no reward panel.
	/// </summary>
	private void OnEnable()
	{
		instant_reward_panel.SetActive(false);
		season_reward_panel.SetActive(false);
	}

	public void show(int currentBadge, PlayerProfile profile)
	{
		rank = currentBadge;
		this.profile = profile;
		// RankStars is keyed by the rank as a string, for example rank 7 looks up "7".
		Bundle bundle = Content.RankStars[rank.ToString()].instant_reward;

        if (bundle == null)
		{
			Debug.LogWarning("RankingReward.show : missing reward for rank: " + rank);
			return;
		}
		// The instant bundle is expected to hold at least one box; its first type names the box
		// icon and the tracked reward.
		boxName = bundle.gachas[0].type;
		Bundle season_reward = Content.RankStars[rank.ToString()].season_reward;
		// The instant panel is shown only for ranks below the player's initial season rank: with
		// initial_season_rank 5, rank 3 shows it and rank 5 hides it.
		instant_reward_panel.SetActive(bundle != null && rank < profile.data.initial_season_rank);
		season_reward_panel.SetActive(season_reward != null);
		// Asks the grid to lay out again, since the panels just toggled change which children it
		// holds.
		grid.GetComponent<UIGrid>().repositionNow = true;
		setInstantReward(bundle);
		setSeasonRewards(season_reward);
		updateStateClaimButton(currentBadge, profile);
	}

	private void setSeasonRewards(Bundle reward)
	{
		if (reward == null)
		{
			return;
		}
		// Up to three slots are filled in order: gems, then materials, then box types. Each filled
		// slot is removed, so freeSlots[0] is always the next free one. Anything past the third is not
		// shown. For example, 50 gems and three materials show the gems and the first two
		// materials.
		List<GameObject> freeSlots = new List<GameObject>(3);
		item_1.SetActive(false);
		item_2.SetActive(false);
		item_3.SetActive(false);
		freeSlots.Add(item_1);
		freeSlots.Add(item_2);
		freeSlots.Add(item_3);
		if (reward.gems != 0)
		{
			freeSlots[0].GetChildByName("amount").GetComponent<UILabel>().text = reward.gems.ToString();
			freeSlots[0].GetChildByName("icon").GetComponent<UISprite>().atlas = gemAtlas;
			freeSlots[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_currency";
			freeSlots[0].SetActive(true);
			freeSlots.RemoveAt(0);
		}
		if (reward.materials.Count != 0 && freeSlots.Count != 0)
		{
			for (int i = 0; i < reward.materials.Count; i++)
			{
				freeSlots[0].GetChildByName("amount").GetComponent<UILabel>().text = reward.materials[i].quantity.ToString();
				freeSlots[0].GetChildByName("icon").GetComponent<UISprite>().atlas = Atlas;
				freeSlots[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Content.Materials[reward.materials[i].id].icon;
				freeSlots[0].SetActive(true);
				freeSlots.RemoveAt(0);
				if (freeSlots.Count == 0)
				{
					break;
				}
			}
		}
		if (reward.gachas.Count != 0 && freeSlots.Count != 0)
		{
			// Boxes are grouped by type in first-seen order and each group fills one slot with its
			// count, so gachas A, B, A show A with 2 and B with 1.
			IEnumerable<string> boxTypes = (from x in reward.gachas
				select x.type).Distinct();
			foreach (string oneType in boxTypes)
			{
				int boxCount = reward.gachas.Where(x => x.type == oneType).Count();
				freeSlots[0].GetChildByName("amount").GetComponent<UILabel>().text = boxCount.ToString();
				freeSlots[0].GetChildByName("icon").GetComponent<UISprite>().atlas = Atlas;
				freeSlots[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Content.Boxes[oneType].image;
				freeSlots[0].SetActive(true);
				freeSlots.RemoveAt(0);
				if (freeSlots.Count == 0)
				{
					break;
				}
			}
		}
		// Lays out the season grid straight away because slot visibility changed above.
		grid_season_reward.Reposition();
		season_reward_label.text = LocUtils.Localize("TID_RANKING_SEASON_REWARD");
	}

	private void setInstantReward(Bundle reward)
	{
		if (reward != null)
		{
			box_icon_sprite.spriteName = Content.Boxes[reward.gachas[0].type.ToString()].image;
			instant_reward_label.text = LocUtils.Localize("TID_RANKING_INSTANT_REWARD");
		}
	}

	/// <summary>
	/// A claimed reward hides the button and box and shows the claimed notice; an unclaimed one
	/// shows the button, enabled only when the reward is unlocked.
	/// </summary>
	private void updateStateClaimButton(int badge, PlayerProfile profile)
	{
		claim_button.gameObject.SetActive(!profile.data.ranking_rewards[badge].claimed);
		box_icon.SetActive(!profile.data.ranking_rewards[badge].claimed);
		claimed_notification.SetActive(profile.data.ranking_rewards[badge].claimed);
		claim_button.isEnabled = profile.data.ranking_rewards[badge].unlocked;
		// The state and colour are set by hand so the button looks disabled or normal at once
		// instead of after a transition.
		claim_button.state = ((!claim_button.isEnabled) ? UIButtonColor.State.Disabled : UIButtonColor.State.Normal);
		claim_button.UpdateColor(true);
		// Puts the box icon back at the start of its punch tween, ready for ClaimOnClick to play
		// it.
		PlayTweens.ResetTweens(box_icon, typeof(PunchPositionTweener));
	}

	public void ClaimOnClick()
	{
		PlayTweens.ResetAndPlay(box_icon, typeof(PunchPositionTweener));
		claim_button.gameObject.SetActive(false);
		StartCoroutine(displayClaimed());
		// The box count here is read before ClaimReward runs; the coroutine reads it again after
		// the claim has been applied.
		globalNotification.text = PlayerProfile.Instance.data.gachas.Count.ToString();
		globalNotification.gameObject.SetActive(PlayerProfile.Instance.data.gachas.Count > 0);
		Model.Rank.ClaimReward(profile.data, Lanes.Content.Parser, rank);
		// The server is told the same rank that was just claimed locally.
		Lanes.ClientSession.instance.Send("Claim", rank);
		Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);
		TrackingClient.trackGetCurrency(boxName, 1, "rank_reward", rank.ToString());
	}

	/// <summary>
	/// Waits one second so the box punch plays first, then scales in the claimed notice and shows
	/// the refreshed box count even when it is zero.
	/// </summary>
	private IEnumerator displayClaimed()
	{
		yield return new WaitForSeconds(1f);
		PlayTweens.ResetAndPlay(claimed_notification, typeof(OverallTweenScale));
		claimed_notification.SetActive(true);
		globalNotification.text = PlayerProfile.Instance.data.gachas.Count.ToString();
		globalNotification.gameObject.SetActive(true);
	}
}
