/*
 * Shows the player's season as a month and year, found by counting months forward from 1 January
 * of year 1.
 */
using ServiceMessages;
using System;
using System.Globalization;

namespace Assets.Scripts.Menus.PanelControllers.Ranking
{
    public class SeasonController : UnityEngine.MonoBehaviour
    {
        public UILabel month;
        public UILabel year;

        public void Start()
        {
			PlayerProfileData profile = PlayerProfile.Instance.data;
			DateTime baseDate = new DateTime(1,1,1);
			// Season 13 gives January of year 1 and season 26 gives February of year 2; a season
			// below 13 makes AddMonths throw.
			baseDate = baseDate.AddMonths(profile.season - 12 - 1);
			year.text = baseDate.Year.ToString();
			month.text = baseDate.ToString("MMM", CultureInfo.InvariantCulture);
        }
    }
}
