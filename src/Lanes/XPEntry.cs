/*
 * Pairs an xp value with a reward Bundle.
 */
using ServiceMessages;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{xp}")]
    public class XPEntry
    {
        public int xp;
        public Bundle reward;
    }
} //Lanes
