using System.Linq;
using ServiceMessages;

namespace Lanes
{
	/// <summary>
	/// Profile counts and slot kinds for units (the avatar sprites live in the client's part).
	/// </summary>
	public static partial class UnitExtensions
	{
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
	}
}
