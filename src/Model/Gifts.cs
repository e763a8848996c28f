/*
 * Static rules for gifting tokens: which tokens a player may request and how many, a cooldown
 * between requests, recording a request on a GiftStatus, taking tokens from a sender, capping what
 * a request accepts, and crediting a receiver. Limits and the cooldown come from named Globals
 * keys. SetRequestGift runs CanRequestGiftToken, which runs CanRequestGift, before writing;
 * ReceiveGift only updates the status, and crediting is the separate AddGiftToProfile step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;
using Common;

namespace Model
{
	public class Gifts
	{
		public const string REQUEST = "GiftsRequest";
		public const string REQUEST_ANSWER = "GiftsRequestAnswer";
		public const string USER_REQUEST = "GiftsUserRequest";
		public const string SEND = "GiftsSend";
		public const string SEND_ANSWER = "GiftsSendAnswer";
		public const string STATUS = "GiftsStatus";
		public const string STATUS_ANSWER = "GiftsStatusAnswer";
		public const string USER_STATUS = "GiftsUserStatus";
		public const string USER_STATUS_ANSWER = "GiftsUserStatusAnswer";
		public const string FRIENDS_STATUS = "GiftsFriendsStatus";
		public const string FRIENDS_STATUS_ANSWER = "GiftsFriendsStatusAnswer";
		public const string LIST = "GiftsList";
		public const string LIST_ANSWER = "GiftsListAnswer";
		public const string CLAIM = "GiftsClaim";
		public const string CLAIM_ANSWER = "GiftsClaimAnswer";
		public const string RECEIVED = "GiftsReceived";
		public const string SPEEDUP_REQUEST = "GiftsSpeedupRequest";

		private const string GIFTS_TABLE_NAME = "Gifts";
		private const string USERS_TABLE_NAME = "Users";

		/// <summary>
		/// Returns a Token for tokenId holding the most one request may ask for, chosen by the
		/// owning unit's category and rarity: Invoker uses the totem key, the three Titan
		/// categories the titan key for that rarity, Dps or any other category the hero key. E.g. a
		/// Rare Titan gives GIFT_MAX_TITAN_RARE_TOKENS; a rarity with no case leaves quantity unset
		/// here.
		/// </summary>
		public static ServiceMessages.Token MaxTokensToRequest(MetaContentParser content, string tokenId)
		{
			ServiceMessages.Token token = new ServiceMessages.Token()
			{
				id = tokenId
			};

			// If several units share this token, the first one found decides the limit.
			UnitData unit = content.unitsData.Values.FirstOrDefault(data => data.token_name == tokenId);
			switch (unit.category)
			{
				case Category.Invoker:
					token.quantity = content.Globals.GetInt("GIFT_MAX_TOTEM_TOKENS");
					break;
				case Category.TitanDps:
				case Category.TitanSupport:
				case Category.TitanTank:
					{
						switch (unit.rarity)
						{
							case Rarity.Common:
								token.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_COMMON_TOKENS");
								break;
							case Rarity.Rare:
								token.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_RARE_TOKENS");
								break;
							case Rarity.Epic:
								token.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_EPIC_TOKENS");
								break;
						}
					}
					break;
				case Category.Dps:
				default:
					{
						switch (unit.rarity)
						{
							case Rarity.Common:
								token.quantity = content.Globals.GetInt("GIFT_MAX_HERO_COMMON_TOKENS");
								break;
							case Rarity.Rare:
								token.quantity = content.Globals.GetInt("GIFT_MAX_HERO_RARE_TOKENS");
								break;
							case Rarity.Epic:
								token.quantity = content.Globals.GetInt("GIFT_MAX_HERO_EPIC_TOKENS");
								break;
						}
					}
					break;
			}
			return token;
		}

		/// <summary>
		/// Units with level above 0 are matched to content units by name against id; their token
		/// names are taken once each, empty ones dropped, and each gets its limit from
		/// MaxTokensToRequest. No unlocked units gives an empty list.
		/// </summary>
		public static List<ServiceMessages.Token> TokensAllowedToRequest(MetaContentParser content, PlayerProfileData profile)
		{
			IEnumerable<ServiceMessages.Unit> unlockedUnits = profile.units.Where(u => u.level > 0);
			IEnumerable<string> heroTokens = content.unitsData.Values
				.Where(u => unlockedUnits.Select(inner => inner.name).Contains(u.id))
				.Select(u => u.token_name)
				.Distinct()
				.Where(t => !string.IsNullOrEmpty(t));

			List<ServiceMessages.Token> tokens = new List<ServiceMessages.Token>();
			foreach (string tid in heroTokens)
			{
				ServiceMessages.Token token = MaxTokensToRequest(content, tid);
				tokens.Add(token);
			}
			return tokens;
		}

		/// <summary>
		/// Blocks only while a request is on record and fewer than GIFT_REQUEST_TIME seconds have
		/// passed since it. E.g. with 3600 and a request 1800 seconds ago, false; at 3600 seconds
		/// or later, true.
		/// </summary>
		public static bool CanRequestGift(MetaContentParser content, GiftStatus status, DateTime now)
		{
			if (!string.IsNullOrEmpty(status.gift_request))
			{
				int giftRequestTime = content.Globals.GetInt("GIFT_REQUEST_TIME");
				if ((now - status.last_gift_request).TotalSeconds < giftRequestTime)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Adds the rule that tokenId must be among TokensAllowedToRequest, so only tokens of
		/// unlocked units can be asked for.
		/// </summary>
		public static bool CanRequestGiftToken(MetaContentParser content, PlayerProfileData profile, GiftStatus status, string tokenId, DateTime now)
		{
			if (!CanRequestGift(content, status, now)) return false;

			List<ServiceMessages.Token> tokens = TokensAllowedToRequest(content, profile);
			if (tokens.FirstOrDefault(token => token.id == tokenId) == null) return false;
			return true;
		}

		/// <summary>
		/// On success it resets received to 0, sets total to the token's limit and stamps now,
		/// which restarts the cooldown; on failure status is untouched.
		/// </summary>
		public static bool SetRequestGift(MetaContentParser content, PlayerProfileData profile, GiftStatus status, string tokenId, DateTime now)
		{
			if (!CanRequestGiftToken(content, profile, status, tokenId, now)) return false;

			ServiceMessages.Token token = MaxTokensToRequest(content, tokenId);
			status.user_id = profile.pub.id;
			status.gift_request = tokenId;
			status.gift_request_received = 0;
			status.gift_request_total = token.quantity;
			status.last_gift_request = now;
			return true;
		}

		/// <summary>
		/// Needs an entry for tokenId with at least amount; e.g. holding 5 allows 5 but not 6.
		/// </summary>
		public static bool CanSendGift(PlayerProfileData profile, string tokenId, int amount)
		{
			IEnumerable<ServiceMessages.Token> possessedTokens = profile.tokens.Where(t => t.id == tokenId && t.quantity >= amount);
			return possessedTokens.Count() > 0;
		}

		/// <summary>
		/// When CanSendGift fails nothing changes and no trigger fires.
		/// </summary>
		public static void SendGift(PlayerProfileData profile, MetaContentParser content, string tokenId, int amount)
		{
			if (CanSendGift(profile, tokenId, amount))
			{
				ServiceMessages.Token possessedToken = profile.tokens.First(t => t.id == tokenId);
				if (possessedToken != null && possessedToken.quantity >= amount) possessedToken.quantity -= amount;
				// Quests and achievements get the same gift context, with the amount under
				// "tokens" and under the token id, and value 0.
				TriggerContext context = new TriggerContext();
				context.trigger = "gift";
				context.contextValues.Add("tokens", amount);
				context.contextValues.Add(tokenId, amount);
				context.value = 0;
				Quests.OnTrigger(Common.EGameMode.None, profile, content, context);
				Achievements.OnTrigger(Common.EGameMode.None, profile, content, context);
			}
		}

		/// <summary>
		/// Returns the part of amount the open request accepts and caps received at total. E.g.
		/// total 10, received 8, amount 5: received reaches 13, over by 3, so 2 is returned and
		/// received becomes 10. Another token returns 0 and changes nothing.
		/// </summary>
		public static int ReceiveGift(GiftStatus status, string tokenId, int amount)
		{
			if (status.gift_request != tokenId) return 0;

			int quantity = amount;
			status.gift_request_received += amount;
			if (status.gift_request_received > status.gift_request_total) {
				quantity = amount - (status.gift_request_received - status.gift_request_total);
				status.gift_request_received = status.gift_request_total;
			}
			return quantity;
		}

		/// <summary>
		/// Adds to the first entry for tokenId, or appends a new entry when there is none.
		/// </summary>
		public static void AddGiftToProfile(PlayerProfileData profile, string tokenId, int amount)
		{
			ServiceMessages.Token possessedToken = profile.tokens.FirstOrDefault(t => t.id == tokenId);
			if (possessedToken != null && possessedToken.id == tokenId)
			{
				possessedToken.quantity += amount;
			}
			else
			{
				profile.tokens.Add(new ServiceMessages.Token(){
					id = tokenId,
					quantity = amount
				});
			}
		}
	}
}
