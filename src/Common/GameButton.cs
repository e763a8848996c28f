/*
 * Lists fourteen command kinds with None as zero. Server-prefixed entries share one numbering with
 * player actions such as SpawnUnit and Chat.
 */
namespace Common
{
    public enum GameButton
    {
        None,
        SpawnUnit,
        SpawnUnitFromPowerUp,
        KillUnit,
        Powerup,
        RetreatBegin,
        RetreatEnd,
        SetMinionLane,
        SpawnMinions,
        ServerCreateMinion,
        ServerDeployPowerup,
        ServerAnticipateBonus,
        ServerSpawnBonus,
        Chat
    }
}
