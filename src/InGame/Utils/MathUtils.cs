using UnityEngine;

namespace InGame.Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// Where the line through p1 and p2 crosses the line through p3 and p4; p1 when they run
        /// parallel.
        /// </summary>
        public static Vector2 LineIntersectionPoint(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
        {
            Vector2 d1 = p2 - p1;
            Vector2 d2 = p4 - p3;
            float cross = d1.x * d2.y - d1.y * d2.x;
            if (cross == 0f)
            {
                return p1;
            }
            float t = ((p3.x - p1.x) * d2.y - (p3.y - p1.y) * d2.x) / cross;
            return p1 + d1 * t;
        }
    }
}
