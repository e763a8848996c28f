/*
 * Pairs a throws count with a token list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Lanes
{
    public class UnlockOrderRow
    {
        public int throws;
        public List<string> tokens = new List<string>();
    }
} //Lanes
