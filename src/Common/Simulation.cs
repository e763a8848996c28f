using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Messages;

namespace Common
{
    /// <summary>
    /// One battle, stepped in frames of FRAME_TIME seconds. The same code runs on the server (the
    /// authority, which alone spawns objects and reports each spawn through OnServerCommand) and
    /// on the clients, which receive those spawns as commands, keep the last frames' states and
    /// rewind to apply a command or a server state that arrives late.
    /// </summary>
    public class Simulation
    {
        public const float FRAME_TIME = 0.04f;
        private const int HISTORY_FRAMES = 250;

        private class FractionedAttack
        {
            public AttackContext context;
            public float time;
        }

        private GameStartInfo info;
        private Common.GameMode gameMode;
        private GameObjectContainer container = new GameObjectContainer();
        private GameObjectIdCounter idCounter = new GameObjectIdCounter();
        private Dictionary<int, GameObjectFactory> factories = new Dictionary<int, GameObjectFactory>();
        private GameObjectFactory neutralFactory;
        private List<FractionedAttack> attacks = new List<FractionedAttack>();
        private List<SpawnBonusTask> bonusTasks;
        private int frame;
        private bool stepping;
        private bool terminated;
        private List<GameObject> spawned = new List<GameObject>();
        private Dictionary<int, GameStateUpdate> history = new Dictionary<int, GameStateUpdate>();
        private List<KeyValuePair<PlayerCommand, bool>> log = new List<KeyValuePair<PlayerCommand, bool>>();

        public Globals globals;

        /// <summary>
        /// UnitDestroyed, PowerupsLaunched and Terminated, see SimulationEvent.
        /// </summary>
        public event EventHandler<SimulationEvent> OnEvent;

        /// <summary>
        /// Raised for every object that enters the battle, with the description it was made from,
        /// so that a view can be connected to it.
        /// </summary>
        public event Action<GameObject, UnitDescription> OnObjectCreated;

        /// <summary>
        /// On the authority: each command the clients must apply (the inputs it applied, and the
        /// spawns and bonus anticipations it made), stamped with its frame.
        /// </summary>
        public event Action<PlayerCommand> OnServerCommand;

        public Simulation(GameStartInfo info, Common.GameMode gameMode, bool isAuthority = false)
        {
            this.info = info;
            this.gameMode = gameMode;
            IsAuthority = isAuthority;
            globals = new Globals(info);
            bonusTasks = info.spawnBonusTasks.Select(t => t.Copy()).ToList();
            neutralFactory = new GameObjectFactory(this, null, ref idCounter);
        }

        public bool IsAuthority { get; private set; }

        public int NumTowersAtStart { get; private set; }

        public EGameMode GameMode
        {
            get { return gameMode.Mode; }
        }

        public int GetFrame()
        {
            return frame;
        }

        /// <summary>
        /// Lets the game mode create the leaders and towers; object ids start above the players'
        /// connection ids, which the leaders take.
        /// </summary>
        public void Start()
        {
            idCounter.next = info.playersConfig.Count > 0 ? info.playersConfig.Max(p => p.connection.id) + 1 : 0;
            gameMode.Start(this, info, ref idCounter);
            IEnumerable<GameObject> towers = GetObjectsByType(GameObjectType.Tower);
            NumTowersAtStart = Math.Max(towers.Count(o => o.team == PlayerTeam.Red), towers.Count(o => o.team == PlayerTeam.Blue));
            Remember();
        }

        public bool Finished()
        {
            return gameMode.Finished(this);
        }

        public PlayerTeam GetWinner()
        {
            return gameMode.GetWinner(this);
        }

        /// <summary>
        /// Advances one frame: every live object, then the fractioned attacks, traps and bonus
        /// tasks that are due. Objects spawned during the frame enter at its end.
        /// </summary>
        public void Step()
        {
            stepping = true;
            foreach (GameObject o in container.Objects)
            {
                if (!o.removed)
                {
                    o.Update(FRAME_TIME);
                }
            }

            foreach (FractionedAttack attack in attacks.ToList())
            {
                attack.time -= FRAME_TIME;
                if (attack.time <= 0)
                {
                    attacks.Remove(attack);
                    if (!attack.context.enemy.removed)
                    {
                        GameUtils.AttackUnit(attack.context, false);
                    }
                }
            }

            foreach (GameObjectContainer.Trap trap in container.traps.ToList())
            {
                trap.timer -= FRAME_TIME;
                if (trap.timer > 0)
                {
                    continue;
                }
                List<GameObject> affected = InfluenceHelper.Affected(this, trap.attacker, trap.team, trap.posx, trap.lane, 0, trap.influence).ToList();
                if (affected.Count > 0)
                {
                    GameUtils.DeployAttack(new AttackDeployContext(trap), affected);
                    trap.timer = trap.cooldown;
                    if (--trap.hits <= 0)
                    {
                        container.traps.Remove(trap);
                    }
                }
            }

            UpdateBonusTasks();

            stepping = false;
            spawned.ForEach(Add);
            spawned.Clear();
            frame++;
            if (!terminated && Finished())
            {
                terminated = true;
                Raise("Terminated", null, null);
            }
            Remember();
        }

        /// <summary>
        /// A bonus task counts down, is then anticipated for its charge time at a place the
        /// authority draws (normally or uniformly within deviation of the centre, on a random
        /// lane), and then spawns there.
        /// </summary>
        private void UpdateBonusTasks()
        {
            for (int i = 0; i < bonusTasks.Count; i++)
            {
                SpawnBonusTask task = bonusTasks[i];
                if (task.state == TaskState.Triggered || (task.timeLeft -= FRAME_TIME) > 0)
                {
                    continue;
                }
                if (task.state == TaskState.Waiting)
                {
                    task.state = TaskState.Anticipated;
                    task.timeLeft += task.description.stats.charge;
                    if (IsAuthority)
                    {
                        System.Random random = new System.Random(frame * 397 + i);
                        double u = 1 - random.NextDouble(), v = random.NextDouble();
                        float offset = task.normalDist ? (float)(Math.Sqrt(-2 * Math.Log(u)) * Math.Cos(2 * Math.PI * v)) * task.deviation
                            : (float)(2 * v - 1) * task.deviation;
                        task.posx = Utils.ClampMargin(offset, globals.laneLength / 2 - globals.commonZone);
                        task.lane = random.Next(2);
                        Command(new PlayerCommand { playerId = -1, buttonId = GameButton.ServerAnticipateBonus, key = i, laneId = task.lane, posx = task.posx,
                            unit = task.description.name, frame = frame + 1 });
                    }
                }
                else
                {
                    task.state = TaskState.Triggered;
                    SpawnUnit(task.description, neutralFactory, task.lane, GameButton.ServerSpawnBonus, -1, i, task.posx);
                }
            }
        }

        #region Objects

        public IEnumerable<GameObject> GetObjects()
        {
            return container.Objects;
        }

        public IEnumerable<GameObject> GetObjectsByType(GameObjectType type)
        {
            return container.Objects.Where(o => (o.type & type) != GameObjectType.None);
        }

        public IEnumerable<GameObject> GetObjectsByType(GameObjectType type, PlayerTeam team)
        {
            return container.Objects.Where(o => (o.type & type) != GameObjectType.None && o.team == team);
        }

        public IEnumerable<GameObject> GetObjectsOfTeam(PlayerTeam team)
        {
            return container.Objects.Where(o => o.team == team);
        }

        public IEnumerable<GameObject> GetObjectsOfDifferentTeam(PlayerTeam team)
        {
            return container.Objects.Where(o => o.team != team);
        }

        public GameObject GetObjectById(int id)
        {
            return container.Find(id);
        }

        public IEnumerable<GameObject> GetObjectByIds(List<int> ids)
        {
            return ids.Select(id => container.Find(id)).Where(o => o != null).ToList();
        }

        public int Count()
        {
            return container.Objects.Count;
        }

        public GameObject GetObjectAt(int index)
        {
            return container.Objects[index];
        }

        /// <summary>
        /// The objects that died, in the order they died.
        /// </summary>
        public IEnumerable<GameObject> GetPool()
        {
            return container.Pool;
        }

        public void Add(GameObject gameObject)
        {
            container.Add(gameObject);
            foreach (Component component in gameObject.Components.ToList())
            {
                component.OnAdded();
            }
            foreach (Component component in gameObject.Components.ToList())
            {
                component.Start();
            }
            Created(gameObject);
        }

        private void Created(GameObject gameObject)
        {
            if (OnObjectCreated != null)
            {
                OnObjectCreated(gameObject, gameObject.description);
            }
            gameObject.DispatchEvent(new ViewEventArgs { type = ViewEventArgs.VIEW_START, target = gameObject, position = gameObject.posx, lane = gameObject.lane });
        }

        /// <summary>
        /// Takes a dead object out of the battle; a hero's death starts its respawn cooldown.
        /// </summary>
        public void KillUnit(GameObject attacker, GameObject target)
        {
            if (!container.Remove(target))
            {
                return;
            }
            if (target.type == GameObjectType.Unit)
            {
                GameObject invoker = GetObjectsByType(GameObjectType.Invoker).FirstOrDefault(o => o.factory == target.factory && o.SummonerComponent != null);
                if (invoker != null)
                {
                    invoker.SummonerComponent.OnUnitDied(target);
                }
            }
            Raise("UnitDestroyed", attacker, target);
            target.DispatchEvent(new ViewEventArgs { type = ViewEventArgs.VIEW_DESTROYED, target = attacker, position = target.posx, lane = target.lane });
        }

        /// <summary>
        /// Spawns multiplicity copies of the description, one behind the other (a NaN position
        /// means in front of the player's invoker). Only the authority spawns; it reports the spawn
        /// as a command, and objects spawned during a frame enter at its end.
        /// </summary>
        public List<GameObject> SpawnUnit(UnitDescription description, GameObjectFactory factory, int lane, GameButton spawner, int playerId, int reason, float posx = float.NaN)
        {
            if (!IsAuthority || factory == null || description == null)
            {
                return new List<GameObject>();
            }
            int firstId = idCounter.next;
            List<GameObject> created = CreateSpawned(description, factory, lane, posx, firstId);
            if (stepping)
            {
                spawned.AddRange(created);
            }
            else
            {
                created.ForEach(Add);
            }
            Command(new PlayerCommand { playerId = playerId, buttonId = spawner, key = reason, laneId = lane, posx = posx, objectId = firstId,
                unit = description.name, frame = stepping ? frame + 1 : frame });
            return created;
        }

        /// <summary>
        /// Units entering the battle get their player's current tier spawn modifier.
        /// </summary>
        private List<GameObject> CreateSpawned(UnitDescription description, GameObjectFactory factory, int lane, float posx, int firstId)
        {
            int count = Math.Max(1, description.stats.multiplicity);
            GameObject invoker = GetObjectsByType(GameObjectType.Invoker).FirstOrDefault(o => o.factory == factory && o.TierComponent != null);
            List<StatModifier> tierModifiers = invoker != null ? StatsComponent.ParseModifiers(Parameter.Split(invoker.TierComponent.Tier.spawnModifier), true)
                : new List<StatModifier>();
            List<GameObject> created = new List<GameObject>();
            for (int i = 0; i < count; i++)
            {
                GameObject o = factory.Create(description, lane, posx);
                o.gameObjectId = firstId + i;
                o.groupId = firstId;
                o.posx -= GameUtils.SpeedFactor(o) * i * o.Stats.size;
                if (tierModifiers.Count > 0)
                {
                    o.AddModifiers(tierModifiers, "Tier", true);
                }
                created.Add(o);
            }
            idCounter.next = Math.Max(idCounter.next, firstId + count);
            return created;
        }

        public void AddFractionedAttack(AttackContext context, float delay)
        {
            attacks.Add(new FractionedAttack { context = context, time = delay });
        }

        internal void AddTrap(GameObjectContainer.Trap trap)
        {
            container.traps.Add(trap);
        }

        internal void RegisterFactory(GameObjectFactory factory)
        {
            factories[factory.PlayerId] = factory;
        }

        private void Raise(string type, GameObject attacker, GameObject target)
        {
            if (OnEvent != null)
            {
                OnEvent(this, new SimulationEvent(type, attacker, target));
            }
        }

        private void Command(PlayerCommand command)
        {
            if (OnServerCommand != null)
            {
                OnServerCommand(command);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Applies a player's input at its frame (rewinding when it comes late). On the authority
        /// a deploy spawns the hero and the other inputs are echoed through OnServerCommand;
        /// elsewhere spawns and kills wait for the server's command (RewindAndSpawnUnit,
        /// RewindAndKillUnit).
        /// </summary>
        public void InjectInput(PlayerCommand command)
        {
            if (IsAuthority)
            {
                Apply(command);
                return;
            }
            switch (command.buttonId)
            {
                case GameButton.SpawnMinions:
                case GameButton.SetMinionLane:
                case GameButton.Powerup:
                case GameButton.RetreatBegin:
                case GameButton.RetreatEnd:
                case GameButton.ServerAnticipateBonus:
                    Rewind(new KeyValuePair<PlayerCommand, bool>(command, false));
                    break;
            }
        }

        private void Apply(PlayerCommand command)
        {
            GameObject invoker = GetObjectsByType(GameObjectType.Invoker).FirstOrDefault(o => o.SummonerComponent != null && o.SummonerComponent.playerId == command.playerId);
            GameObject unit = invoker == null ? null : command.key == (int)UnitType.Invoker ? invoker
                : GetObjectsByType(GameObjectType.Unit).FirstOrDefault(o => o.unitType == (UnitType)command.key && o.owner == invoker.owner);
            switch (command.buttonId)
            {
                case GameButton.SpawnUnit:
                    if (IsAuthority && invoker != null)
                    {
                        invoker.SummonerComponent.Summon((UnitType)command.key, command.laneId);
                    }
                    return;
                case GameButton.KillUnit:
                    if (IsAuthority)
                    {
                        ApplyKill(command);
                    }
                    break;
                case GameButton.SpawnMinions:
                    if (invoker != null && invoker.MinionSpawnerComponent != null)
                    {
                        invoker.MinionSpawnerComponent.Spawn(command.laneId);
                    }
                    break;
                case GameButton.SetMinionLane:
                    if (invoker != null && invoker.MinionSpawnerComponent != null)
                    {
                        invoker.MinionSpawnerComponent.SetLane(command.laneId);
                    }
                    break;
                case GameButton.Powerup:
                    if (unit != null && unit.PowerupComponent != null)
                    {
                        PowerupComponent powerup = unit.PowerupComponent;
                        bool charging = powerup.Charging && powerup.CurrentPowerup == PowerType.Active;
                        powerup.Charge(PowerType.Active);
                        if (!charging && powerup.Charging && powerup.CurrentPowerup == PowerType.Active)
                        {
                            Raise("PowerupsLaunched", unit, null);
                        }
                    }
                    break;
                case GameButton.RetreatBegin:
                case GameButton.RetreatEnd:
                    if (unit != null && unit.MoveComponent != null)
                    {
                        if (command.buttonId == GameButton.RetreatBegin)
                        {
                            unit.MoveComponent.Retreat();
                        }
                        else
                        {
                            unit.MoveComponent.CancelRetreat();
                        }
                    }
                    break;
                case GameButton.ServerAnticipateBonus:
                    if (command.key >= 0 && command.key < bonusTasks.Count)
                    {
                        bonusTasks[command.key].posx = command.posx;
                        bonusTasks[command.key].lane = command.laneId;
                    }
                    return;
                case GameButton.Chat:
                    break;
                default:
                    return;
            }
            if (IsAuthority)
            {
                Command(command);
            }
        }

        public void RewindAndSpawnUnit(PlayerCommand command)
        {
            Rewind(new KeyValuePair<PlayerCommand, bool>(command, true));
        }

        public void RewindAndKillUnit(PlayerCommand command)
        {
            Rewind(new KeyValuePair<PlayerCommand, bool>(command, true));
        }

        /// <summary>
        /// Applies an input, or a server spawn or kill, at its frame: a late one rewinds to the
        /// state kept for that frame and plays the frames since again with the commands logged
        /// for them.
        /// </summary>
        private void Rewind(KeyValuePair<PlayerCommand, bool> entry)
        {
            log.Add(entry);
            if (entry.Key.frame < frame && history.ContainsKey(entry.Key.frame))
            {
                Replay(history[entry.Key.frame]);
            }
            else
            {
                ApplyLogged(entry);
            }
        }

        private void ApplyLogged(KeyValuePair<PlayerCommand, bool> entry)
        {
            PlayerCommand command = entry.Key;
            if (!entry.Value)
            {
                Apply(command);
            }
            else if (command.buttonId == GameButton.KillUnit)
            {
                ApplyKill(command);
            }
            else
            {
                // The server's state for a frame already holds what it spawned while stepping into
                // that frame, so such a spawn is not made twice when the frame is played again.
                GameObjectFactory factory;
                UnitDescription description = FindDescription(command.unit, command.playerId);
                if (description != null && container.FindAny(command.objectId) == null && factories.TryGetValue(command.playerId, out factory))
                {
                    CreateSpawned(description, factory, command.laneId, command.posx, command.objectId).ForEach(Add);
                }
            }
        }

        private void ApplyKill(PlayerCommand command)
        {
            GameObject target = GetObjectById(command.objectId);
            if (target != null)
            {
                GameUtils.OnUnitDied(new AttackContext(null, target, this, new HitParams()));
            }
        }

        /// <summary>
        /// Sets the given state, then steps back up to the current frame.
        /// </summary>
        private void Replay(GameStateUpdate state)
        {
            int target = frame;
            SetState(state);
            while (frame < target)
            {
                foreach (KeyValuePair<PlayerCommand, bool> entry in log.Where(e => e.Key.frame == frame).ToList())
                {
                    ApplyLogged(entry);
                }
                Step();
            }
        }

        /// <summary>
        /// Takes the server's state of the battle; when this client is ahead of it, the frames
        /// since are played again.
        /// </summary>
        public void ServerGameUpdate(GameStateUpdate update)
        {
            GameStateUpdate state = update.Copy();
            Replay(state);
            if (!IsAuthority)
            {
                history[state.frame] = state;
            }
        }

        /// <summary>
        /// Sets a full state on a battle just rebuilt from the restore's start info.
        /// </summary>
        public void ServerGameRestore(GameStateRestore restore)
        {
            history.Clear();
            SetState(restore.state.Copy());
            Remember();
        }

        #endregion

        #region State

        public GameStateUpdate GetState()
        {
            GameStateUpdate state = new GameStateUpdate();
            state.frame = frame;
            state.nextId = idCounter.next;
            foreach (GameObject o in container.Objects)
            {
                GameObjectState s = new GameObjectState();
                o.GetState(s);
                state.units.Add(s);
            }
            foreach (FractionedAttack attack in attacks)
            {
                AttackContextState s = attack.context.GetState();
                s.hitParams = s.hitParams.Copy();
                s.time = attack.time;
                state.attacks.Add(s);
            }
            foreach (GameObjectContainer.Trap trap in container.traps)
            {
                state.traps.Add(new TrapState
                {
                    attackerId = trap.attacker != null ? trap.attacker.gameObjectId : -1,
                    team = trap.team, powerId = trap.powerId, influence = trap.influence, statModifiers = new List<string>(trap.statModifiers),
                    hitParams = trap.hitParams.Copy(), powerType = trap.powerType, lane = trap.lane, posx = trap.posx, hits = trap.hits,
                    cooldown = trap.cooldown, timer = trap.timer,
                });
            }
            state.bonusTasks = bonusTasks.Select(t => t.Copy()).ToList();
            return state;
        }

        /// <summary>
        /// Makes the battle match a saved state: objects missing from it leave (their views are
        /// told), objects only in it come back or are made again from the start info, and every
        /// component takes its saved state before any PostLoad runs.
        /// </summary>
        private void SetState(GameStateUpdate state)
        {
            frame = state.frame;
            Dictionary<int, GameObject> live = container.Objects.ToDictionary(o => o.gameObjectId);
            List<GameObject> objects = new List<GameObject>();
            List<GameObject> created = new List<GameObject>();
            foreach (GameObjectState s in state.units)
            {
                GameObject o;
                if (live.TryGetValue(s.id, out o))
                {
                    live.Remove(s.id);
                }
                else
                {
                    o = container.Pool.LastOrDefault(p => p.gameObjectId == s.id);
                    if (o != null)
                    {
                        container.Pool.Remove(o);
                        o.RemoveViews();
                    }
                    else
                    {
                        GameObjectFactory factory;
                        UnitDescription description = FindDescription(s.name, s.playerId);
                        if (description == null || !factories.TryGetValue(s.playerId, out factory))
                        {
                            Logger.LogError("SetState: cannot make object " + s.id + " (" + s.name + ")");
                            continue;
                        }
                        o = factory.Create(description, s.lane, s.posx);
                        o.gameObjectId = s.id;
                    }
                    created.Add(o);
                }
                objects.Add(o);
            }
            foreach (GameObject o in live.Values)
            {
                o.removed = true;
                o.RemoveViews();
            }
            objects.ForEach(o => o.removed = false);
            container.Objects = objects;
            foreach (GameObject o in created)
            {
                o.Components.ToList().ForEach(c => c.OnAdded());
                o.Components.ToList().ForEach(c => c.Start());
            }
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].SetState(state.units.First(s => s.id == objects[i].gameObjectId));
            }
            foreach (GameObject o in objects)
            {
                o.Components.ToList().ForEach(c => c.PostLoad());
            }

            idCounter.next = state.nextId;
            attacks = state.attacks.Select(a => new FractionedAttack { context = new AttackContext(a, this), time = a.time }).ToList();
            container.traps = state.traps.Select(t => new GameObjectContainer.Trap
            {
                simulation = this, attacker = container.FindAny(t.attackerId), team = t.team, powerId = t.powerId, influence = t.influence,
                statModifiers = new List<string>(t.statModifiers), hitParams = t.hitParams.Copy(), powerType = t.powerType, lane = t.lane,
                posx = t.posx, hits = t.hits, cooldown = t.cooldown, timer = t.timer,
            }).ToList();
            bonusTasks = state.bonusTasks.Select(t => t.Copy()).ToList();
            spawned.Clear();
            created.ForEach(Created);
        }

        /// <summary>
        /// Keeps the state at the start of this frame for a later rewind (not on the authority).
        /// </summary>
        private void Remember()
        {
            if (IsAuthority)
            {
                return;
            }
            history[frame] = GetState();
            history.Remove(frame - HISTORY_FRAMES);
            log.RemoveAll(e => e.Key.frame < frame - HISTORY_FRAMES);
        }

        /// <summary>
        /// The description an object called name was made from: among its player's leader, heroes,
        /// tower, minion and the units their powers spawn, then the other players' and the bonuses.
        /// </summary>
        private UnitDescription FindDescription(string name, int playerId)
        {
            foreach (PlayerConfig config in info.playersConfig.OrderBy(p => p.connection.id == playerId ? 0 : 1))
            {
                foreach (UnitDescription root in new[] { config.leader, config.tower, config.minion }.Concat(config.units))
                {
                    UnitDescription found = Search(root, name, 0);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return info.spawnBonusTasks.Select(t => Search(t.description, name, 0)).FirstOrDefault(d => d != null);
        }

        private static UnitDescription Search(UnitDescription description, string name, int depth)
        {
            if (description == null || depth > 8)
            {
                return null;
            }
            if (description.name == name)
            {
                return description;
            }
            foreach (UnitPower power in new[] { description.active, description.automatic })
            {
                for (UnitPower p = power; p != null; p = p.chainPower)
                {
                    UnitDescription found = Search(p.unitParameter, name, depth + 1);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
