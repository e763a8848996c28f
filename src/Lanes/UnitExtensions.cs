using System.Linq;
using ServiceMessages;
using UnityEngine;

namespace Lanes
{
	/// <summary>
	/// The sizes a unit's portrait comes in.
	/// </summary>
	public enum Avatar
	{
		Button, Circle, Hud, Large, XLarge, Story
	}

	/// <summary>
	/// Portraits, profile counts and slot kinds of units.
	/// </summary>
	public static class UnitExtensions
	{
		/// <summary>
		/// The portrait sprite of a unit in one size: Resources "Avatars/{size}/{prefab}_{size}"
		/// (size in lower case), the prefab read from the loaded content.
		/// </summary>
		public static Sprite GetUnitAvatar(this string unitName, Avatar avatar)
		{
			string prefab = Content.UnitsData.ContainsKey(unitName) ? Content.UnitsData[unitName].prefab : unitName;
			string size = avatar.ToString().ToLowerInvariant();
			return Resources.Load<Sprite>("Avatars/" + size + "/" + prefab + "_" + size);
		}

		public static Sprite GetAvatarS(this ServiceMessages.Unit unit, Avatar avatar)
		{
			return unit.name.GetUnitAvatar(avatar);
		}

		public static Sprite GetAvatarS(this UnitData unit, Avatar avatar)
		{
			return unit.id.GetUnitAvatar(avatar);
		}

		public static Sprite GetAvatarS(this Messages.UnitDescription unit, Avatar avatar)
		{
			return unit.name.GetUnitAvatar(avatar);
		}

		/// <summary>
		/// Tokens held for a unit: all stacks of the unit's token.
		/// </summary>
		public static int GetNumTokens(this PlayerProfileData profile, MetaContentParser content, string unitName)
		{
			string token = content.unitsData[unitName].token_name;
			return profile.tokens.Where(t => t.id == token).Sum(t => t.quantity);
		}

		public static int GetNumMaterials(this PlayerProfileData profile, MetaContentParser content, string materialId)
		{
			return profile.materials.Where(m => m.id == materialId).Sum(m => m.quantity);
		}

		/// <summary>
		/// The army slot kind (Model.Unit.Tier as a number: 0 leader, 1 hero, 2 titan), read from
		/// the loaded content.
		/// </summary>
		public static int GetTier(this ServiceMessages.Unit unit)
		{
			return (int)Model.Unit.GetTier(unit.name, Content.Parser);
		}

		/// <summary>
		/// The unit is offered to the player: its content entry is not disabled.
		/// </summary>
		public static bool isAvailable(this ServiceMessages.Unit unit)
		{
			return !Content.UnitsData[unit.name].disabled;
		}
	}
}
