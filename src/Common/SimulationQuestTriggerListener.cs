/*
 * Listens to a simulation's events for a fixed list of player profiles and turns them into quest
 * and achievement triggers. Kills fire a "kill" trigger at once, and destroyed units and launched
 * powerups are also kept in a list. When the simulation reports "Terminated", each profile is
 * processed in turn. Its open quest conditions are tested against the stored kills and powerups,
 * counting how many events satisfy each one, and a "battle_end" trigger reports score, time,
 * casualties, kills, powerups and win. The listener subscribes itself in the constructor, so it
 * must exist before the events it should see.
 */
using System.Collections.Generic;
using ServiceMessages;
using System.Linq;

namespace Common
{
    public class SimulationQuestTriggerListener
    {
        /// <summary>
        /// Only "UnitDestroyed" events with a target and "PowerupsLaunched" events are stored. The
        /// list grows for the whole battle and is read only at termination.
        /// </summary>
        List<SimulationEvent> events = new List<SimulationEvent>();

        Simulation simulation;
        List<PlayerProfileData> profiles;
        Lanes.MetaContentParser metacontent;

        public SimulationQuestTriggerListener(
            Simulation simulation, 
            List<PlayerProfileData> profiles,
            Lanes.MetaContentParser metacontent)
        {
            this.simulation = simulation;
            this.profiles = profiles;
            this.metacontent = metacontent;
            // Subscribes here, and nothing in this class unsubscribes.
            simulation.OnEvent += OnEvent;
        }

        public void OnEvent(object sender, SimulationEvent e)
        {
            PlayerProfileData attackerProfile;
            switch (e.type)
            {
                case "UnitDestroyed":
                    // A destroyed event without a target is ignored entirely: it raises no trigger
                    // and is not stored.
                    if (e.target == null)
                    {
                        return;
                    }

                    if (e.attacker != null)
                    {
                        // The kill is credited to the profile that owns the attacker. Kills with
                        // no attacker, or by objects with no matching profile, are still stored
                        // but raise no immediate trigger.
                        attackerProfile = 
                            (from p in profiles
                            where p.pub.id == e.attacker.owner
                            select p).
                            FirstOrDefault();

                        if (attackerProfile != null)
                        {
                            QuestTrigger.OnKill(
                                this.simulation, attackerProfile, 
                                this.metacontent, e.attacker.Stats.name, e.target.Stats.name);
                        }
                    }

                    events.Add(e);
                    break;

                // Termination is handled each time this event arrives, and the stored events are
                // not cleared.
                case "Terminated":
                    OnFinishBattle();
                    break;

                case "PowerupsLaunched":
                    events.Add(e);
                    break;
            }
        }


        void OnFinishBattle()
        {
            Logger.LogWarning("Battle finishing");

            try
            {
                foreach (var profile in profiles)
                {
                    // LINQ queries are deferred, so kills and powerUps are re-evaluated over
                    // events at each use below. kills holds every destroyed object not owned by
                    // this profile, whoever destroyed it.
                    var kills =
                        from e in events
                        where e.type == "UnitDestroyed" && e.target.owner != profile.pub.id
                        select e;

                    var powerUps =
                        from e in events
                        where e.type == "PowerupsLaunched" && e.attacker.owner == profile.pub.id
                        select e;

                    bool alive;
                    GameObject invoker = QuestTrigger.GetInvoker(profile, simulation, out alive);
                    
                    //Battle conditions
                    {
                        // Conditions are collected once and checked twice: first against kills
                        // under "battle_kill", then against powerups under "battle_powerups".
                        var conditionList = Conditions(profile);

                        foreach (ConditionProgress condition in conditionList)
                        {
                            // A null condition, or an id missing from the meta content's condition
                            // table, is logged and skipped, and the loop moves on to the next
                            // condition.
                            if (condition == null || !this.metacontent.conditions.ContainsKey(condition.id))
                            {
                                Logger.LogError(string.Format(
                                    "QuestTrigger.OnFinishBattle battle_kill condition not found: {0}", 
                                    ((condition == null) ? "null" : condition.id)));
                            }
                            else
                            {
                                var satisfied = TimesSatisfied(
                                    "battle_kill", 
                                    this.metacontent.conditions[condition.id], 
                                    kills, 
                                    profiles);

                                // A condition raises a trigger only if at least one event meets
                                // it, and then only once. The first satisfying context is sent
                                // with value set to the count, so 2 of 3 kills satisfying gives
                                // value 2.
                                if (satisfied > 0)
                                {
                                    var context = FindContextThatSatisfies(
                                        "battle_kill", 
                                        this.metacontent.conditions[condition.id],
                                        kills,
                                        profiles);
                                    context.value = satisfied;
                                    Model.Quests.OnTrigger(this.simulation.GameMode, profile, this.metacontent, context);
                                    Model.Achievements.OnTrigger(this.simulation.GameMode, profile, this.metacontent, context);
                                }
                            }
                        }

                        foreach (ConditionProgress condition in conditionList)
                        {
                            if (condition == null || !this.metacontent.conditions.ContainsKey(condition.id))
                            {
                                Logger.LogError(string.Format(
                                    "QuestTrigger.OnFinishBattle battle_powerups condition not found: {0}",
                                    ((condition == null) ? "null" : condition.id)));
                            }
                            else
                            {
                                var satisfied = TimesSatisfied(
                                    "battle_powerups",
                                    this.metacontent.conditions[condition.id], 
                                    powerUps, 
                                    profiles);

                                if (satisfied > 0)
                                {
                                    var context = FindContextThatSatisfies(
                                        "battle_powerups",
                                        this.metacontent.conditions[condition.id], 
                                        powerUps, 
                                        profiles);
                                    context.value = satisfied;
                                    Model.Quests.OnTrigger(this.simulation.GameMode, profile, this.metacontent, context);
                                    Model.Achievements.OnTrigger(this.simulation.GameMode, profile, this.metacontent, context);
                                }
                            }
                        }
                    }

                    // score counts only kills whose target is a unit, leaving out destroyed
                    // objects of other types. casualties counts this profile's own units that were
                    // destroyed.
                    int score = kills.Where(e => e.target.type == GameObjectType.Unit).Count();
                    int casualties =
                        (from e in events
                        where e.type == "UnitDestroyed" && e.target.owner == profile.pub.id && e.target.type == GameObjectType.Unit
                        select e).
                        Count();
                    Model.TriggerContext endContext = new Model.TriggerContext();
                    endContext.trigger = "battle_end";
                    endContext.with = Model.TriggerContext.UnitsFromProfile(profile, this.metacontent, Model.TriggerContext.Team.Player);
                    // Score falls back to 0 when no invoker, live or pooled, exists or when it has
                    // no score component.
                    endContext.contextValues.Add("score",      (float)((invoker == null || invoker.ScoreComponent == null) ? 0 : invoker.ScoreComponent.GetScore()));
                    endContext.contextValues.Add("time", ((this.simulation.GetFrame() - 1f) * Simulation.FRAME_TIME));
                    endContext.contextValues.Add("casualties", (float)casualties);
                    endContext.contextValues.Add("kills", (float)score);
                    endContext.contextValues.Add("powerups", (float)powerUps.Count());
                    // Win means this profile's invoker is on the winning team.
                    endContext.contextValues.Add("win", (float)(invoker != null && invoker.team == simulation.GetWinner() ? 1 : 0));

                    // Heroes are taken from profile.units in that list's order, filtered by the
                    // current army's hero names.
                    var heroes =
                        from u in profile.units
                        where profile.armies[profile.currentArmy].heroes.Contains(u.name)
                        select u;

                    foreach (var h in heroes)
                    {
                        endContext.AddUnit(h, Model.TriggerContext.Team.Player, this.metacontent);
                    }
                    // value 1 marks one ended battle for this profile.
                    endContext.value = 1;
                    Model.Quests.OnTrigger(this.simulation.GameMode, profile, this.metacontent, endContext);
                    Model.Achievements.OnTrigger(this.simulation.GameMode, profile, this.metacontent, endContext);
                }
            }
            catch (System.Exception ex)
            {
                // An exception stops processing for this profile and for every later profile in
                // the list, then is logged.
                Logger.LogError("finishing battle. " + ex.ToString());
            }

        }

        /// <summary>
        /// Resolves a game object to the profile unit with the same stats name, searching the
        /// owning profile's units and totem units. Returns null for a null object, an unknown owner
        /// or no name match.
        /// </summary>
        static Unit FindProfileUnit(IEnumerable<PlayerProfileData> profiles, GameObject go)
        {
            if (go == null)
            {
                return null;
            }

            PlayerProfileData pr = profiles.FirstOrDefault(p => p.pub.id == go.owner);

            return (pr != null) ? pr.units.Union(pr.totem_units).FirstOrDefault((u) => u.name == go.Stats.name) : null;
        }

        /// <summary>
        /// Builds a fresh context for each event, with the attacker as the Player unit and the
        /// target as the Enemy target, each resolved through its own owner's profile. Counts the
        /// contexts that satisfy condition, so empty events give 0.
        /// </summary>
        private int TimesSatisfied(
            string trigger,
            Lanes.Condition condition,
            IEnumerable<SimulationEvent> events, 
            List<PlayerProfileData> profiles)
        {
            int satisfaction = 0;
            foreach (var e in events)
            {
                var context = new Model.TriggerContext();
                context.trigger = trigger;
                if (e.attacker != null)
                {
                    var profileUnit = FindProfileUnit(profiles, e.attacker);
                    context.AddUnit(profileUnit, Model.TriggerContext.Team.Player, metacontent);
                }
                if (e.target != null)
                {
                    var profileUnit = FindProfileUnit(profiles, e.target);
                    context.AddTarget(profileUnit, Model.TriggerContext.Team.Enemy, metacontent);
                }
                if (context.Satisfies(condition, metacontent))
                {
                    ++satisfaction;
                }
            }
            return satisfaction;
        }

        /// <summary>
        /// Builds the same per-event context as TimesSatisfied, but stops at the first satisfying
        /// event and returns its context, or null if none matches. Callers use it only after a
        /// positive count.
        /// </summary>
        private Model.TriggerContext FindContextThatSatisfies(
            string trigger,
            Lanes.Condition condition,
            IEnumerable<SimulationEvent> events,
            List<PlayerProfileData> profiles)
        {
            foreach (var e in events)
            {
                var context = new Model.TriggerContext();
                context.trigger = trigger;
                if (e.attacker != null)
                {
                    var profileUnit = FindProfileUnit(profiles, e.attacker);
                    context.AddUnit(profileUnit, Model.TriggerContext.Team.Player, metacontent);
                }
                if (e.target != null)
                {
                    var profileUnit = FindProfileUnit(profiles, e.target);
                    context.AddTarget(profileUnit, Model.TriggerContext.Team.Enemy, metacontent);
                }
                if (context.Satisfies(condition, metacontent))
                {
                    return context;
                }
            }
            return null;
        }

        /// <summary>
        /// Gathers conditions from the uncompleted stages of every unlocked quest. It then keeps
        /// one per id, the first met in quest and stage order, so a condition shared by two quests
        /// is tested once.
        /// </summary>
        private List<ConditionProgress> Conditions(PlayerProfileData profile)
        {
            List<ConditionProgress> conditions = new List<ConditionProgress>();
            foreach (var q in profile.quests)
            {
                if (q.locked)
                    continue;
                foreach (var s in q.stages)
                {
                    if (s.completed)
                        continue;
                    foreach (var c in s.conditions)
                    {
                        conditions.Add(c);
                    }
                }
            }

            return (from c in conditions
                    group c by c.id into g
                    select g.First()).ToList();
        }
    }
}
