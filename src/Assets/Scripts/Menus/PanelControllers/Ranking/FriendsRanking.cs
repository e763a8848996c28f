/*
 * Builds ranking rows for ranks 0 through 25 under a grid. After the frame ends, it repositions
 * the grid and centres it on the row whose rank equals the player's. OnMessage checks for a
 * friends list answer but takes no action on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;
using System;

namespace Assets.Scripts.Menus.PanelControllers.Ranking
{
    public class FriendsRanking: MonoBehaviour
    {
        public GameObject rowPrefab;

        public GameObject friendAvatarPrefab;

        public GameObject grid;

        List<GameObject> rows = new List<GameObject>();

        IEnumerator Start()
        {
            Transform playerRow = null;
            PlayerProfileData profile = PlayerProfile.Instance.data;

            // The bound is inclusive, so 26 rows are created.
            for(int i = 0; i <= 25; ++i) {
                var row = NGUITools.AddChild(grid, rowPrefab);
                row.GetComponent<FriendRankingRow>().InitWithRank(i);
                if(profile.pub.rank == i)
                    playerRow = row.transform;
                rows.Add(row);
            }

            // The reposition and centring run only after the frame in which the rows were added
            // has finished.
            yield return new WaitForEndOfFrame();
            
            grid.GetComponent<UIGrid>().Reposition();
            // If the player's rank is outside 0 to 25, playerRow is still null when it is passed
            // here.
            grid.GetComponent<UICenterOnChild>().CenterOn(playerRow);
        }

        void OnMessage(ServiceMessages.Message m)
        {
            if(m.Type == "FriendsListAnswer") 
            {
            }
        }
    }
}
