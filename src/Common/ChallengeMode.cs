/*
 * Reuses the casual end-of-match handling while reporting its mode as Challenge.
 */
namespace Common {
	public class ChallengeMode : CasualMode {
		public override EGameMode Mode { get { return EGameMode.Challenge; } }
	}
}
