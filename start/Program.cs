// The start: plays Unity's part for the game and no more. It sets the frame time, declares the root objects each
// scene starts with (the scenes themselves are not part of the code), loads "Splash" and runs the frame loop.
// By default it first starts the game server stand-in in this process, on 127.0.0.1.
//
//   dotnet run --project start [-- --no-server] [--port N] [--battle-port N] [--frames N] [--keep-running] [--battle]
//
// It stops by itself a few seconds after Main_Menu is loaded, or after --frames frames (default 3000, two minutes
// of game time), unless --keep-running is given. Exit code 0 when Main_Menu was reached.
// With --battle the player then clicks Launch Battle in the war lobby (a Casual battle, matchmaking, a bot),
// deploys a hero every few seconds and plays to the result screen, prints what it shows and clicks its continue;
// it stops a second after Main_Menu is back (default --frames 6000) with exit code 0 when it came back.
// With it, --ranked clicks Ranked instead; --surrender has the player chat and surrender ten seconds into the battle;
// --rematch clicks the first result's Rematch and plays the second battle (default --frames 12000); --tutorial turns
// tutorials on, so the new player starts in the first tutorial battle and is taken on to Main_Menu from its result.
using System;
using System.IO;
using System.Linq;
using GameServer;
using Lanes;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	static string launchButton = "Button_LaunchBattle";
	static bool surrender, rematch, rankPage;
	static GameManager finished;

	static int Main(string[] args)
	{
		bool withServer = !args.Contains("--no-server");
		bool keepRunning = args.Contains("--keep-running");
		int port = Option(args, "--port", LobbyServer.DEFAULT_PORT);
		bool battle = args.Contains("--battle");
		int battlePort = Option(args, "--battle-port", BattleServer.DEFAULT_PORT);
		int maxFrames = Option(args, "--frames", battle ? (args.Contains("--rematch") ? 12000 : 6000) : 3000);
		launchButton = args.Contains("--ranked") ? "Button_Ranked" : launchButton;
		surrender = args.Contains("--surrender");
		rematch = args.Contains("--rematch");
		bool tutorial = args.Contains("--tutorial");
		if (tutorial)
			Tutorial.DefaultEnabledState = bool.TrueString;

		LobbyServer server = null;
		BattleServer battles = null;
		if (withServer)
		{
			server = new LobbyServer(port);
			Lobby lobby = new Lobby(server, Path.Combine(AppContext.BaseDirectory, "Content"), "127.0.0.1:" + battlePort);
			battles = new BattleServer(new LobbyServer(battlePort), lobby);
			server.Start();
			battles.Server.Start();
		}

		UnityHost.FrameTime = 0.04f;
		Time.fixedDeltaTime = 0.04f;
		UnityHost.RealTimeSleepMs = 5;
		UnityHost.Platform = RuntimePlatform.Android;
		DeclareScenes(port);
		UnityHost.LoadFirstScene("Splash");

		int menuFrame = -1, resultFrame = -1, continueFrame = -1, backFrame = -1;
		string shownError = null;
		for (int frame = 0; keepRunning || frame < maxFrames; frame++)
		{
			UnityHost.Frame();
			if (battles != null)
				battles.Step();
			if (menuFrame < 0 && SceneManager.GetActiveScene().name == "Main_Menu")
				menuFrame = frame;
			Hud_ErrorPanel panel = UnityEngine.Object.FindObjectOfType<Hud_ErrorPanel>();
			string error = panel != null && panel.gameObject.activeSelf && !string.IsNullOrEmpty(panel.errorLabel.text) ? panel.errorTitle.text + ": " + panel.errorLabel.text + " [" + panel.labelButton.text + "]" : null;
			if (error != null && error != shownError)
				Console.WriteLine("Error panel shows: " + error);
			shownError = error;
			if (battle && (menuFrame >= 0 || tutorial) && resultFrame < 0)
				resultFrame = PlayBattle(frame, menuFrame >= 0 ? frame - menuFrame : -1);
			else if (resultFrame >= 0 && continueFrame < 0 && rematch && ContinueFromResult("Button_Rematch"))
				(resultFrame, rematch) = (-1, false);
			else if (resultFrame >= 0 && continueFrame < 0 && ContinueFromResult("Button_Continue"))
				continueFrame = frame;
			else if (continueFrame >= 0 && backFrame < 0 && ContinueFromRankPage()) { }
			else if (continueFrame >= 0 && backFrame < 0 && SceneManager.GetActiveScene().name == "Main_Menu")
				backFrame = frame;
			if (!keepRunning && menuFrame >= 0 && (battle ? backFrame >= 0 && frame - backFrame >= 25 : frame - menuFrame >= 75))
				break;
		}

		UnityHost.Quit();
		if (server != null)
			server.Stop();
		if (battles != null)
			battles.Server.Stop();
		Console.WriteLine(menuFrame >= 0 ? "Main_Menu reached at frame " + menuFrame : "Main_Menu not reached");
		if (battle)
			Console.WriteLine((resultFrame >= 0 ? "Battle result at frame " + resultFrame : "No battle result") + ", " +
				(backFrame >= 0 ? "back in Main_Menu at frame " + backFrame : "not back in Main_Menu"));
		return menuFrame >= 0 && (!battle || backFrame >= 0) ? 0 : 1;
	}

	/// <summary>
	/// The player's part in a --battle run: Launch Battle a second after the menu shows, then a hero of the three
	/// on a lane every five seconds. The frame of the battle's result, once it is in; -1 before.
	/// </summary>
	static int PlayBattle(int frame, int sinceMenu)
	{
		if (sinceMenu == 25)
			UICamera.Click(GameObject.Find(launchButton));
		GameManager game = GameManager.Instance;
		if (game == null || game == finished || game.GetSimulation() == null)
			return -1;
		if (game.GameResult != null)
		{
			finished = game;
			Console.WriteLine("Battle over: winner " + game.GameResult.winner + ", the player was " + game.GetPlayerTeam() + " (" +
				(game.GameResult.winner == game.GetPlayerTeam() ? "victory" : game.GameResult.winner == Common.PlayerTeam.None ? "draw" : "defeat") + ")");
			return frame;
		}
		int battleFrame = game.GetSimulation().GetFrame();
		if (surrender && battleFrame == 250)
		{
			UICamera.Click(GameObject.Find("Button_Chat0"));
			UICamera.Click(GameObject.Find("Button_Surrender"));
		}
		if (battleFrame > 0 && battleFrame % 125 == 0)
			game.DeployUnit((Common.UnitType)(battleFrame / 125 % 3), battleFrame / 375 % 2);
		return -1;
	}

	/// <summary>
	/// Once the result screen shows its result: prints which of victory, defeat and draw it shows and clicks its
	/// continue (or the rematch, once). Whether it did.
	/// </summary>
	static bool ContinueFromResult(string button)
	{
		ResultScreen screen = UnityEngine.Object.FindObjectOfType<ResultScreen>();
		if (screen == null || !screen.resultContainer.activeSelf)
			return false;
		ResultScreen.MatchResult shown = screen.matchResult;
		Console.WriteLine("Result screen shows: " + string.Join(", ", new[] { shown.victory, shown.defeat, shown.draw }.Where(o => o.activeSelf).Select(o => o.name)));
		UICamera.Click(GameObject.Find(button));
		return true;
	}

	/// <summary>
	/// Once a Ranked result's rank page waits for its tap: prints its message and the stars it shows, and taps on.
	/// </summary>
	static bool ContinueFromRankPage()
	{
		ResultScreen screen = UnityEngine.Object.FindObjectOfType<ResultScreen>();
		if (rankPage || screen == null || !screen.tap_to_continue.activeSelf)
			return false;
		ResultScreen.BadgePageMessages shown = screen.badgePageMessage;
		Console.WriteLine("Rank page shows: " + string.Join(", ", new[] { shown.rankUp, shown.rankDown, shown.winRegular, shown.winStreak, shown.lost, shown.lostNoTrophies, shown.draw }.Where(o => o.activeSelf).Select(o => o.name))
			+ "; stars " + string.Join(" ", screen.gridBadges.GetComponentsInChildren<BadgeRanking>().Select(b => b.name)));
		UICamera.Click(GameObject.Find("Button_Continue"));
		return rankPage = true;
	}

	/// <summary>
	/// The root objects of each scene, as the scenes would hold them. The GameFlow scene's session object is kept
	/// through later loads (the game reaches it through ClientSession.instance, PlayerProfile.Instance, ...); the
	/// analytics, store and support singletons keep themselves.
	/// </summary>
	static void DeclareScenes(int port)
	{
		UnityHost.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<Splash>().delay = 0.5f);

		UnityHost.RegisterScene("GameFlow", () => {
			GameObject session = new GameObject("Session");
			ClientSession client = session.AddComponent<ClientSession>();
			client.localhost = true;
			client.tcpPort = port;
			session.AddComponent<PlayerProfile>();
			session.AddComponent<CurrentServerTime>();
			session.AddComponent<Tutorial>();
			session.AddComponent<GameFlow>();
			UnityEngine.Object.DontDestroyOnLoad(session);
			new GameObject("TrackingClient").AddComponent<TrackingClient>();
			new GameObject("IAPManager").AddComponent<IAPManager>();
			new GameObject("HelpShiftManager").AddComponent<HelpShiftManager>();
			new GameObject("SocialManager").AddComponent<SocialManager>();
			LoadingScreen();
			ErrorPanel();
		});

		UnityHost.RegisterScene("Main_Menu", () => {
			ErrorPanel();
			MenuScene.Build(WarLobbyScene.Build());
			Debug.Log("Main_Menu loaded: player " + PlayerProfile.Instance.data.pub.username + " (" + PlayerProfile.Instance.data.pub.id
				+ "), " + PlayerProfile.Instance.data.units.Count + " units, server time " + CurrentServerTime.Instance.now());
		});

		foreach (string scene in MetaContentParser.Create().scenes.Values.Select(s => s.scene).Append("Battle_castles").Distinct())
			UnityHost.RegisterScene(scene, () => { ErrorPanel(); BattleScene.Build(); });
	}

	/// <summary>
	/// The loading screen GameFlow shows while the session starts: the logo and contact, or a loading tip.
	/// </summary>
	static void LoadingScreen()
	{
		LoadingTips loading = new GameObject("Loading").AddComponent<LoadingTips>();
		loading.logo = NGUITools.AddChild(loading.gameObject);
		loading.email = NGUITools.AddChild(loading.gameObject);
		loading.tips = NGUITools.AddChild(loading.gameObject);
		loading.tips.AddComponent<TipsLabelController>().label = loading.tips.AddComponent<UILabel>();
	}

	internal static void ErrorPanel()
	{
		GameObject hud = new GameObject("Hud_ErrorPanel");
		Hud_ErrorPanel panel = hud.AddComponent<Hud_ErrorPanel>();
		panel.errorTitle = NGUITools.AddChild(hud).AddComponent<UILabel>();
		panel.errorLabel = NGUITools.AddChild(hud).AddComponent<UILabel>();
		panel.labelButton = NGUITools.AddChild(hud).AddComponent<UILabel>();
		panel.restartButton = NGUITools.AddChild(hud).AddComponent<UIButton>();
		panel.restartButton.gameObject.AddComponent<BoxCollider>();
		panel.restartButton.onClick.Add(new EventDelegate(panel.OnRestartClick));
	}

	static int Option(string[] args, string name, int value)
	{
		int i = Array.IndexOf(args, name);
		return i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : value;
	}
}
