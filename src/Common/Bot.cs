/*
 * Drives a computer-controlled lane player. Constructors build or copy an army and a profile. On
 * each tick, GetCommand counts frames until a randomly chosen decision frame, then runs BotAI,
 * which scores both lanes and queues one spawn or powerup command that GetCommand hands out once.
 * Army picks, timing and choices all draw from the Random in the random field, so a seed repeats
 * its results only while the order of draws stays the same. Static helpers build random or named
 * armies and default profiles, and the tutorial bots reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using InGame.Utils;
using Lanes;
using ServiceMessages;

namespace Common
{
  public partial class Bot : LanePlayer
    {

        private int id;

        /// <summary>
        /// Clamped to 0..9 by the constructors. A higher skill shortens the wait between decisions.
        /// </summary>
        private int skill;
        /// <summary>
        /// Pending command. BotAI sets it and GetCommand clears it once handed out.
        /// </summary>
        private Messages.PlayerCommand command;
        /// <summary>
        /// Number of GetCommand calls since the last decision. It is compared against
        /// nextDecisionFrame.
        /// </summary>
        private int frame;
        private System.Random random;
        private int nextDecisionFrame;

        private PlayerTeam team;
		protected ServiceMessages.Army army;

        /// <summary>
        /// When true, BotAI always targets lane 1 instead of the highest-scoring lane.
        /// </summary>
        private bool limitToOneLane;

		ServiceMessages.PlayerProfileData profile;

		/// <summary>
		/// The body draws from newRand in this order: the first decision delay, then the avatar
		/// index.
		/// </summary>
		private Bot(MetaContentParser metaContent, int id, System.Random newRand, PlayerTeam team, int skill, Army newArmy, bool limitToOneLane = false)
		{
			this.id = id;
			this.team = team;
			this.limitToOneLane = limitToOneLane;
			if(skill < 0){
				skill = 0;
			}
			if(skill > 9){
				skill = 9;
			}
			this.skill = skill;
			this.random = newRand;
			nextDecisionFrame = random.Next(25);


			army = newArmy;

			// The name seed adds an unseeded random number to the id, so rseed does not reproduce
			// the username. The avatar below does use the seeded random.
			profile = CreateProfile(GetId()+new System.Random().Next());
			// Picks one regular hero id with a non-empty token name, through ElementAtChecked with
			// a random index.
			profile.pub.avatar =  metaContent.unitsData.Where(u=>EnumUtils.IsRegularHero(u.Value.category) && !string.IsNullOrEmpty(u.Value.token_name))
							    .Select(u => u.Value.id).ElementAtChecked(random.Next());
			profile.armies = new List<Army>(){army};
			profile.currentArmy = 0;
			FillProfileUnitsWithArmy(metaContent, profile);
		}

        /// <summary>
        /// The argument to the chained constructor is evaluated before it runs, so GetRandomArmy
        /// takes its draws from newRand ahead of the decision delay and the avatar.
        /// </summary>
        private Bot(MetaContentParser metaContent, int id, System.Random newRand, PlayerTeam team, int skill, bool limitToOneLane = false) : this(metaContent, id, newRand, team, skill, CreateArmy(GetRandomArmy(metaContent, newRand)), limitToOneLane)
        {
		}

        public Bot(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill, bool limitToOneLane = false) : this(metaContent, id, new System.Random(rseed), team, skill, limitToOneLane)
        {
        }

        /// <summary>
        /// A null or empty armyNames makes CreateArmy return null, and that null army is what gets
        /// stored.
        /// </summary>
        public Bot(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill, List<string> armyNames, bool limitToOneLane = false) : this(metaContent, id, new System.Random(rseed), team, skill, CreateArmy(armyNames), limitToOneLane)
        {
        }

        /// <summary>
        /// Creates a bot with similar profile to the player.
        /// </summary>
        /// <param name="metaContent">Meta content.</param>
        /// <param name="player">Player who want to make a bot copy.</param>
        /// <param name="limitToOneLane">If set to <c>true</c> limit to one lane.</param>
        public Bot(MetaContentParser metaContent, int rseed, int skill, LanePlayer player, bool limitToOneLane = false)
        {
			// The copy shares the player's id and team, so it answers GetId and GetTeam exactly as
			// the player does.
			this.id = player.GetId();
			team = player.GetTeam();
			this.limitToOneLane = limitToOneLane;
			if(skill < 0){
				skill = 0;
			}
			if(skill > 9){
				skill = 9;
			}
			this.skill = skill;
			this.random = new System.Random(rseed);
			nextDecisionFrame = random.Next(25);
	
			army = player.GetArmy();

			// The copied profile keeps the player's name, avatar and units, but its public id and
			// device id are blanked and its elo is reset to 1200.
			profile = player.GetProfile().Copy();
			profile.pub.id = string.Empty;
			profile.device_id = string.Empty;
			profile.pub.elo = 1200;
		}

        public int GetId()
        {
            return id;
        }

        public PlayerTeam GetTeam()
        {
            return team;
        }

        /// <summary>
        /// Returns at most one command per decision and null on all other calls. The first decision
        /// comes within 25 calls, because nextDecisionFrame starts in 0..24.
        /// </summary>
        public Messages.PlayerCommand GetCommand(Simulation simulation)
        {
            frame++;

            // Get new command after we pass action wait
            if (frame >= nextDecisionFrame)
            {
                frame = 0;

                // Skill 9 gives a wait in [15, 25) frames, skill 7 gives [45, 75) and skill 0
                // gives [150, 250). The upper bound of Random.Next is exclusive.
                int minWaitFrames = (10 - skill) * 15;
                int maxWaitFrames = (10 - skill) * 25;
                nextDecisionFrame = random.Next(minWaitFrames, maxWaitFrames);

                BotAI(simulation);
            }

            if (command != null)
            {
                // The command is stamped with the current simulation frame and cleared, so it is
                // returned only once.
                command.frame = simulation.GetFrame();
				var returnCommand = command;
                command = null;
				return returnCommand;
            }

            return null;
        }

        /// <summary>
        /// Messages addressed to a bot are discarded.
        /// </summary>
        public void Send(object message)
        {
        }

        public void Send(string type, params object[] parameters)
        {
        }

        public bool IsBot()
        {
            return true;
        }

		public virtual ServiceMessages.Army GetArmy()
		{
			return army;
		}

        /// <summary>
        /// Deterministic for a given seed and unit content.
        /// </summary>
        public static Army GenericArmy(MetaContentParser metacontent, int rseed)
        {
            System.Random random = new System.Random(rseed);
            return CreateArmy(GetRandomArmy(metacontent, random));
        }

        /// <summary>
        /// Returns five ids in a fixed order: one invoker, three distinct regular heroes (a
        /// repeated draw is simply drawn again), then one titan. Only units with a non-empty token
        /// name are eligible.
        /// </summary>
        private static List<string> GetRandomArmy(MetaContentParser metacontent, System.Random random)
        {
            List<string> ret = new List<string>();
            // Add random invoker
            ret.Add(metacontent.unitsData.Where(u => u.Value.category == Category.Invoker && !string.IsNullOrEmpty(u.Value.token_name))
                        .Select(u => u.Value.id).ElementAtChecked(random.Next()));

            // Add 3 random dps/tank/support
            while(ret.Count < 4)
            {
                string id = metacontent.unitsData.Where(u => u.Value.category.IsRegularHero() && !string.IsNullOrEmpty(u.Value.token_name))
                        .Select(u => u.Value.id).ElementAtChecked(random.Next());
                if (!ret.Contains(id))
                {
                    ret.Add(id);
                }
            }

            // Add random titan
            ret.Add(metacontent.unitsData.Where(u => EnumUtils.IsTitan(u.Value.category) && !string.IsNullOrEmpty(u.Value.token_name))
                        .Select(u => u.Value.id).ElementAtChecked(random.Next()));

            return ret;
        }

        /// <summary>
        /// Copies the names into a new Army in the same order. A null or empty list returns null
        /// rather than an empty army.
        /// </summary>
        public static Army CreateArmy(List<string> names)
        {
            if (names == null || names.Count == 0)
            {
                return null;
            }

            Army army = new Army();
            for (int i = 0; i < names.Count; i++)
            {
                army.heroes.Add(names[i]);
            }

            return army;
        }

        /// <summary>
        /// Leaves no command in three cases: the bot has no invoker on its team with a matching
        /// player id, a 30% skip roll succeeds (random.Next(100) below 30), or the team already
        /// holds 50 or more objects. The invoker check comes before the skip roll, so the roll is
        /// only drawn when an invoker exists.
        /// </summary>
        void BotAI(Simulation simulation)
        {
            command = null;

            int lanes = 2;
            int skipChance = 30; // Percentage chance to skip acting
            int maxUnits = 50;
                

            var influencer = simulation.GetObjectsByType(GameObjectType.Invoker, GetTeam()).FirstOrDefault(o =>  o.SummonerComponent.playerId == GetId());
            if(influencer == null){
                return;
            }
            if(random.Next(100) < skipChance)
            {
                return;
            }
            var from = GetTeam();
            var ourUnits = simulation.GetObjectsOfTeam(from);
            if (ourUnits.Count() >= maxUnits)
            {
                return;
            }
            var theirs = simulation.GetObjectsOfDifferentTeam(GetTeam());
            var neutralBonuses = simulation.GetObjects().Where(o => o.team == PlayerTeam.None && o.BonusComponent != null);

            int[] laneImportances = new int[lanes];
            for (int i = 0; i < lanes; i++)
            {
                var theirsInLane = theirs.Where(o => o.lane == i);
                var ourInLane = ourUnits.Where(o => o.lane == i);
                var bonusesInLane = neutralBonuses.Where(o => o.lane == i);

                int ourLaneDps = ourInLane.Select(o => o.Stats.dps).Sum();
                int theirLaneDps = theirsInLane.Select(o => o.Stats.dps).Sum();

                float ourLaneHp = ourInLane.Select(o => o.health).Sum();
                float theirLaneHp = theirsInLane.Select(o => o.health).Sum();

                // A higher score means the enemy is stronger in that lane. For example, enemy dps
                // 30 vs ours 20, enemy hp 500 vs ours 300, 3 vs 2 objects and 1 neutral bonus give
                // 10 + 200 + (1 + 1*2)*10 = 240. The hp difference is truncated to int before it
                // is added.
                laneImportances[i] = (theirLaneDps-ourLaneDps)*1 + (int)(theirLaneHp - ourLaneHp)*1 + (((theirsInLane.Count() - ourInLane.Count()) + (bonusesInLane.Count())*2)*10);
            }

            command = new Messages.PlayerCommand();
            command.playerId = GetId();
            if(this.limitToOneLane)
            {
                command.laneId = 1;
            }
            else
            {
                int maxImportance = laneImportances.Max();
                // When lanes tie, IndexOf picks the lowest lane index.
                command.laneId = laneImportances.ToList().IndexOf(maxImportance);
            }
            command.buttonId = GameButton.SpawnUnit;

            // By default the command spawns, with a random key from 0 to 3.
            command.key = 0 + random.Next(0, 4);

            // Each own Unit with an active powerup off cooldown, not walking and affecting
            // something turns the command into a Powerup keyed by its unitType. A later qualifying
            // unit overwrites an earlier one.
            var ourinfluencers = simulation.GetObjectsByType(GameObjectType.Unit,GetTeam());
            foreach (var o in ourinfluencers)
            {
                var powerup = o.PowerupComponent;
                var powerinfo = powerup.GetActivePowerup();
                var move = o.MoveComponent;
                
                if (powerinfo != null && powerup.GetCooldown() <= 0 && move != null && !move.Walking )
                {
                    
                        var affected = InfluenceHelper.Affected(simulation, o, o.team, o.posx, o.lane, o.Stats.speed,
                            powerinfo.influence);
                        if (affected.Any())
                        {
                            command.buttonId = GameButton.Powerup;
                            command.key = (int)o.unitType;
                        }
                    
                }

            }

        }


        /// <summary>
        /// Derived bots override this to supply fixed tutorial profiles.
        /// </summary>
        public virtual ServiceMessages.PlayerProfileData GetProfile()
        {
			return profile;
		}

		/// <summary>
		/// Starts a profile at elo 1200 and rank 25, with an empty unit list. The username comes
		/// from BotNames using an index from 0 to 999 drawn from rseed.
		/// </summary>
		public static ServiceMessages.PlayerProfileData CreateProfile(int rseed)
		{
			var ret = new ServiceMessages.PlayerProfileData();
            ret.pub = new ServiceMessages.PublicProfile();
            ret.pub.elo = 1200;
            ret.pub.rank = 25;
            ret.pub.username = BotNames.GetName(new System.Random(rseed).Next (0, 1000));
			ret.units = new List<ServiceMessages.Unit>();
			return ret;
		}

        /// <summary>
        /// Every bot reports the Ranked game mode.
        /// </summary>
        public EGameMode GameMode()
        {
            return EGameMode.Ranked;
        }
	}
}
