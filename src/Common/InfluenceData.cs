/*
 * Describes how an influence is targeted: its shape, which side it affects, and combinable bit
 * flags valued 1, 2, 4 and 8.
 */
using UnityEngine;
using System;

namespace Common
{
    public struct InfluenceData
    {
        public float center;
    }

    public enum InfluenceType { None, Area, Single, Own, BothLanesArea }

    public enum InfluenceSide { Friendly, OtherFriendly, Enemy, All }

    [Flags]
    public enum InfluenceFlags
    {
        ElasticTarget = (1 << 0),
        ForceSameLane = (1 << 1),
        Sort = (1 << 2),
        All = (1 << 3)
    }
}
