/*
 * Declares the game mode identifiers and the contract each mode implements. The interface covers
 * building a GameStartInfo from a random source, a battle config and the lane players, and
 * starting a Simulation with an object-id counter passed by ref, so the caller's counter sees any
 * change. It also covers telling when play is finished and who won, updating winner, loser and
 * draft profiles and ELO, and creating bots or replacement bots.
 */
using System.Collections.Generic;
using Messages;
using ServiceMessages;
using Lanes;

namespace Common
{
	public enum EGameMode
	{
		None = 0,
        /// <summary>
        /// Each tutorial value sets one high bit plus bit 0. For example, Tutorial0 = 65536 + 1 =
        /// 65537, which keeps it apart from the Ranked, Casual and Challenge bits 4, 8 and 16.
        /// </summary>
        Tutorial0 = (1 << 16) + 1,
        Tutorial1 = (1 << 17) + 1,
        Tutorial2 = (1 << 18) + 1,
		Ranked = (1 << 2),
		Casual = (1 << 3),
		Challenge = (1 << 4),
	}

	public interface GameMode
	{
		GameStartInfo CreateGameStartInfo(System.Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metaContent = null);
		void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter);
		bool Finished(Simulation simulation);
		PlayerTeam GetWinner(Simulation simulation);

		void UpdateWinnerProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation);
		void UpdateLoserProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation);
        void UpdateDraftProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation);
        void UpdateELO(PlayerProfileData winner, PlayerProfileData loser);

		LanePlayer CreateBot(MetaContentParser metaContent, int bot_id, PlayerTeam team);
		LanePlayer CreateReplacementBot(MetaContentParser metaContent, LanePlayer player);

		EGameMode Mode { get; }
	}
}
