using System.Collections.Generic;
using Common;
using UnityEngine;

namespace InGame.View
{
    /// <summary>
    /// A round spot on the field (x and z of the scene) kept by a unit view while it stands
    /// still, so the units that stop near each other stand apart.
    /// </summary>
    public class Reservation
    {
        public UnityEngine.GameObject gameObject;
        public Vector2 position;
        public float radius;
    }

    /// <summary>
    /// The spots held on the field. The last one made is the one the views use.
    /// </summary>
    public class TicketSystem
    {
        private const int MAX_STEPS_BACK = 16;

        private readonly List<Reservation> reservations = new List<Reservation>();

        public TicketSystem()
        {
            Instance = this;
        }

        public static TicketSystem Instance { get; private set; }

        public void AddReservation(Reservation reservation)
        {
            if (!reservations.Contains(reservation))
            {
                reservations.Add(reservation);
            }
        }

        public void RemoveReservation(Reservation reservation)
        {
            reservations.Remove(reservation);
        }

        public void Clear()
        {
            reservations.Clear();
        }

        /// <summary>
        /// The nearest free spot for a circle of the given radius: the target first, then steps of
        /// stepBack along the lane and sidewise, never farther than maxSeparation from the target
        /// or from the lane's centre. Without one, success is false and the asker's own position
        /// comes back.
        /// </summary>
        public Vector2 FindSpot(Vector2 target, float radius, PlayerTeam team, Vector2 laneCenter, Vector2 position, float maxSeparation, float stepBack, out bool success)
        {
            int backSteps = stepBack == 0f ? 1 : Mathf.Min(MAX_STEPS_BACK, (int)(maxSeparation / Mathf.Abs(stepBack)) + 1);
            int sideSteps = radius > 0f ? (int)(maxSeparation / (2f * radius)) : 0;
            for (int back = 0; back < backSteps; back++)
            {
                // Sidewise offsets nearest first: 0, +1, -1, +2, -2...
                for (int i = 0; i <= 2 * sideSteps; i++)
                {
                    int side = (i + 1) / 2 * (i % 2 == 1 ? 1 : -1);
                    Vector2 spot = new Vector2(target.x - back * stepBack, target.y + side * 2f * radius);
                    if (Mathf.Abs(spot.y - laneCenter.y) <= maxSeparation && IsFree(spot, radius))
                    {
                        success = true;
                        return spot;
                    }
                }
            }
            success = false;
            return position;
        }

        private bool IsFree(Vector2 spot, float radius)
        {
            foreach (Reservation r in reservations)
            {
                if ((r.position - spot).magnitude < r.radius + radius)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
