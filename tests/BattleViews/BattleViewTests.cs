using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Common;
using GameServer;
using Messages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lanes.Tests.BattleViews
{
	/// <summary>
	/// A Casual battle against the server stand-in's bot, played from the war lobby in the scenes the start builds:
	/// the lobby and the battle server on free ports of 127.0.0.1, each frame of the client followed by one of the
	/// battle server, as the start runs them.
	/// </summary>
	public class BattleViewTests : BattleFixture
	{
		private GameManager game;

		public BattleViewTests()
		{
			UICamera.Click(UnityEngine.GameObject.Find("Button_Casual"));
			Assert.True(Run(() => (game = GameManager.Instance) != null && UnityEngine.GameObject.Find("HUD_Game") != null, 1500));
		}

		[Fact]
		public void HeroDeployedFromItsButtonEntersOnlyWithTheServersEchoAndGetsItsView()
		{
			PlayerCommand echo = null;
			int playerId = game.GetPlayerConfig().connection.id;
			UnityEngine.Object.FindObjectOfType<PhotonGameClient>().OnMessage += (sender, m) => {
				PlayerCommand command = new PlayerCommand();
				if (m.Type == "ServerCreateCommand")
					command.ParseFromMessage(m);
				if (command.buttonId == GameButton.SpawnUnit && command.playerId == playerId)
					echo = command;
			};
			Assert.All(game.GetSimulation().GetObjects(), o => Assert.Equal(o, CoreGame.GameUtils.FindUnityGameObject(o.gameObjectId).GetComponent<ModelConnection>().model));

			UICamera.Click(UnityEngine.GameObject.Find("Hud_HeroDeploy1"));
			UICamera.Click(UnityEngine.GameObject.Find("Lane1"));
			Common.GameObject hero = null;
			Assert.True(Run(() => (hero = game.GetPlayerUnit(UnitType.Unit1)) != null || echo != null && game.GetSimulation().GetFrame() > echo.frame + 5, 1000));

			Assert.NotNull(echo);
			Assert.NotNull(hero);
			Assert.Equal(echo.objectId, hero.gameObjectId);
			Assert.Equal(game.GetPlayerTeam() == PlayerTeam.Red ? 1 : 0, hero.lane);
			MinionView view = CoreGame.GameUtils.FindUnityGameObject(hero.gameObjectId).GetComponent<MinionView>();
			Assert.Equal(hero, view.GetComponent<ModelConnection>().model);
			Assert.NotEqual(MinionView.State.Dead, view.GetState());

			UnityEngine.Object.FindObjectOfType<PhotonGameClient>().Send("DevelopmentKill", hero.gameObjectId);
			Assert.True(Run(() => view.GetState() == MinionView.State.Dead, 100));
			Assert.False(GameManager.IsUnitAlive(hero));
			Assert.True(Run(() => !view.gameObject.activeSelf, 200));
			Assert.Null(game.GetPlayerUnit(UnitType.Unit1));
		}
		/// <summary>
		/// The mana bar's segments count from 1: with mana between 1 and 2 the first is full, the second partly.
		/// </summary>
		[Fact]
		public void ManaBarShowsAFullSegmentPerWholeMana()
		{
			int Width(int id) => UnityEngine.GameObject.Find("Hud_ManaBar" + id).GetComponent<Hud_ManaBar>().manaBar.width;
			Assert.True(Run(() => game.GetPlayerMana() > 1.3f, 1000));
			Assert.True(game.GetPlayerMana() < 1.9f);
			Assert.Equal(100, Width(1));
			Assert.InRange(Width(2), 30, 90);
			Assert.Equal(2, Width(3));
		}

		/// <summary>
		/// A unit's animation events: a particle played to end with its state but stopped before, played again in
		/// the next state, plays on; a part disabled for "0.5" seconds is back after them on a device whose
		/// decimals follow a comma.
		/// </summary>
		[Fact]
		public void UnitAnimationEventsReplayAParticleAndDisableAPartForTheSecondsGiven()
		{
			UnityEngine.GameObject unit = new UnityEngine.GameObject("Unit", typeof(Animator));
			unit.SetActive(false);
			ParticleSystem fx = new UnityEngine.GameObject("Fx", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			fx.transform.parent = unit.transform;
			unit.AddComponent<AnimBridge>().disableOnStart = new string[0];
			unit.SetActive(true);
			Animator animator = unit.GetComponent<Animator>();
			UnityHost.Frame();
			animator.Play("Attack");
			unit.SendMessage("PlayAnimParticle", "Fx");
			unit.SendMessage("StopParticle", "Fx");
			animator.Play("Idle");
			UnityHost.Frame();
			unit.SendMessage("PlayParticle", "Fx");
			UnityHost.Frame();
			Assert.True(fx.isPlaying);

			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			unit.SendMessage("DisableGameObjectTemp", "Fx, 0.5");
			CultureInfo.CurrentCulture = culture;
			Assert.False(fx.gameObject.activeSelf);
			Assert.True(Run(() => fx.gameObject.activeSelf, 20));
		}

		[Fact]
		public void WonBattleShowsVictoryOnTheResultScreenAndItsContinueGoesBackToTheMenu()
		{
			ResultScreen screen = UnityEngine.Object.FindObjectOfType<ResultScreen>();
			Assert.True(Run(() => game.GetSimulation() != null, 500));
			UnityEngine.Object.FindObjectOfType<PhotonGameClient>().Send("DevelopmentEndMatch", "Win");
			Assert.True(Run(() => screen.resultContainer.activeSelf, 500));
			Assert.True(screen.matchResult.victory.activeSelf);
			Assert.False(screen.matchResult.defeat.activeSelf || screen.matchResult.draw.activeSelf);

			UICamera.Click(UnityEngine.GameObject.Find("Button_Continue"));
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Main_Menu", 500));
			Assert.Equal(PanelHeaderManager.PanelTypes.WARLOBBY, PanelHeaderManager.forcePanelToLoad);
		}

		/// <summary>
		/// The server's full state replaces the battle: every object of the new simulation has its view, no view
		/// is left bound to an object of the old one, and the leaders are the new simulation's.
		/// </summary>
		[Fact]
		public void RestoreRebuildsTheBattleAndItsViews()
		{
			Simulation before = game.GetSimulation();
			Common.GameObject invoker = game.GetPlayerInvoker();
			Assert.True(Run(() => before.GetObjectsByType(GameObjectType.Minion).Count() >= 4, 500));

			UnityEngine.Object.FindObjectOfType<PhotonGameClient>().Send("DevelopmentRestore");
			Assert.True(Run(() => game.GetSimulation() != before, 100));
			UnityHost.Frame();

			var objects = game.GetSimulation().GetObjects().ToList();
			Assert.True(objects.Count(o => o.type == GameObjectType.Minion) >= 4);
			Assert.Contains(game.GetPlayerInvoker(), objects);
			Assert.NotSame(invoker, game.GetPlayerInvoker());
			Assert.All(objects, o => Assert.Equal(o, CoreGame.GameUtils.FindUnityGameObject(o.gameObjectId).GetComponent<ModelConnection>().model));
			Assert.All(UnityEngine.Object.FindObjectsOfType<ModelConnection>(), view => Assert.Contains(view.model, objects));
		}
	}
}
