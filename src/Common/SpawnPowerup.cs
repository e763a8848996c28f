/*
 * Implements powerups that spawn units. Deploy works out a destination lane and position from the
 * powerup's parameters, relative to the deploying object, and hands them to Spawn. Spawn creates
 * the powerup's unit through the simulation using the factory of the player's invoker. Charge
 * selects no existing objects.
 */
using Messages;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class SpawnPowerup
    {
        public static IEnumerable<GameObject> Charge(
            Simulation simulation,
            GameObject gameObject,
            UnitPower powerup)
        {
            // Returns an empty sequence, so this powerup type affects no existing objects.
            return Enumerable.Empty<GameObject>();
        }

        public static List<GameObject> Spawn(Simulation simulation, GameObject gameObject, UnitPower power, int lane, float posx, int playerId)
        {
            // Without a unit description nothing spawns: the error is logged and an empty list is
            // returned.
            if (power.unitParameter == null)
            {
                Logger.LogError("power.unitParameter is null");
                return new List<GameObject>();
            }
            UnitDescription uniDesc = power.unitParameter.Copy();
            var invokers = simulation.GetObjectsByType(GameObjectType.Invoker);
            // Takes the first invoker whose summoner belongs to playerId; if none exists, there is
            // no factory and nothing spawns.
            var invoker = invokers.FirstOrDefault(i => i.SummonerComponent.playerId == playerId);
            GameObjectFactory factory = invoker != null ? invoker.SummonerComponent.factory : null;
            // The spawning object's unit type is passed as the reason, cast to int.
            List<GameObject> spawned = simulation.SpawnUnit(uniDesc,
                factory,
                lane,
                posx: posx,
                playerId: playerId,
                spawner: GameButton.SpawnUnitFromPowerUp,
                reason: (int)gameObject.unitType
                );

            // On the authority the log lists the spawned object ids. Elsewhere it notes that the
            // server is expected to send the result.
            Logger.Log(
                "[#" + simulation.GetFrame() + "]"
                + " unit " + gameObject.gameObjectId
                + (simulation.IsAuthority
                ? " spawned " + InGame.Utils.TextUtils.FormatConvert<GameObject>(spawned, go => go.gameObjectId.ToString(), "{", "}", ", ")
                : " spawned something (expecting update from server)"),
                Logger.Level.Medium);

            return spawned;
        }

        public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, UnitPower power, int playerId, int depth)
        {
            DestinationUtils.Parameters destination = ContentParser.ParseDestinationParameters(power.parameters);
            DestinationUtils.Destination spawnDestination = DestinationUtils.CalculateDestination(simulation.globals, destination, gameObject);

            Spawn(simulation, gameObject, power, spawnDestination.lane, spawnDestination.posx, playerId);

            // Recovering is returned whatever Spawn produced, including an empty list.
            return PowerupComponent.State.Recovering;
        }
    }
}
