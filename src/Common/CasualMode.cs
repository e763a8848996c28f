/*
 * Ends a casual match for one player by reporting it to QuestTrigger.OnFinish with a win flag:
 * true for the winner, false for both the loser and a draw. None of the three overrides calls the
 * RankedMode version.
 */
using ServiceMessages;
using InGame.Utils;
using Lanes;

namespace Common {
	public class CasualMode : RankedMode {
		public override EGameMode Mode { get { return EGameMode.Casual; } }

		public override void UpdateWinnerProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation)
		{
			QuestTrigger.OnFinish(simulation, profile, metaContent, true);
		}

		public override void UpdateLoserProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation)
		{
			QuestTrigger.OnFinish(simulation, profile, metaContent, false);
		}

		public override void UpdateDraftProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation)
		{
			QuestTrigger.OnFinish(simulation, profile, metaContent, false);
		}
	}
}
