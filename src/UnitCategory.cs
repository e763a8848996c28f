/*
 * Builds a unit's category icon name and localization key from its content category. The Titan
 * variants are folded into their base categories first.
 */
using System;
using Common;

public static class UnitCategory
{
	public static string spriteName(string name)
	{
		Common.Category category = BaseCategory(Lanes.Content.UnitsData[name].category);
		return "icon_" + category;
	}

	public static string tid(string name)
	{
		Common.Category category = BaseCategory(Lanes.Content.UnitsData[name].category);
		return "TID_CATEGORY_"+category.ToString().ToUpper();
	}

	/// <summary>
	/// For example, TitanTank becomes Tank, giving "icon_Tank" and "TID_CATEGORY_TANK". Categories
	/// not listed pass through unchanged.
	/// </summary>
	private static Category BaseCategory(Category category)
	{
		switch (category)
		{
			case Category.TitanDps:
				return Category.Dps;
			case Category.TitanSupport:
				return Category.Support;
			case Category.TitanTank:
				return Category.Tank;
		}

		return category;
	}
}
