/*
 * Names the message types of the team lobby as string constants.
 */
namespace TeamLobby
{
    public class TeamLobby
    {

        /// <summary>
        /// Each value is a message type string.
        /// </summary>
        public const string PLAYER_JOIN = "TeamLobbyPlayerJoin";
        public const string PLAYER_LEFT = "TeamLobbyPlayerLeft";
        public const string CHAT = "TeamLobbyChat";
        public const string TEAM_SELECTED = "TeamLobbyTeamSelected";
        public const string READY = "TeamLobbyReady";
        public const string START = "TeamLobbyStart";

        public TeamLobby()
        {
        }
    }
}
