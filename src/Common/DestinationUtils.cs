using System;

namespace Common
{
    /// <summary>
    /// Where a power puts something: the caster's lane or the other one, posXDelta ahead of the
    /// caster in its walking direction (behind when negative), kept on the lane.
    /// </summary>
    public static class DestinationUtils
    {
        public enum Lane { Same, Other }

        public struct Parameters
        {
            public Lane lane;
            public float posXDelta;
        }

        public struct Destination
        {
            public int lane;
            public float posx;
        }

        public static Destination CalculateDestination(Globals globals, Parameters parameters, GameObject gameObject)
        {
            Destination destination = new Destination();
            destination.lane = parameters.lane == Lane.Other ? GameUtils.OtherLane(gameObject.lane) : gameObject.lane;
            float half = globals.laneLength / 2;
            destination.posx = Math.Max(-half, Math.Min(half, gameObject.posx + GameUtils.SpeedFactor(gameObject) * parameters.posXDelta));
            return destination;
        }
    }
}
