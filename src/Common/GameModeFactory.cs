/*
 * Maps a mode to its GameMode object: the three tutorial modes share TutorialMode, which receives
 * the mode, and any unlisted mode falls back to RankedMode.
 */
using UnityEngine;
using Lanes;

namespace Common {
	public class GameModeFactory {
		public static GameMode Create(EGameMode mode) {
			switch (mode) {
			case EGameMode.Tutorial0:
			case EGameMode.Tutorial1:
			case EGameMode.Tutorial2:
				return new TutorialMode(mode);
			case EGameMode.Casual: return new CasualMode();
			case EGameMode.Challenge: return new ChallengeMode();
			default: return new RankedMode();
			}
		}
	}
}
