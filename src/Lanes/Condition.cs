/*
 * Data record for a condition; each string field except contextExpression starts empty rather than
 * null.
 */
using System;
using Common;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class Condition
    {
        public string id = string.Empty;
        public string trigger = string.Empty;
        public string target = string.Empty;
        public string with = string.Empty;
        public string without = string.Empty;
        public int eval_last = 0;
        public int repeat = 1;
        /// <summary>
        /// By default modes holds Tutorial, Ranked and Casual together, alongside repeat 1 and
        /// eval_last 0.
        /// </summary>
        public Common.EGameModeUtils.Flags modes = EGameModeUtils.Flags.Tutorial | EGameModeUtils.Flags.Ranked | EGameModeUtils.Flags.Casual;
        public string contextExpression;
    }
} //Lanes
