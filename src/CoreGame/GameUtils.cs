using System.Collections.Generic;
using Common;
using UnityEngine;

namespace CoreGame
{
    /// <summary>
    /// The battle's view side: where a lane position lies in the scene, seen from the local
    /// player's side (the field is turned half round for Blue, so the own leader is always on the
    /// left), and which scene object shows a battle object.
    /// </summary>
    public static class GameUtils
    {
        /// <summary>
        /// Scene length of a lane and distance of each lane's centre from the middle of the field.
        /// </summary>
        private const float FIELD_LENGTH = 200f;
        private const float LANE_Z = 12f;

        private static PlayerTeam playerTeam = PlayerTeam.Red;
        private static readonly Dictionary<int, ModelConnection> views = new Dictionary<int, ModelConnection>();

        public static void SetPlayerTeam(PlayerTeam team)
        {
            playerTeam = team;
        }

        public static PlayerTeam GetPlayerTeam()
        {
            return playerTeam;
        }

        /// <summary>
        /// A new battle (or a restored one) starts with no views bound.
        /// </summary>
        public static void OnStartGame()
        {
            views.Clear();
        }

        /// <summary>
        /// Scene units per lane unit.
        /// </summary>
        public static float GetUnitScale(Globals globals)
        {
            return FIELD_LENGTH / globals.laneLength;
        }

        /// <summary>
        /// Lane positions are in Red's frame; for any other side both the lane axis and the two
        /// lanes are mirrored, as the lane ids the client sends are.
        /// </summary>
        public static Vector3 GetPosition(Globals globals, float posx, int lane)
        {
            bool mirrored = playerTeam != PlayerTeam.Red;
            int viewLane = mirrored ? 1 - lane : lane;
            return new Vector3((mirrored ? -posx : posx) * GetUnitScale(globals), 0f, viewLane == 0 ? LANE_Z : -LANE_Z);
        }

        /// <summary>
        /// Towers stand on whole scene units along the lane.
        /// </summary>
        public static Vector3 SnapTower(Vector3 position)
        {
            return new Vector3(Mathf.Round(position.x), position.y, position.z);
        }

        internal static void Bind(int gameObjectId, ModelConnection view)
        {
            views[gameObjectId] = view;
        }

        /// <summary>
        /// The active scene object bound to the battle object with this id, or null once its view
        /// has left the scene or serves another object.
        /// </summary>
        public static UnityEngine.GameObject FindUnityGameObject(this int gameObjectId)
        {
            ModelConnection view;
            if (!views.TryGetValue(gameObjectId, out view) || view == null || view.model == null ||
                view.model.gameObjectId != gameObjectId || !view.gameObject.activeInHierarchy)
            {
                return null;
            }
            return view.gameObject;
        }
    }
}
