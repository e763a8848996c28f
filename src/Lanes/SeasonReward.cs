/*
 * Pairs a rank number with the Bundle given for it.
 */
namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("Rank {rank}")]
    public class SeasonReward
    {
        public int rank;
        public ServiceMessages.Bundle reward;
    }
} //Lanes
