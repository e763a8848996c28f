using UnityEngine;

namespace InGame.View
{
    /// <summary>
    /// Scene marker of the battle scene: where the leaders stand. The blue spot is the local
    /// player's side, the red one the enemy's.
    /// </summary>
    public class LevelData : MonoBehaviour
    {
        public Transform blueLeaderPosition;
        public Transform redLeaderPosition;

        public static LevelData Instance { get; private set; }

        void Awake()
        {
            Instance = this;
        }
    }
}
