using System.Linq;
using Lanes;
using ServiceMessages;

namespace Model
{
	/// <summary>
	/// Rules on the profile's wallet and experience shared by every reward and cost.
	/// </summary>
	public class Profile
	{
		/// <summary>
		/// The level is the number of xp table entries reached, e.g. entries 0, 100, 300 and 150 xp
		/// give level 2.
		/// </summary>
		public static int GetLevel(PlayerProfileData profile, MetaContentParser content)
		{
			return content.xp.Values.Count(e => e.xp <= profile.pub.xp);
		}

		/// <summary>
		/// Grants a bundle: gems, xp (each level reached is left pending for its level-up reward),
		/// tokens and materials added to their stack or a new one, boxes queued, and a locked or
		/// missing hero unlocked at level 1 as new, with its totem units when it is a leader. An
		/// avatar needs nothing: it is owned through the achievement that gives it.
		/// </summary>
		public static void Reward(Bundle bundle, PlayerProfileData profile, MetaContentParser content)
		{
			profile.gems += bundle.gems;

			int level = GetLevel(profile, content);
			profile.pub.xp += bundle.xp;
			int levels = GetLevel(profile, content) - level;
			if (levels > 0)
			{
				profile.xp_level_up = true;
				profile.xp_level_up_nlevels += levels;
			}

			foreach (ServiceMessages.Token t in bundle.tokens)
			{
				Gifts.AddGiftToProfile(profile, t.id, t.quantity);
			}

			foreach (ServiceMessages.Material m in bundle.materials)
			{
				ServiceMessages.Material mine = profile.materials.FirstOrDefault(o => o.id == m.id);
				if (mine != null)
					mine.quantity += m.quantity;
				else
					profile.materials.Add(m.Copy());
			}

			foreach (ServiceMessages.Gacha g in bundle.gachas)
			{
				profile.gachas.Add(new ServiceMessages.Gacha { type = g.type, guaranteed_id = g.guaranteed_id, guaranteed_tier = g.guaranteed_tier });
			}

			if (!string.IsNullOrEmpty(bundle.heroUnlock))
			{
				Unlock(profile, profile.units, bundle.heroUnlock);
				if (content.totems.ContainsKey(bundle.heroUnlock))
				{
					Unlock(profile, profile.totem_units, content.totems[bundle.heroUnlock].tower);
					Unlock(profile, profile.totem_units, content.totems[bundle.heroUnlock].minion);
				}
			}
		}

		static void Unlock(PlayerProfileData profile, System.Collections.Generic.List<ServiceMessages.Unit> units, string name)
		{
			ServiceMessages.Unit unit = units.FirstOrDefault(u => u.name == name);
			if (unit == null)
			{
				units.Add(new ServiceMessages.Unit { name = name, level = 1, power_level = 1, auto_level = 1, isNew = true });
			}
			else if (unit.level < 1)
			{
				unit.level = 1;
				unit.power_level = unit.auto_level = 1;
				unit.isNew = true;
			}
		}

		/// <summary>
		/// Whether the profile holds the gems, each token and each material of a cost; stacks of
		/// the same id add up. No cost is never held.
		/// </summary>
		public static bool Have(Bundle cost, PlayerProfileData profile)
		{
			if (cost == null)
				return false;

			return profile.gems >= cost.gems &&
				cost.tokens.All(t => profile.tokens.Where(o => o.id == t.id).Sum(o => o.quantity) >= t.quantity) &&
				cost.materials.All(m => profile.materials.Where(o => o.id == m.id).Sum(o => o.quantity) >= m.quantity);
		}

		/// <summary>
		/// Takes a cost the profile holds (see Have) from its gems and stacks, first stacks first.
		/// </summary>
		internal static void Pay(Bundle cost, PlayerProfileData profile)
		{
			profile.gems -= cost.gems;
			foreach (ServiceMessages.Token t in cost.tokens)
			{
				int left = t.quantity;
				foreach (ServiceMessages.Token mine in profile.tokens.Where(o => o.id == t.id))
				{
					int taken = System.Math.Min(left, mine.quantity);
					mine.quantity -= taken;
					left -= taken;
				}
			}
			foreach (ServiceMessages.Material m in cost.materials)
			{
				int left = m.quantity;
				foreach (ServiceMessages.Material mine in profile.materials.Where(o => o.id == m.id))
				{
					int taken = System.Math.Min(left, mine.quantity);
					mine.quantity -= taken;
					left -= taken;
				}
			}
		}
	}
}
