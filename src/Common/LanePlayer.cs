/*
 * Defines a lane participant, which may be a bot. It exposes its id, team, army, profile and mode,
 * produces a command for a given simulation and receives messages.
 */
using ServiceMessages;
using Messages;

namespace Common
{
    public interface LanePlayer
    {
        int GetId();
        PlayerTeam GetTeam();
        Army GetArmy();
        PlayerProfileData GetProfile();
        EGameMode GameMode();
        PlayerCommand GetCommand(Simulation simulation);
        void Send(object message);
        void Send(string type, params object[] parameters);
        bool IsBot();
    }
}
