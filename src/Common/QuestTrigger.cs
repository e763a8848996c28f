/*
 * Raises quest and achievement triggers for a player profile. These are a match-end "win" trigger
 * with unit, rating, score and time values, follow-up "team" and "team_win" triggers for the
 * current army's heroes, and per-kill "kill" triggers. Each trigger builds a TriggerContext and
 * hands the same context to Quests.OnTrigger and then to Achievements.OnTrigger. GetInvoker finds
 * the profile's invoker object, first among the live simulation objects and then in the
 * simulation's pool.
 */
using Model;
using ServiceMessages;
using System;
using System.Linq;

namespace Common
{
    public class QuestTrigger
    {
        internal static GameObject GetInvoker(PlayerProfileData profile, Simulation simulation)
        {
            bool alive;
            return GetInvoker(profile, simulation, out alive);
        }

        /// <summary>
        /// Live objects are searched before the pool, and alive is true only for a live match. A
        /// pooled match is returned with alive false, and no match returns null with alive false.
        /// </summary>
        internal static GameObject GetInvoker(PlayerProfileData profile, Simulation simulation, out bool alive)
        {
            alive = false;
            GameObject invoker = simulation.
            GetObjects().
            Where(o => o.type == GameObjectType.Invoker && o.owner == profile.pub.id).
            FirstOrDefault();
            if (invoker != null)
            {
                alive = true;
                return invoker;
            }

            //try grabbing it from pool
            invoker = simulation.
            GetPool().
            Where(o => o.type == GameObjectType.Invoker && o.owner == profile.pub.id).
            FirstOrDefault();

            return invoker;
        }

        public static void OnFinish(
            Simulation simulation, 
            PlayerProfileData profile, 
            Lanes.MetaContentParser metaContent, 
            bool win)
        {
            if (simulation == null)
            {
                return;
            }

            try
            {
                TriggerContext context = new TriggerContext();
                // value is 1 for a win and 0 for a loss, and the trigger name is "win" in both
                // cases.
                context.value = win ? 1 : 0;
                context.trigger = "win";
                foreach (GameObject o in simulation.GetObjects())
                {
                    if (o != null)
                    {
                        // Each object's stats name is looked up among the profile's units and
                        // totem units. Objects on the simulation's winning team are tagged Player
                        // and all others Enemy.
                        context.AddUnit(
                            (profile.units.Union(profile.totem_units).FirstOrDefault((u) => u.name == o.Stats.name)),
                            (o.team == simulation.GetWinner()) ? TriggerContext.Team.Player : TriggerContext.Team.Enemy,
                            metaContent);
                    }
                }

                context.contextValues.Add("elo", (float)profile.pub.elo);
                context.contextValues.Add("rank", (float)profile.pub.rank);

                // The invoker and its score component are used without a null check here. Any
                // exception raised in this block is caught below and logged, and the triggers
                // after it are then not raised.
                context.contextValues.Add("score", (float)GetInvoker(profile, simulation).ScoreComponent.GetScore());
                // Elapsed time counts frames after the first one: at frame 601 the value is 600 *
                // FRAME_TIME.
                context.contextValues.Add("time", (simulation.GetFrame() - 1f) * Simulation.FRAME_TIME);

                Quests.OnTrigger(simulation.GameMode, profile, metaContent, context);
                Achievements.OnTrigger(simulation.GameMode, profile, metaContent, context);

                // "team" fires after every finished match, and "team_win" fires as well after a
                // win.
                OnTeam(simulation, profile, metaContent, "team");
                if (win)
                {
                    OnTeam(simulation, profile, metaContent, "team_win");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("QuestTrigger.OnFinish exception: {0}\n{1}", ex.Message, ex.StackTrace));
            }
        }

        static void OnTeam(Simulation simulation, PlayerProfileData profile, Lanes.MetaContentParser metaContent, string trigger)
        {
            TriggerContext context = new TriggerContext();
            context.trigger = trigger;
            context.value = 1;
            // Uses the heroes of the army at index currentArmy and resolves each one by name in
            // profile.units only, not in the totem units.
            foreach (string hero in profile.armies[profile.currentArmy].heroes)
            {
                context.AddUnit(profile.units.FirstOrDefault(o => o.name == hero), TriggerContext.Team.Player, metaContent);
            }

            Quests.OnTrigger(simulation.GameMode, profile, metaContent, context);
            Achievements.OnTrigger(simulation.GameMode, profile, metaContent, context);
        }

        /// <summary>
        /// Returns null when profile is null, otherwise the first unit or totem unit whose name
        /// equals name.
        /// </summary>
        static ServiceMessages.Unit FindProfileUnit(PlayerProfileData profile, string name)
        {
            return (profile != null) ? profile.units.Union(profile.totem_units).FirstOrDefault(u => u.name == name) : null;
        }

        public static void OnKill(Simulation simulation, PlayerProfileData profile, Lanes.MetaContentParser metaContent, 
            string attacker, string target)
        {
            TriggerContext context = new TriggerContext();
            context.trigger = "kill";
            context.value = 1;
            // Attacker and target are both resolved in the attacker's profile, so for a target
            // that profile does not own, AddTarget receives null.
            context.AddUnit(FindProfileUnit(profile, attacker), TriggerContext.Team.Player, metaContent);
            context.AddTarget(FindProfileUnit(profile, target), TriggerContext.Team.Enemy, metaContent);

            Quests.OnTrigger(simulation.GameMode, profile, metaContent, context);
            Achievements.OnTrigger(simulation.GameMode, profile, metaContent, context);
        }
    }
}
