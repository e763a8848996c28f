/*
 * Tests game modes against bit flags by ANDing the raw EGameMode integer with a Flags mask, so
 * results depend on EGameMode values using these bits; bit 1 is skipped.
 */
using System;

namespace Common {
	public static class EGameModeUtils {
		[Flags]
		public enum Flags {
			None = 0,
			Tutorial = 1 << 0,
			Ranked = 1 << 2,
			Casual = 1 << 3,
			Challenge = 1 << 4,
			Any = Tutorial | Ranked | Casual | Challenge,
		};

		public static bool IsTutorial(this EGameMode mode) {
			return HasAnyFlag(mode, Flags.Tutorial);
		}

		public static bool UpdatesElo(this EGameMode mode) {
			return HasAnyFlag(mode, Flags.Ranked);
		}

		public static bool HasAnyFlag(this EGameMode mode, Flags flags) {
			return ((((int)mode) & ((int)flags)) != 0);
		}
	}
}
