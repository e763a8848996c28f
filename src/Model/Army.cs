using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;

namespace Model
{
	public class Army
	{
		/// <summary>
		/// Applies an ArmyUpdate message: the army at its index (added when missing) takes the
		/// heroes. An army left holding no equipped sponsored hero is first saved as that index's
		/// previous army, which Sponsored restores when the lent heroes go.
		/// </summary>
		public static void OnArmyUpdate(Message message, PlayerProfileData profile, MetaContentParser content)
		{
			ArmyUpdate update = new ArmyUpdate();
			update.ParseFromMessage(message);

			while (profile.armies.Count <= update.index)
				profile.armies.Add(new ServiceMessages.Army());

			ServiceMessages.Army army = profile.armies[update.index];
			if (profile.sponsored != null && update.index < profile.sponsored.previous_army.Count &&
				!army.heroes.Any(h => Sponsored.IsEquipped(profile, h)))
			{
				profile.sponsored.previous_army[update.index] = army.Copy();
			}

			army.heroes = new List<string>(update.heroes);
		}
	}
}
