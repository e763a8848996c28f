/*
 * Prices a duration as basef times seconds to the exponent, rounded, at least 1 when positive.
 */
using Common;
using Messages;
using System;
using System.Linq;

namespace Model
{
    public static class Economy
	{
		public static int Cost(int seconds, float basef, float exponent)
		{
			if (seconds <= 0)
				return 0;

			double cost = Math.Max(0, basef * Math.Pow(seconds, exponent));
			return Math.Max(1, (int)(cost + 0.5));
		}
	}
}
