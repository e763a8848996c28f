/*
 * Holds a match's tuning values: named floats filled from the start info's parallel globalParams
 * and globalValues lists, plus lane length, invoker offset and common zone size from the level
 * data. Get returns 0 for any missing name, and for every name when the empty constructor was
 * used.
 */
using System.Collections.Generic;
using Messages;

namespace Common
{
    public class Globals
    {
        private Dictionary<string, float> rows = null;

        public Globals()
        {
        }

        public Globals(GameStartInfo info)
        {
            rows = new Dictionary<string, float>();

            for (int i = 0; i < info.globalParams.Count; ++i)
            {
                rows.Add(info.globalParams[i], info.globalValues[i]);
            }

			this.laneLength = info.levelData.laneLength;
			this.invokerOffset = info.levelData.invokerOffset;
			this.commonZone = info.levelData.commonZone;
        }

        public float laneLength = 200f;
        public float invokerOffset = 40f;
        public float commonZone = 60f;

        public float Get(string parameter)
        {
            if (!Has(parameter))
            {
                return 0;
            }

            return rows[parameter];
        }

        internal bool Has(string parameter)
        {
            return rows != null && rows.ContainsKey(parameter);
        }
    }
}
