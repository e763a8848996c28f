/*
 * Extension methods that classify a unit Category. IsRegularHero and IsTitan each accept three
 * categories with no overlap, while IsDps, IsTank and IsSupport each match both the regular and
 * the titan form of their role. Bot uses IsRegularHero and IsTitan to filter the pools it draws
 * armies and avatars from. Any category not listed in a switch returns false.
 */
namespace Common
{
    public static class EnumUtils
    {
        /// <summary>
        /// True only for Dps, Support and Tank. An invoker or a titan returns false.
        /// </summary>
        public static bool IsRegularHero(this Category c)
        {
            switch (c)
            {
                case Category.Dps:
                case Category.Support:
                case Category.Tank:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only for the three titan categories.
        /// </summary>
        public static bool IsTitan(this Category c)
        {
            switch (c)
            {
                case Category.TitanDps:
                case Category.TitanSupport:
                case Category.TitanTank:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Matches the dps role whether or not the unit is a titan.
        /// </summary>
        public static bool IsDps(this Category c)
        {
            switch(c)
            {
                case Category.TitanDps:
                case Category.Dps:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsTank(this Category c)
        {
            switch (c)
            {
                case Category.TitanTank:
                case Category.Tank:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsSupport(this Category c)
        {
            switch (c)
            {
                case Category.TitanSupport:
                case Category.Support:
                    return true;
                default:
                    return false;
            }
        }
    }

}
