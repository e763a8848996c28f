/*
 * Chooses which feeds a player sees and records feeds as read, granting a feed's reward once.
 */
using Common;
using Messages;
using System.Collections.Generic;
using System;
using System.Linq;
using Lanes;
using ServiceMessages;

namespace Model
{
	public class Feeds
	{
		public const string REQUEST = "FeedsRequest";
		public const string MARK_AS_READ = "MarkAsRead";

		/// <summary>
		/// Keeps the visible feeds, then for each type only the one with the lowest order, so two
		/// visible feeds of one type yield a single entry.
		/// </summary>
		public static List<Feed> Filter(Dictionary<string, Feed> feeds, PlayerProfileData profile)
		{
			return feeds.Values
				.Where(f => ShouldShowFeed(profile, f))
				.OrderBy(f => f.order)
				.GroupBy(f => f.type)
				.Select(g => g.First())
				.ToList();
		}

		static bool ShouldShowFeed(PlayerProfileData profile, Feed feed)
		{
			if (DateTime.Now < feed.start_date)
				return false;

			if (DateTime.Now > feed.end_date)
				return false;

			if (profile.read_feeds.Contains(feed.id))
				return false;

			return true;
		}

		public static void MarkAsRead(string feed_id, PlayerProfileData profile, MetaContentParser metacontent)
		{
			if (profile.read_feeds.Contains(feed_id))
				return;

			var feed = metacontent.feeds[feed_id];
			// Feeds that are not once-only are never recorded, so they keep showing and give no
			// reward.
			if (!feed.once)
				return;

			if (feed.reward != null)
				Profile.Reward(feed.reward, profile, metacontent);

			profile.read_feeds.Add(feed_id);
		}
	}
}
