/*
 * Runs the client side of one networked match as a single Unity component. On Start it subscribes
 * to the messaging hub. After a room is joined, server messages from the game client are queued in
 * a locked list, and FixedUpdate drains that list before stepping the local Simulation once. Start
 * info and restore snapshots both go through ProcessGameStartInfo, which fixes the local team,
 * fills the character pool once and builds a new Simulation; that Simulation's OnObjectCreated
 * event attaches pooled views to model objects. Player input leaves as PlayerCommand messages, and
 * server commands either run at once or wait until the simulation reaches their frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreGame;
using Messages;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Common;
using InGame.View;
using Lanes;
using Model;
using MessageType = Common.MessageType;
using GameObject = Common.GameObject;
using LevelData = InGame.View.LevelData;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Static so it can be set from outside this component before a match; it is read when each
	/// Simulation is built and in both analytics events, and is never reset here.
	/// </summary>
	public static EGameMode NextGameMode;
	/// <summary>
	/// One-shot flag: OnGameRoomJoined copies it into isPlayingAgainstBot and clears it, so a
	/// request only affects the next room joined.
	/// </summary>
	public static bool PlayAgainstBot;
	/// <summary>
	/// Each unit summoned by an active or automatic ability is pooled this many times its
	/// multiplicity; multiplicity 3 gives 6 preloaded copies.
	/// </summary>
	private const int POOL_POWERUP_SPAWN_UNITS = 2;
	/// <summary>
	/// Scales a player's largest tier minion pool size; a largest size of 5 gives (int)7.5 = 7
	/// preloaded minions.
	/// </summary>
	private const float POOL_MINION_FACTOR = 1.5f;
	/// <summary>
	/// Tower prefab taken when the pool returns nothing for a tower's own prefab name.
	/// </summary>
	private const string DEFAULT_TOWER = "PoseidonTower";
	/// <summary>
	/// Fallback bonus prefabs under Bonuses/, chosen by bonus type in ConnectView.
	/// </summary>
	private const string DEFAULT_PICKUP_BONUS = "Default Pickup";
	private const string DEFAULT_CONTROL_BONUS = "Default Control";
	private const string DEFAULT_BREAK_BONUS = "Default Break";

	public TicketSystem ticketSystem;
	private PhotonGameClient gameClient;
	private Simulation simulation;
	public GameStartInfo gameInfo;
	private PlayerProfileData playerProfile;
	private PlayerTeam playerTeam;
	/// <summary>
	/// Set by GameStart and cleared by GameFinished; FixedUpdate steps the simulation only while it
	/// is true.
	/// </summary>
	private bool playing;
	private bool isPlayingAgainstBot;
	/// <summary>
	/// Started with 5 seconds when a room is joined and ended by the first GameStartInfo, so it
	/// bounds the wait for start info.
	/// </summary>
	private TimeOut timeout;
	public UnityEngine.GameObject connectionWarningPanel;
	public UnityEngine.GameObject pickupAnticipation;
	/// <summary>
	/// Both invoker caches are cleared whenever ProcessGameStartInfo builds a new simulation,
	/// because cached objects belong to the old one.
	/// </summary>
	private Common.GameObject cachedPlayerInvoker;
	private Common.GameObject cachedEnemyInvoker;
	/// <summary>
	/// Filled by AddMessage from the client's OnMessage event and emptied in FixedUpdate; both
	/// accesses go through locker.
	/// </summary>
	private List<Message> msgList = new List<Message>();
	private object locker = new object();
	private GameResult gameResult;
	private bool preloaded;
	/// <summary>
	/// True only while ServerGameUpdate runs, so code called from it can ask IsRewind.
	/// </summary>
	private bool isRewind;
	/// <summary>
	/// Server commands stamped with a frame later than the simulation's current frame, waiting for
	/// ProcessServerCommands.
	/// </summary>
	private List<PlayerCommand> serverCommands = new List<PlayerCommand>();
	private DateTime gameStarted;
	/// <summary>
	/// Set by Surrender, reset by trackStartGame, and reported in the finish event.
	/// </summary>
	private bool surrender;
	/// <summary>
	/// Only its sign is used here: any value above zero lets FixedUpdate step once per tick, while
	/// zero or less stops stepping.
	/// </summary>
	private float timeScale = 1.0f;

	/// <summary>
	/// Filled by PreloadCharacters and drawn from by ConnectView.
	/// </summary>
	private CharacterPool characterPool = new CharacterPool();


	/// <summary>
	/// The first GameManager to wake becomes Instance; a later one keeps its own client reference
	/// but never replaces Instance.
	/// </summary>
	void Awake()
	{
		gameClient = GetComponent<PhotonGameClient>();

		if (Instance == null)
			{ Instance = this; }
	}

	/// <summary>
	/// The five listeners added here are removed in OnDestroy, so a destroyed manager receives no
	/// further events.
	/// </summary>
	void Start()
	{
		ticketSystem = new TicketSystem();

		Messenger.AddListener(MessengerEventsEnum.GAME_ROOM_JOINED, OnGameRoomJoined);
		Messenger<Parameters>.AddListener(MessengerEventsEnum.DEPLOY_ENEMY_UNIT, OnDeployEnemyUnit);
		Messenger<Parameters>.AddListener(MessengerEventsEnum.DEPLOY_ENEMY_POWERUP, OnDeployEnemyPowerup);
		Messenger<Parameters>.AddListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
		Messenger<Parameters>.AddListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.GAME_ROOM_JOINED, OnGameRoomJoined);
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.DEPLOY_ENEMY_UNIT, OnDeployEnemyUnit);
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.DEPLOY_ENEMY_POWERUP, OnDeployEnemyPowerup);
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
	}

	/// <summary>
	/// Incoming messages are subscribed only once a room is joined, so nothing is queued before
	/// that. Analytics errors are logged and do not stop setup.
	/// </summary>
	void OnGameRoomJoined()
	{
		isPlayingAgainstBot = PlayAgainstBot;
		PlayAgainstBot = false;
		gameClient.OnMessage += AddMessage;
		playerProfile = PlayerProfile.Instance.data;

		try { trackStartGame(); }
		catch (Exception e) { Debug.LogError("trackStartGame went wrong: " + e); }

		if (isPlayingAgainstBot)
		{
			// The dummy bot is asked for when the stored tutorial pref equals bool.TrueString; a
			// missing pref falls back to Tutorial.DefaultEnabledState.
			AddBot(PlayerPrefs.GetString("tutorial", Tutorial.DefaultEnabledState) == bool.TrueString);
		}

		// AddMissingComponent reuses a TimeOut already on this object instead of adding a second
		// one.
		timeout = NGUITools.AddMissingComponent<TimeOut>(gameObject);
		timeout.timeoutSeconds = 5;
		timeout.Begin();
	}

	/// <summary>
	/// Started after start info is processed; the wait is measured in Unity's scaled time.
	/// </summary>
	private IEnumerator WaitCountdown()
	{
		yield return new WaitForSeconds(2.0f);
		Messenger.Broadcast(MessengerEventsEnum.GAME_START_COUNTDOWN);
	}

	/// <summary>
	/// Only appends under the lock, so the caller waits at most for a FixedUpdate batch, and each
	/// message is processed exactly once.
	/// </summary>
	void AddMessage(object sender, Message m)
	{
		lock (locker)
		{
			msgList.Add(m);
		}
	}

	public static GameManager Instance { get; private set; }

	/// <summary>
	/// Server commands are drained after the messages in the same locked block, so a command saved
	/// by this batch runs now if its frame has already been reached.
	/// </summary>
	void FixedUpdate()
	{
		lock (locker)
		{
			// The lock is held while messages are processed, so AddMessage calls from the network
			// side wait until the whole batch and the pending commands are done. A message whose
			// handler fails is logged, and the rest of the batch is still handled and cleared.
			msgList.ForEach(m => 
			{ 
				try { ProcessMessage(m); }
				catch (Exception e) { Debug.LogException(e); }
			});
			msgList.Clear();
			ProcessServerCommands();
		}

		// Messages and commands are still handled while paused or after the simulation has
		// finished; only stepping stops.
		if (this.playing && this.timeScale > 0f)
		{
			if (this.simulation != null && !this.simulation.Finished()) {
				this.simulation.Step();
			}
		}
	}

	void ProcessMessage(Message m)
	{
		// Ping returns early so it never reaches the default branch and never shows up as status
		// text.
		if (m.Type == "Ping")
			return;

		switch (m.Type)
		{
			case "GameStartInfo": OnGameStartInfo(m); break;
			case "GameStart": OnGameStart(m); break;
			case "ServerCreateCommand": OnServerCreateCommandMessage(m); break;
			case "GameStateUpdate": OnGameStateUpdate(m); break;
			case "GameStateRestore": OnGameStateRestore(m); break;
			case "GameFinished": OnGameFinished(m); break;
			case "UserLeft": OnUserLeft(m); break;
			case "PlayerList": OnPlayerList(m); break;
			case "DevelopmentSetTimeScale": OnDevelopmentSetTimeScale(m); break;
			case "Surrender": OnSurrenderMessage(m); break;
			// Unknown types are only logged and broadcast as status text; the match goes on.
			default: SetMessage("Unhandled message: " + m.Type); break;
		}
	}

	/// <summary>
	/// Rebuilds the local match from a full server snapshot. Views whose ids are missing from the
	/// snapshot are removed first, then tickets are cleared and every unit view is hidden, the
	/// start info is applied again, and the simulation takes the restored state.
	/// </summary>
	void OnGameStateRestore(Message m)
	{
		GameStateRestore gameStateRestore = new GameStateRestore();
		gameStateRestore.ParseFromMessage(m);

		// These queries are lazy and read the old simulation's objects and their views only when
		// the loop runs. That is before the views are hidden and ProcessGameStartInfo replaces
		// the simulation, so the order of these steps matters.
		var existUnits = simulation.GetObjects().Select(u => u.gameObjectId);
		var newUnits = gameStateRestore.state.units.Select(u => u.id);
		var deadUnits = existUnits.Except(newUnits).Select(id => CoreGame.GameUtils.FindUnityGameObject(id));
		foreach (var deadUnit in deadUnits)
		{
			// Each id present locally but absent from the snapshot has its view removed through
			// its ModelConnection before anything else is hidden.
			deadUnit.GetComponent<ModelConnection>().Remove();
		}

		ticketSystem.Clear();

		// The remaining views are only deactivated here; the new simulation gets views through
		// ConnectView as its objects are created.
		foreach (var connection in FindObjectsOfType<ModelConnection>())
		{
			// fast close of everything
			connection.gameObject.SetActive(false);
		}
		
		// The snapshot carries its own start info, so the team, game utilities and a fresh
		// Simulation are rebuilt as at first start; the pool is not refilled because preloaded is
		// already set.
		gameInfo = gameStateRestore.startInfo;
		ProcessGameStartInfo();
		
		// The restored state goes into the new Simulation only after its OnObjectCreated has been
		// wired to ConnectView.
		this.simulation.ServerGameRestore(gameStateRestore);
	}

	void OnPlayerList(Message m)
	{
		PlayerList list = new PlayerList();
		list.ParseFromMessage(m);

		// GetTextTeam joins names with newlines, which are then stripped, so the usernames red1
		// and red2 are sent as red1red2.
		List<PlayerConnectionData> playersInTeam = list.players.FindAll(o => o.team == GetPlayerTeam());
		string allNamesInTeam = GetTextTeam(playersInTeam).Replace("\n", string.Empty);
		Messenger<string>.Broadcast(MessengerEventsEnum.SET_NAME_PLAYER, allNamesInTeam);

		List<PlayerConnectionData> playersInEnemyTeam = list.players.FindAll(o => o.team == GetEnemyTeam());
		allNamesInTeam = GetTextTeam(playersInEnemyTeam).Replace("\n", string.Empty);
		Messenger<string>.Broadcast(MessengerEventsEnum.SET_NAME_ENEMY, allNamesInTeam);
	}

	/// <summary>
	/// Appends each username followed by a newline, so an empty team gives an empty string.
	/// </summary>
	private string GetTextTeam(List<PlayerConnectionData> players)
	{
		string names = string.Empty;
		foreach (PlayerConnectionData p in players)
		{
			names += p.username;
			names += "\n";
		}

		return names;
	}

	void OnGameStart(Message m)
	{
		SetMessage("Game Started in team " + GetPlayerTeam());
		
		this.playing = true;
		Messenger.Broadcast(MessengerEventsEnum.GAME_ON_GAME_START);
	}

	void OnUserLeft(Message m)
	{
		SetMessage("Player left: " + m.GetString(0));
	}

	public PlayerTeam GetPlayerTeam()
	{
		return this.playerTeam;
	}

	/// <summary>
	/// Any team other than Red, including None, maps to Red; only Red maps to Blue.
	/// </summary>
	public PlayerTeam GetEnemyTeam()
	{
		return this.playerTeam == PlayerTeam.Red ? PlayerTeam.Blue : PlayerTeam.Red;
	}

	/// <summary>
	/// The first invoker found is cached until a new simulation replaces this one (a restore).
	/// </summary>
	public GameObject GetPlayerInvoker()
	{
		if (simulation == null)
			{ return null; }

		if (cachedPlayerInvoker != null)
			{ return cachedPlayerInvoker; }

		// Matched by public player id; a missing invoker is not cached, so the search runs again
		// on the next call.
		cachedPlayerInvoker = simulation.GetObjectsByType(GameObjectType.Invoker).
			FirstOrDefault(o => o.SummonerComponent.player_public_id == playerProfile.pub.id);
		return cachedPlayerInvoker;
	}

	/// <summary>
	/// First config whose profile id matches the local player, or null; GetEnemyConfig takes the
	/// first config with any other id.
	/// </summary>
	public PlayerConfig GetPlayerConfig()
	{
		return gameInfo.playersConfig.
			Where(p => p.profile.id == playerProfile.pub.id).
			FirstOrDefault();
	}

	public PlayerConfig GetEnemyConfig()
	{
		return gameInfo.playersConfig.
			Where(p => p.profile.id != playerProfile.pub.id).
			FirstOrDefault();
	}

	public Common.Globals Globals
	{
		get
		{
			return this.simulation == null ? null : this.simulation.globals;
		}
	}

	public GameObject GetEnemyInvoker()
	{
		if (simulation == null)
			{ return null; }

		if (cachedEnemyInvoker != null)
			{ return cachedEnemyInvoker; }

		// Takes the first invoker not on playerTeam; while playerTeam is None, either team's
		// invoker can match.
		cachedEnemyInvoker = simulation.GetObjectsByType(GameObjectType.Invoker).
			FirstOrDefault(o => o.team != playerTeam);
		return cachedEnemyInvoker;
	}

	/// <summary>
	/// Returns 0 before the simulation or invoker exists, or when the invoker has no tier
	/// component.
	/// </summary>
	public int GetPlayerTier()
	{
		 
		GameObject invoker = GetPlayerInvoker();
		if (invoker == null)
			 { return 0; }

		TierComponent tierComponent = invoker.TierComponent;
		if (tierComponent == null)
			 { return 0; }
			
 		return tierComponent.GetCurrentTier();
	}

	public float GetPlayerMana()
	{
		return GetMana(GetPlayerInvoker());
	}

	/// <summary>
	/// Static forms let callers query any invoker; a null invoker gives 0.
	/// </summary>
	static public float GetMana(GameObject invoker)
	{
		return invoker == null ? 0 : invoker.ManaComponent.Mana;
	}

	public float GetCooldown(UnitType unitType)
	{
		GameObject invoker = GetPlayerInvoker();
		return GetCoolDown(unitType, invoker);
	}

	static public float GetCoolDown(UnitType unitType, GameObject invoker)
	{
		if (invoker == null)
			{  return 0; }

		SummonerComponent summoner = invoker.SummonerComponent;
		if (summoner == null)
			{ return 0; }

		return summoner.GetCooldown(unitType);
	}

	public bool IsUnitAlive (UnitType unitType)
	{
		GameObject unit = GetPlayerUnit(unitType);
		return IsUnitAlive(unit);
	}

	/// <summary>
	/// Alive means health strictly above zero; a missing unit or one at 0 health counts as dead.
	/// </summary>
	static public bool IsUnitAlive(GameObject unit)
	{
		return unit != null ? unit.health > 0 : false;
	}

	public float GetPowerupCooldown(UnitType unitType) {
		GameObject unit = GetPlayerUnit(unitType);
		return GetPowerupCooldown(unit);
	}

	static public float GetPowerupCooldown(GameObject unit) {
		return unit != null? unit.PowerupComponent.GetCooldown() : 0;
	}

	public float GetPowerupMana(UnitType unitType)
	{
		GameObject unit = GetPlayerUnit(unitType);
		return GetPowerupCost(unit);
	}

	static public float GetPowerupCost(GameObject unit)
	{
		return unit != null ? unit.PowerupComponent.GetCost() : 0;
	}

	public UnitPower GetActivePowerup(UnitType unitType) {
		GameObject unit = GetPlayerUnit(unitType);
		return GetActivePowerup(unit);
	}

	static public UnitPower GetActivePowerup(GameObject unit) {
		return unit != null ? unit.PowerupComponent.GetActivePowerup() : new UnitPower();
	}

	/// <summary>
	/// Needs a simulation, since simulation is read here without a null check.
	/// </summary>
	public GameObject GetPlayerUnit(UnitType unitType) {
		return simulation.GetObjectsByType(GameObjectType.Unit, GetPlayerTeam()).
			Where(o => o.unitType == unitType).
			FirstOrDefault();
	}

	/// <summary>
	/// Null until a GameFinished message has been parsed.
	/// </summary>
	public GameResult GameResult
	{
		get { return this.gameResult; }
	}

	void OnSurrenderMessage(Message m)
	{
		// When the id in the message differs from the local player's id, ENEMY_SURRENDER is
		// broadcast; the player's own surrender is not announced to the UI.
		if (m.GetString(0) != playerProfile.pub.id)
			Messenger.Broadcast(MessengerEventsEnum.ENEMY_SURRENDER);
	}

	/// <summary>
	/// Filters by owner id through the local player's config rather than by team, so a config for
	/// the local profile must exist.
	/// </summary>
	public GameObject FindGameObject(UnitType unitType)
	{
		return this.simulation == null ? 
			null : 
			simulation.GetObjects().
				Where(o => o.unitType == unitType && o.type == GameObjectType.Unit && 
					o.owner == Instance.GetPlayerConfig().profile.id).
				FirstOrDefault();
	}

	void OnGameFinished(Message m)
	{
		Debug.Log("Game ended");

		// The profile is refreshed only when a client session exists.
		if (Lanes.ClientSession.instance != null)
		{
			PlayerProfile.Instance.Refresh();
		}

		this.gameResult = new GameResult();
		gameResult.ParseFromMessage (m);
		
		Messenger.Broadcast (MessengerEventsEnum.GAME_ON_FINISHED);
		Parameters parameters = new Parameters();
		// A draw has winner None, which is not the player's team, so the tutorial event gets
		// "lose" while trackEndGame reports "draw".
		parameters.Add("result", gameResult.winner == GetPlayerTeam() ? "win" : "lose");
		Messenger<Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_BATTLE_FINISHED, parameters);

		switch (gameResult.winner){
			case PlayerTeam.None: SetMessage ("Draw"); break;
		}

		// Disconnecting and clearing playing stop all further stepping; trackEndGame then reads
		// only local state.
		gameClient.Disconnect();
		playing = false;
		
		trackEndGame(gameResult);
	}
		
	void OnServerCreateCommandMessage(Message m)
	{
		PlayerCommand serverCommand = new PlayerCommand();
		serverCommand.ParseFromMessage(m);

		// A command for the current frame or an earlier one runs at once; later frames wait. At
		// frame 100, commands for frames 98 and 100 run now, and one for frame 103 is saved until
		// frame 103.
		if (serverCommand.frame <= simulation.GetFrame())
			ProcessCommand (serverCommand);
		else
		{
			Debug.Log("Saving Command for execute in frame " + serverCommand.frame);
			serverCommands.Add(serverCommand);
		}
	}

	void ProcessServerCommands()
	{
		// FindAll copies the due commands before they run, and RemoveAll then drops them by the
		// same frame test. While the list is empty, the predicate and so simulation are never
		// read.
		List<PlayerCommand> pendingCommands = serverCommands.FindAll(o => o.frame <= simulation.GetFrame());
		foreach (var c in pendingCommands)
		{
			ProcessCommand(c);
		}
		serverCommands.RemoveAll(o => o.frame <= simulation.GetFrame());
	}

	/// <summary>
	/// Every command is first injected as input; the four spawn buttons and KillUnit also rewind
	/// the simulation, chat goes to the HUD, anticipation creates a marker, and other buttons get
	/// no extra step.
	/// </summary>
	void ProcessCommand(PlayerCommand serverCommand)
	{
		this.simulation.InjectInput(serverCommand);

		switch (serverCommand.buttonId)
		{
			case GameButton.SpawnUnit:
			case GameButton.SpawnUnitFromPowerUp:
			case GameButton.ServerCreateMinion:
			case GameButton.ServerSpawnBonus:
				this.simulation.RewindAndSpawnUnit (serverCommand);
				break;
			case GameButton.KillUnit:
				this.simulation.RewindAndKillUnit (serverCommand);
				break;
			case GameButton.Chat:
				ReceiveChat (serverCommand);
				break;
			case GameButton.ServerAnticipateBonus:
				AnticipateBonus(serverCommand);
				break;
		}
		
	}

	/// <summary>
	/// Instantiates a new marker from the prefab and hands it the command and the current globals.
	/// </summary>
	private void AnticipateBonus(PlayerCommand serverCommand)
	{
		var anticipation = Instantiate(pickupAnticipation);
		var pAnticipation = anticipation.GetComponent<PickupAnticipation>();
		pAnticipation.Init(serverCommand, Globals);
	}

	/// <summary>
	/// The join timeout ends first, and GameDataAck is sent only after the local simulation has
	/// started and the countdown is scheduled.
	/// </summary>
	void OnGameStartInfo(Message m)
	{
		timeout.End();
		
		this.gameInfo = new GameStartInfo();
		gameInfo.ParseFromMessage (m);

		ProcessGameStartInfo();
		
		StartCoroutine(WaitCountdown());
		
		gameClient.Send("GameDataAck");
	}

	/// <summary>
	/// Shared by first start and restore. The team comes from the last config whose profile id
	/// matches, and stays None if none does.
	/// </summary>
	void ProcessGameStartInfo()
	{
		playerProfile = PlayerProfile.Instance.data;
		playerTeam = PlayerTeam.None;
		foreach (PlayerConfig p in gameInfo.playersConfig) {
			if (p.profile.id == playerProfile.pub.id) {
				playerTeam = p.connection.team;
			}
		}
		
		// Team and game utilities are set before preloading and before the Simulation is built.
		CoreGame.GameUtils.SetPlayerTeam(playerTeam);
		CoreGame.GameUtils.OnStartGame();
		PreloadCharacters();

		this.simulation = new Simulation(this.gameInfo, GameModeFactory.Create(NextGameMode));
		// Wired before Start so that any object created from Start onward gets a view.
		this.simulation.OnObjectCreated += ConnectView;
		cachedPlayerInvoker = cachedEnemyInvoker = null;
		this.simulation.Start();

		// Bindings are refreshed after the new simulation exists, so they read the new match data.
		UpdateAndBindData();

		//pick another name to display its avatar
		int initialSeed = Math.Abs(GetEnemyConfig().profile.username.GetHashCode()) % 12;
		string enemyAvatar = "Avatars/" + initialSeed.ToString("D2");

		Messenger<string>.Broadcast(MessengerEventsEnum.SET_ENEMY_AVATAR, enemyAvatar);
	}

	/// <summary>
	/// Runs once per component, so a restore reuses the pool filled at first start.
	/// </summary>
	void PreloadCharacters()
	{
		if (preloaded)
		{
			return;
		}

		preloaded = true;

		foreach (var player in gameInfo.playersConfig)
		{
			List<UnitDescription> spawnedUnits = new List<UnitDescription>();
			foreach (var unit in player.units)
			{
				// Each deck unit is pooled multiplicity times under Characters/.
				for (int i = 0; i < unit.stats.multiplicity; i++)
				{
					characterPool.Add("Characters/" + this.UnitPrefab(unit.name));
				}

				if (unit.active!=null && unit.active.unitParameter!=null)
				{
					spawnedUnits.Add(unit.active.unitParameter);
				}

				if (unit.automatic!=null && unit.automatic.unitParameter!=null)
				{
					spawnedUnits.Add(unit.automatic.unitParameter);
				}
			}

			// Summons are counted once per unit that lists them, so a summon listed by two units
			// is pooled twice as often.
			foreach (var spawnedUnit in spawnedUnits)
			{
				for (int i = 0; i < spawnedUnit.stats.multiplicity * POOL_POWERUP_SPAWN_UNITS; i++)
				{
					characterPool.Add("Characters/" + this.UnitPrefab(spawnedUnit.name));
				}
			}

			// One leader view per player.
			characterPool.Add("Characters/" + this.UnitPrefab(player.leader.name));

			// One tower view for each level tower whose team number equals this player's team.
			int towerCount = gameInfo.levelData.towers.Where(tower => tower.team == (int)player.connection.team).Count();
			for (int i = 0; i < towerCount; i++)
			{
				characterPool.Add("Towers/" + this.UnitPrefab(player.tower.name));
			}

			int initialPoolMinionSize = (int)(player.tiers.Max(t => t.spawnMinionPoolSize) * POOL_MINION_FACTOR);
			for (int i = 0; i < initialPoolMinionSize; i++) {
				characterPool.Add("Characters/" + this.UnitPrefab(player.minion.name));
			}
		}
		
		// Bonus prefabs are pooled once per spawn task, shared by all players.
		foreach (var bonusPrefab in gameInfo.spawnBonusTasks.Select(bonus => UnitPrefab(bonus.description.name)))
		{
			this.characterPool.Add("Bonuses/" + bonusPrefab);
		}
	}

	/// <summary>
	/// Errors are only logged, so a failing binding skips the remaining bindings but does not stop
	/// match setup.
	/// </summary>
	void UpdateAndBindData()
	{
		try
		{
			DataProvider dataProvider = DataProvider.Instance;
			
			// Uses Unity's object-to-bool test, which is false for a missing or destroyed
			// provider.
			if (dataProvider)
				{ dataProvider.Populate(gameInfo); }
			
			PropertyBinding[] propertyBindings = (PropertyBinding[])FindObjectsOfType(typeof(PropertyBinding));
			
			foreach (PropertyBinding propertyBinding in propertyBindings)
			{ propertyBinding.UpdateTarget(); }
		}
		catch (Exception e)
		{
			Debug.LogError("UpdateAndBindData: " + e.Message);
		}
	}

	/// <summary>
	/// Names without an entry in Content.UnitsData are used directly as prefab names.
	/// </summary>
	private string UnitPrefab(string unitName)
	{
		if (!Content.UnitsData.ContainsKey(unitName))
		{
			return unitName;
		}

		return Content.UnitsData[unitName].prefab;
	}
		
	/// <summary>
	/// Called by the simulation for each created object: takes a pooled view for its type, links it
	/// to the model through ModelConnection, names it, and places invokers and towers.
	/// </summary>
	public void ConnectView (Common.GameObject gameObject, UnitDescription unitDescription)
	{
		UnityEngine.GameObject view = null;
		string unitPrefab = UnitPrefab(unitDescription.name);
		string rootPath = (gameObject.type == GameObjectType.Tower ? "Towers/" : "Characters/");

		// The debug option swaps the prefab name for every type; bonuses still look under Bonuses/
		// and fall back to their default when nothing is found.
		if (SROptions.Current.UnitsAreCubes)
		{
			unitPrefab = "PerformantCharacter";
			rootPath = "Characters/";
		}

		switch (gameObject.type)
		{
		case GameObjectType.Invoker:
			view = this.characterPool.GetResource(rootPath + unitPrefab);
			ModelConnection invokerConnection = view.GetComponent<ModelConnection>();
			invokerConnection.SetModel(gameObject);
			view.name = unitPrefab + gameObject.team.ToString();

			PlayerTeam ownTeam = GetPlayerTeam();
			Vector3 leaderPosition;
			// Positions are mirrored so the local team's invoker stands at the blue leader point;
			// a Red player sees the red invoker at blueLeaderPosition. With no team, Blue goes to
			// the red point and Red goes to the blue point.
			if (ownTeam != PlayerTeam.None)
			{
				leaderPosition = gameObject.team == ownTeam ?
					LevelData.Instance.blueLeaderPosition.position :
					LevelData.Instance.redLeaderPosition.position;
			}
			else
			{
				leaderPosition = gameObject.team == PlayerTeam.Blue ?
					LevelData.Instance.redLeaderPosition.position :
					LevelData.Instance.blueLeaderPosition.position;
			}
			// Warp moves the NavMeshAgent straight to the point without pathing.
			view.GetComponentInChildren<NavMeshAgent>().Warp(leaderPosition);
			break;
		case GameObjectType.Unit:
		case GameObjectType.Minion:
			view = this.characterPool.GetResource(rootPath + unitPrefab);
			ModelConnection unitConnection = view.GetComponent<ModelConnection>();
			unitConnection.SetModel(gameObject);
			view.name = unitPrefab + gameObject.team.ToString();
			break;
		case GameObjectType.Tower:
			view = this.characterPool.GetResource(rootPath + unitPrefab);

			// The default tower is used only when the pool returns null for the tower's own
			// prefab.
			if (view == null)
				{ view = this.characterPool.GetResource(rootPath + GameManager.DEFAULT_TOWER); }

			ModelConnection towerConnection = view.GetComponent<ModelConnection>();
			towerConnection.SetModel(gameObject);
			// The lane is part of the name, so towers of one team and prefab get distinct names.
			view.name = unitPrefab + gameObject.lane + gameObject.team.ToString();

			// World position comes from the model's posx and lane and is then snapped.
			view.transform.position = CoreGame.GameUtils.SnapTower (
				CoreGame.GameUtils.GetPosition(simulation.globals, gameObject.posx, gameObject.lane));
			break;
		case GameObjectType.Pickup:
		case GameObjectType.ControlBonus:
		case GameObjectType.BreakBonus:
			view = characterPool.GetResource("Bonuses/" + unitPrefab);

			if (view == null)
			{
				// The fallback is chosen by the description's type; any other type keeps the
				// default pickup.
				string defaultBonus = GameManager.DEFAULT_PICKUP_BONUS;

				switch (unitDescription.type)
				{
					case GameObjectType.Pickup:
						defaultBonus = GameManager.DEFAULT_PICKUP_BONUS;
						break;
					case GameObjectType.ControlBonus:
						defaultBonus = GameManager.DEFAULT_CONTROL_BONUS;
						break;
					case GameObjectType.BreakBonus:
						defaultBonus = GameManager.DEFAULT_BREAK_BONUS;
						break;
				}

				view = characterPool.GetResource("Bonuses/" + defaultBonus);
			}

			ModelConnection bonus = view.GetComponent<ModelConnection>();
			bonus.SetModel(gameObject);
			view.name = unitPrefab;

			break;
		}

		// Types not handled in the switch reach here with view still null and get no view.
		if (view != null)
		{
			if (SROptions.Current.UnitParticles == false)
			{
				if (gameObject.type == GameObjectType.Invoker ||
					gameObject.type == GameObjectType.Minion ||
					gameObject.type == GameObjectType.Unit)
				{
					DisableParticles(view);
				}
			}

			if (SROptions.Current.TowerParticles == false)
			{
				if (gameObject.type == GameObjectType.Tower)
				{
					DisableParticles(view);
				}
			}
		}
	}

	/// <summary>
	/// Includes inactive children; only emission is turned off, and the particle systems stay in
	/// place.
	/// </summary>
	private void DisableParticles(UnityEngine.GameObject o)
	{
		var particles = o.GetComponentsInChildren<ParticleSystem>(true);
		foreach (var p in particles)
		{
			ParticleSystem.EmissionModule emission = p.emission;
			emission.enabled = false;
		}
	}

	void OnGameStateUpdate (Message m)
	{
		GameStateUpdate gameStateUpdate = new GameStateUpdate();
		gameStateUpdate.ParseFromMessage(m);

		// The flag wraps ServerGameUpdate so code it calls can tell server corrections from normal
		// steps.
		this.isRewind = true;
		this.simulation.ServerGameUpdate(gameStateUpdate);
		this.isRewind = false;
	}

	public bool IsRewind()
	{
		return this.isRewind;
	}
	
	void SetMessage (string text)
	{
		Debug.Log (text);
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_STATUS_UPDATED, text);		
	}

	/// <summary>
	/// All player input goes to the server as PlayerButtonClick, and nothing is applied locally
	/// until a server command returns.
	/// </summary>
	private void SendPlayerCommand(PlayerCommand command)
	{
		Message msg = Message.Create("PlayerButtonClick");
		command.Serialize(msg);
		gameClient.Send(msg);
	}

	public void SetMinionsLane(int laneID)
	{
		PlayerCommand playerCommand = new PlayerCommand();
		playerCommand.buttonId = GameButton.SetMinionLane;
		// Lane ids are mirrored for every team except Red: with lanes 0 and 1, a Blue player's
		// lane 0 is sent as 1. Red sends the id unchanged.
		playerCommand.laneId = GetPlayerTeam() != PlayerTeam.Red ? 1 - laneID : laneID;
		SendPlayerCommand(playerCommand);
	}

	internal void SpawnMinions(int laneID)
	{
		PlayerCommand playerCommand = new PlayerCommand();
		playerCommand.buttonId = GameButton.SpawnMinions;
		playerCommand.laneId = GetPlayerTeam() != PlayerTeam.Red ? 1 - laneID : laneID;
		SendPlayerCommand(playerCommand);
	}

	public void DeployUnit (UnitType unitType, int laneID)
	{
		PlayerCommand playerCommand = new PlayerCommand();
		playerCommand.buttonId = GameButton.SpawnUnit;
		playerCommand.key = (Int32)unitType;
		playerCommand.laneId = GetPlayerTeam() != PlayerTeam.Red ? 1 - laneID : laneID;
		SendPlayerCommand(playerCommand);
	}

	public void DeployPowerup(UnitType unitType)
	{
		PlayerCommand playerCommand = new PlayerCommand();
		// Powerups carry no lane, so there is nothing to mirror.
		playerCommand.buttonId = GameButton.Powerup;
		playerCommand.key = (Int32)unitType;
		SendPlayerCommand(playerCommand);
	}

	public void OnRetreatUnitStart()
	{
		// RetreatBegin is sent only if a local unit of the HUD-selected type exists; RetreatEnd
		// below is sent regardless.
		GameObject unit = simulation.GetObjectsByType(GameObjectType.Unit, GetPlayerTeam())
                          .Where(u => u.unitType == Hud_HeroDeploy.UnitSelected)
                          .FirstOrDefault();
	
        if (unit == null)
			return;

        PlayerCommand playerCommand = new PlayerCommand();
        playerCommand.key = (Int32)Hud_HeroDeploy.UnitSelected;
		playerCommand.buttonId = GameButton.RetreatBegin;
		
		SendPlayerCommand(playerCommand);
    }

	public void OnRetreatUnitStop()
	{
        PlayerCommand playerCommand = new PlayerCommand();
        playerCommand.key = (Int32)Hud_HeroDeploy.UnitSelected;
        playerCommand.buttonId = GameButton.RetreatEnd;

        SendPlayerCommand(playerCommand);
    }

	public void OnChat (int msgId)
	{
		PlayerCommand playerCommand = new PlayerCommand();
		playerCommand.key = msgId;
		playerCommand.buttonId = GameButton.Chat;

		SendPlayerCommand(playerCommand);
	}

	private void ReceiveChat (PlayerCommand serverCommand)
	{
		// Passes the sender's player id and the chat message id from the command key.
		Messenger<int, int>.Broadcast(MessengerEventsEnum.BATTLE_CHAT_RECEIVED, serverCommand.playerId, serverCommand.key);
	}

	public void ClosePopups ()
	{
		Messenger.Broadcast(MessengerEventsEnum.HUD_CLOSE_POPUPS);
	}

	/// <summary>
	/// Builds a bot command: button_id becomes the key (0 if absent); without lane_id, the lane of
	/// the first Red unit is used, and First throws if there is none. The lane is not mirrored.
	/// </summary>
	public void OnDeployEnemyUnit(Parameters parameters)
	{		
		PlayerCommand playerCommand = new PlayerCommand();
		playerCommand.buttonId = GameButton.SpawnUnit;
		playerCommand.key = parameters.ParseInt("button_id", 0);

		if (parameters.Contains("lane_id"))
		{
			playerCommand.laneId = parameters.ParseInt("lane_id", 0);
		}
		else
		{
			playerCommand.laneId = simulation.GetObjectsByType(GameObjectType.Unit, PlayerTeam.Red).First().lane;
		}

		Message msg = Message.Create("BotButtonClick");
		playerCommand.Serialize(msg);
		gameClient.Send(msg);		
	}

	public void OnDeployEnemyPowerup(Parameters parameters)
	{
		throw new Exception("OnDeployEnemyPowerup not implemented");
	}

	/// <summary>
	/// Pause and resume only send a request; the local timeScale changes when a
	/// DevelopmentSetTimeScale message is received.
	/// </summary>
	public void OnPauseGame(Parameters parameters)
	{
		SetTimeScale (0);
	}

	public void OnResumeGame(Parameters parameters)
	{
		SetTimeScale (1);
	}

	public void SetTimeScale (float scale)
	{
		Message msg = Message.Create("DevelopmentSetTimeScale");
		msg.Add(scale);
		gameClient.Send(msg);		
	}

	void OnDevelopmentSetTimeScale(Message m)
	{
		this.timeScale = m.GetFloat(0);
	}

	public void Restart()
	{
		SceneManager.LoadScene("GameFlow");
	}

	/// <summary>
	/// Does nothing while disconnected; the dummy flag picks which request is sent.
	/// </summary>
	public void AddBot (bool dummy)
	{
		if (!gameClient.IsConnected)
			return;

		if (dummy) {
			gameClient.Send("AskForDummyBot");
		} else {
			gameClient.Send("DevelopmentAskForBot", 10);
		}
	}

	public void BackButtonClick()
	{
		SceneManager.LoadScene ("GameFlow");
	}

	public void DevelopmentEndMatch(MessageType.EndMatchResult result)
	{
		Message m = Message.Create("DevelopmentEndMatch", result.ToString());		
		gameClient.Send(m);		
	}

	/// <summary>
	/// Sends the kill request and also runs death handling locally at once, with no attacker.
	/// </summary>
	internal void DevelopmentKill(GameObject go)
	{
		Message m = Message.Create("DevelopmentKill", go.gameObjectId);		
		gameClient.Send(m);		
		Common.GameUtils.OnUnitDied(new AttackContext(null, go, this.simulation, new HitParams()));
	}

	internal void DevelopmentRestore()
	{
		Message m = Message.Create("DevelopmentRestore");		
		gameClient.Send(m);		
	}
	
	public void Surrender()
	{
		Message m = Message.Create("Surrender");		
		gameClient.Send(m);		
		surrender = true;
	}

	public Simulation GetSimulation()
	{
		return this.simulation;
	}

	public IEnumerable<GameObject> TestInfluence(GameObject gameObject, PlayerTeam team, float posx, int lane, float speed, Influence influence)
	{
		return InfluenceHelper.Affected(this.simulation, gameObject, team, posx, lane, speed, influence, null);
	}
	
	public string BattleId { get; private set; }

	/// <summary>
	/// Resets per-match state (battle id, start time, surrender flag) and sends start_combat with
	/// profile stats and team slots 0 to 4.
	/// </summary>
	void trackStartGame ()
	{		
		BattleId = gameClient.ConnectedRoomId;
		gameStarted = DateTime.Now;
		surrender = false;
		
		int teamDamage, teamHitpoints, teamLevels;
		Common.GameUtils.GetTeamStats(playerProfile, CoreContent.ContentParser, out teamDamage, out teamHitpoints, out teamLevels);
		
		string eventName = "start_combat";
		Dictionary<string,string> paramz = new Dictionary<string, string>();
		paramz.Add("battle_number", playerProfile.numBattles.ToString ());
		paramz.Add("battle_id", BattleId);
		paramz.Add("mode_id", NextGameMode.ToString());
		paramz.Add("user_level", Profile.GetLevel (playerProfile, Content.Parser).ToString());
		paramz.Add("versus_bot", (isPlayingAgainstBot ? bool.TrueString : bool.FalseString));
		paramz.Add("team_damage", teamDamage.ToString());
		paramz.Add("team_hitpoints", teamHitpoints.ToString());
		paramz.Add("team_levels", teamLevels.ToString());
		
		// Track team composition
		paramz.Add("invoker_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 0));
		paramz.Add("hero_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 1));
		paramz.Add("hero_2", Common.GameUtils.GetTeamUnitAt(playerProfile, 2));
		paramz.Add("hero_3", Common.GameUtils.GetTeamUnitAt(playerProfile, 3));
		paramz.Add("titan_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 4));
		
		paramz.Add("elo", playerProfile.pub.elo.ToString());
		paramz.Add("team_id", playerProfile.currentArmy.ToString());
		// True when any hero of the current army has the name of an equipped sponsored unit.
		paramz.Add("sponsored_hero", playerProfile.armies[playerProfile.currentArmy].heroes.Join(playerProfile.sponsored.units.Where(s=>s.isEquipped), u=>u, s=>s.name, (u,s)=>u).Any() ? bool.TrueString : bool.FalseString);
		
		TrackingClient.trackCustomEvent (eventName, paramz);
	}
	
	void trackEndGame (GameResult result)
	{
		int teamDamage, teamHitpoints, teamLevels;
		Common.GameUtils.GetTeamStats(playerProfile, CoreContent.ContentParser, out teamDamage, out teamHitpoints, out teamLevels);
		// Measured from trackStartGame; battle_length truncates it, so 95.8 seconds is reported as
		// 95.
		TimeSpan diff = DateTime.Now - gameStarted;
		
		string resultString;
		if (result.winner == GetPlayerTeam ()) {
			resultString = "win";
		}
		else if (result.winner == GetEnemyTeam ()) {
			resultString = "lose";
		}
		else {
			resultString = "draw";
		}
		
		string eventName = "finish_combat";
		Dictionary<string, string> paramz = new Dictionary<string, string> ();
		paramz.Add("mode_id", NextGameMode.ToString());
		paramz.Add ("battle_id", BattleId);
		paramz.Add("surrender", surrender ? bool.TrueString : bool.FalseString);
		paramz.Add("victory", resultString);
		paramz.Add("user_level", Profile.GetLevel (playerProfile, Content.Parser).ToString());
		paramz.Add("elo", playerProfile.pub.elo.ToString());
		paramz.Add("user_rank", playerProfile.pub.rank.ToString());
		paramz.Add("versus_bot", (isPlayingAgainstBot ? bool.TrueString : bool.FalseString));
		paramz.Add("team", GetPlayerTeam().ToString());
		paramz.Add("team_damage", teamDamage.ToString());
		paramz.Add("team_hitpoints", teamHitpoints.ToString());
		paramz.Add("team_levels", teamLevels.ToString());
		
		// Track team composition
		paramz.Add("invoker_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 0));
		paramz.Add("hero_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 1));
		paramz.Add("hero_2", Common.GameUtils.GetTeamUnitAt(playerProfile, 2));
		paramz.Add("hero_3", Common.GameUtils.GetTeamUnitAt(playerProfile, 3));
		paramz.Add("titan_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 4));
		paramz.Add("invoker_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 0).ToString());
		paramz.Add("hero_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 1).ToString());
		paramz.Add("hero_2_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 2).ToString());
		paramz.Add("hero_3_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 3).ToString());
		paramz.Add("titan_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 4).ToString());
		paramz.Add("battle_length", ((int)diff.TotalSeconds).ToString());
		
		// Reads the player invoker's score, so a simulation with the player's invoker must exist.
		paramz.Add("player_points", GetPlayerInvoker().ScoreComponent.GetScore().ToString());
		paramz.Add("nb_towers", gameInfo.levelData.towers.Count().ToString());
		
		TrackingClient.trackCustomEvent (eventName, paramz);
		
		// Gems are tracked only as a gain over the profile loaded for the match: 120 against 100
		// reports 20.
		if(result.profile.gems > playerProfile.gems)
		{
			TrackingClient.trackGetCurrency("gems", result.profile.gems - playerProfile.gems, "finish_combat", NextGameMode.ToString());
		}
	}

	/// <summary>
	/// Returns 0 when there is no player invoker or no local unit of that type.
	/// </summary>
	internal float GetViewSpeed(UnitType unitType)
	{
		var invoker = GetPlayerInvoker();
		
		if (invoker == null)
		{
			return 0f;
		}
		
		var unit = this.simulation.GetObjectsByType(GameObjectType.Unit, this.GetPlayerTeam())
			.Where(o => o.unitType == unitType)
			.FirstOrDefault();
		
		return unit != null ? Common.GameUtils.ViewSpeed(unit, unit.team, false) : 0f;
	}

	internal float GetRetreatCost()
	{
		return MoveComponent.GetRetreatCost(this.simulation, 1f);
	}

	/// <summary>
	/// Counts the name across all players' decks, so one copy on each side already gives 2 and
	/// returns true.
	/// </summary>
	internal bool ManyUnitsExist(String name)
	{
		return this.gameInfo.playersConfig.SelectMany(p => p.units.Select(u => u.name)).Where(s => s == name).Count() >= 2;
	}
}
