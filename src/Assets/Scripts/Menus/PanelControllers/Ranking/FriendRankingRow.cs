/*
 * A ranking row that shows its rank number, picks a tier icon from that rank, and turns on its
 * highlight when the rank equals the player's.
 */
using UnityEngine;
using ServiceMessages;

namespace Assets.Scripts.Menus.PanelControllers.Ranking
{
	public class FriendRankingRow : MonoBehaviour
	{
		public UILabel rank;

		public UISprite rankSprite;

		public GameObject highlight;

		public void InitWithRank(int rank)
		{
			// A rank of 0 or below shows no number.
			this.rank.text = rank <= 0 ? string.Empty : rank.ToString();
			ChangeSprite(rank);
			PlayerProfileData data = PlayerProfile.Instance.data;
			highlight.SetActive(data.pub.rank == rank);
		}

		void ChangeSprite(int rank)
		{
			string[] names = { "icon_elite", "icon_high", "icon_medium", "icon_low", };

			// Rank 0 gets the elite icon, 1 to 10 the high icon, 11 to 20 the medium icon and
			// anything above 20 the low icon; negative ranks fall into the high branch.
			if(rank == 0) {
				rankSprite.spriteName = names[0];
			} else if(rank <= 10) {
				rankSprite.spriteName = names[1];
			} else if(rank <= 20) {
				rankSprite.spriteName = names[2];
			} else {
				rankSprite.spriteName = names[3];
			}
		}
	}
}
