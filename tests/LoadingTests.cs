// The program's start: terms, sign-in, files, the loading chain, the account chooser and the error screens.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class LoadingTests {
	/// <summary>
	/// Clicks the terms dialog's button; other test classes start their scripts with it.
	/// </summary>
	public const string ACCEPT = "click Canvas/Terms(Clone)/Box/Actions/Button";
	/// <summary>
	/// The top bar a new player sees once the base is loaded, with 100 rubits; tests use it as
	/// proof of a loaded base.
	/// </summary>
	public const string HUD = "Canvas/FrameTop/Right/Rubits/Number: 100";

	/// <summary>
	/// Counts non-overlapping matches of the pattern.
	/// </summary>
	private static int count(string text, string pattern) {
		return Regex.Matches(text, pattern).Count;
	}

	[Fact]
	public void newPlayerAcceptsTermsSignsInDownloadsAndLoadsTheBase_thenLogsInAgainWithoutDownloading() {
		using (Session s = new Session().startServer()) {
			// "show Canvas" runs before ACCEPT so the terms title is captured while the dialog is
			// open.
			string first = s.play("wait 2", "show Canvas", ACCEPT, "wait 8", "show Canvas/FrameTop");
			Assert.Contains("Canvas/Terms(Clone)/Box/Title: Terms of service", first);
			Assert.Contains(HUD, first);
			string[] user = File.ReadAllText(Path.Combine(s.clientData, "user.data")).Split('@');	// SIGNED: the new account kept
			Assert.Equal("1", user[0]);
			Assert.True(File.Exists(Path.Combine(s.clientData, "cfg/cfg_building.csv")));
			int downloads = count(s.serverOutput, "GET /files/cfg_");
			Assert.Equal(18, downloads);

			string second = s.play("wait 6", "show Canvas/FrameTop");
			Assert.DoesNotContain("Terms of service", second);
			Assert.Contains(HUD, second);
			// [\d.]+ allows a dotted field before the account id and the saved value.
			Assert.Matches(@"<- \d+;4;[\d.]+;1;" + user[1] + ";", s.serverOutput);	// logs in with it
			Assert.Equal(downloads, count(s.serverOutput, "GET /files/cfg_"));
		}
	}

	[Fact]
	public void theAccountChooserLogsInWithTheChosenAccount() {
		// "--list" makes the server offer the accounts to choose from.
		using (Session s = new Session().startServer("--list")) {
			string row = "Canvas/Accounts(Clone)/Box/ScrollView/Contents/AccountDetails(Clone)";
			string output = s.play("wait 2", ACCEPT, "wait 5", "show Canvas/Accounts(Clone)",
				"click " + row + "/Toggle", "click Canvas/Accounts(Clone)/Box/Actions/Button", "wait 6", "show Canvas/FrameTop");
			Assert.Contains(row + "/Name Wrapper/Name: Demo", output);
			Assert.Contains(row + "/Name Wrapper/Name: NOVA CONTA", output);
			Assert.Contains(HUD, output);
			// user.data starting with "1@" shows the chosen account was saved.
			Assert.StartsWith("1@", File.ReadAllText(Path.Combine(s.clientData, "user.data")));
		}
	}

	[Fact]
	public void withoutServerTheConnectionErrorShowsAndRetryConnects() {
		using (Session s = new Session()) {
			// No server runs for the first 25 s; "@startServer" starts it mid-script, so Retry
			// reaches the terms dialog.
			string output = s.play("wait 25", "show Canvas", "@startServer", "click Canvas/Button", "wait 8", "show Canvas");
			Assert.Contains("Canvas/Status: Could not connect to the server.", output);
			Assert.Contains("Canvas/Button/Text: Retry", output);
			Assert.Contains("Canvas/Terms(Clone)/Box/Title: Terms of service", output);
		}
	}

	[Fact]
	public void aVersionErrorShowsTheUpdateButton() {
		using (Session s = new Session().startServer("--version-error")) {
			string output = s.play("wait 2", ACCEPT, "wait 10", "show Canvas");
			Assert.Contains("Canvas/Status: A new version is available. Please update the game.", output);
			Assert.Contains("Canvas/Button/Text: Update", output);
		}
	}

	[Fact]
	public void aServerUnderMaintenanceIsShown() {
		using (Session s = new Session().startServer("--maintenance")) {
			string output = s.play("wait 25", "show Canvas");
			Assert.Contains("Canvas/Status: The server is under maintenance. Come back soon.", output);
		}
	}

	[Fact]
	public void aPlayerLoadingWhileHisBaseIsAttackedWaitsOnTheUnderAttackScreen_thenSeesHisBaseWhenTheFightEnds() {
		using (Session s = CombatTests.veteran()) {
			string defender = Session.temp("client");
			// Signs in player 2 in its own client folder, then leaves it offline so it is the
			// attacker's only target.
			s.playAs(defender, CombatTests.START);	// player 2, offline: the only base to attack
			Task<string> attacker = s.playAsync(s.clientData, "wait 7", CombatTests.FLEET, CombatTests.ATTACK, "wait 7", "show Canvas/Target",
				"@Canvas/Time: ", "click Canvas/Skills/Ship1", "tap Map/Ships", "wait 2", "click Canvas/Exit", "wait 3", "show " + CombatTests.RESULT);
			// Blocks until the attacker sees its target, so the defender starts while the fight
			// runs.
			s.waitPrinted("Canvas/Target/Name: ");
			// "@/Top/Result: " holds the defender's script until the attacker's result is printed,
			// then it waits for the base to reload.
			string output = s.playAs(defender, "wait 8", "show Canvas", "@/Top/Result: ", "wait 10", "show Canvas/FrameTop");
			Assert.Contains("Canvas/Target/Name: Commander2", attacker.Result);
			// The remaining time on the defender's under-attack screen, between two and three
			// minutes.
			Assert.Matches(@"Canvas/Time: [23]m \d\ds", output);
			Assert.Contains(HUD, output);
			// Three loads of player 2's region: the first start, the start under attack and the
			// reload after the fight.
			Assert.Equal(3, count(s.serverOutput, @"<- #2 \d+;10\b"));	// LOAD_REGION: the first start, under attack, after the fight
			// (?s) lets .* cross lines: player 1's fight result must be logged before player 2's
			// region loads.
			Assert.Matches(@"(?s)<- #1 \d+;112;\d+;30;2;.*<- #2 \d+;10\b", s.serverOutput);	// his base loads after the fight's result
		}
	}

	[Fact]
	public void thePlayerIsToldWhenHisAccountStartsOnAnotherClient() {
		using (Session s = new Session().startServer()) {
			s.play("wait 2", ACCEPT, "wait 8");
			string other = Session.temp("client");
			// Copies every file while keeping its path relative to the client folder, so the
			// second client has the same account and cfg files.
			foreach (string f in Directory.GetFiles(s.clientData, "*", SearchOption.AllDirectories)) {	// the same account and files
				Directory.CreateDirectory(Path.GetDirectoryName(other + f.Substring(s.clientData.Length)));
				File.Copy(f, other + f.Substring(s.clientData.Length));
			}
			// The first client holds until its base is printed, waits 3 s for the second start,
			// then shows the error screen.
			Task<string> first = s.playAsync(s.clientData, "wait 6", "show Canvas/FrameTop", "@" + HUD, "wait 3", "show Game/Canvas/Exception");
			s.waitPrinted(HUD);
			string second = s.playAs(other, "wait 8", "show Canvas/FrameTop");
			Assert.Contains(HUD, second);
			Assert.Contains("Game/Canvas/Exception/Box/Text: Your account was opened on another device.", first.Result);
			string hash = File.ReadAllText(Path.Combine(s.clientData, "user.data")).Split('@')[1].Trim();
			// The saved hash, trimmed of a newline, appears in two sign-ins: one per client.
			Assert.Equal(2, count(s.serverOutput, @"<- \d+;4;[^;]+;1;" + hash + ";"));	// both signed in to the same account
		}
	}

	[Fact]
	public void aReplyOutOfOrderEndsInTheErrorScreen() {
		// Listens on loopback port 6565, where this session's client connects since no server was
		// started.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 6565);
		listener.Start();
		Thread fake = new Thread(() => {
			try {
				while (true) {
					using (TcpClient client = listener.AcceptTcpClient()) {
						StreamReader reader = new StreamReader(client.GetStream());
						StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
						string line = reader.ReadLine();
						if (line != null)
							writer.WriteLine((int.Parse(line.Split(';')[0]) + 5) + ";4;2;1;0;1");
						// Reads one more line before closing, keeping the connection open until
						// the client sends again or disconnects.
						reader.ReadLine();
					}
				}
			} catch (SocketException) {
			} catch (System.IO.IOException) {
			}
		}) { IsBackground = true };
		fake.Start();
		try {
			using (Session s = new Session()) {
				// Files written before the start so the client skips the terms and sign-in and
				// goes straight to login.
				File.WriteAllText(Path.Combine(s.clientData, "user.data"), "1@hash");
				File.WriteAllText(Path.Combine(s.clientData, "general.data"), "1@0@1@0@0@0@0@1@0");
				string output = s.play("wait 20", "show Canvas");
				Assert.Contains("Canvas/Button/Text: Retry", output);
				Assert.Contains("Canvas/Status: An error occurred. Please try again.", output);
			}
		} finally {
			// Frees port 6565 even when an assert fails.
			listener.Stop();
		}
	}

	[Fact]
	public void onADeviceWithCommaDecimals_theCfgTablesAndTheBaseKeepTheirDecimals() {
		try {
			Session.onCommaDecimalDevice(() => {
				CombatTests.game();
				Assert.Equal(0.05f, Game.instance.getCfgLeagues()[1].getStealBonus());	// lsilver
				Assert.Equal(0.9f, Game.instance.getCfgLeagues()[1].getScale());
				Assert.Equal(4.5f, Game.instance.getCfgShip(1).getSpeed());	// hunter
				Assert.Equal(0.8f, Game.instance.getCfgShip(1).getUnitRestSeconds());

				new GameObject("Region").AddComponent<Region>();
				Market market = new Market();
				Assert.Equal(1.2f, market.getProfit());
				Assert.Equal(1.8f, market.getRacio().diamond);

				// Coordinates arrive as dotted strings and must parse to the same values under a
				// comma culture.
				Assert.Equal(new Vector2(2.5f, -7.5f), new LoadingData.Building(new string[] { "1", "1", "2.5", "-7.5" }).tilePos);
				Assert.Equal(new Vector2(-4.5f, 6.5f), new LoadingData.Defense(new string[] { "3", "1", "0", "-4.5", "6.5" }).tilePos);
				Building building = new GameObject("bmetal").AddComponent<Building>();
				SocialTests.set(building, "tilePos", new Vector2(2.5f, -7.5f));
				// Round trip through the structure's own action string, the form in which the base
				// is saved.
				Assert.Equal(new Vector2(2.5f, -7.5f), new LoadingData.Building(building.getActionString().Split('@')).tilePos);	// the base as saved

				// Captures requests instead of sending them; Single() requires exactly one.
				List<string> queue = CombatTests.requests();
				Server.send(ActionEnum.STRUCTURE_MOVE, 1, 2.5f, -7.5f);
				// Floats go out with dots whatever the device culture.
				Assert.EndsWith(";1;2.5;-7.5", queue.Single());
			});
		} finally {
			Region.instance = null;
		}
	}

	// a hint from the cfg's hint table, as the loading and combat loading screens ask for it
	static string hint(string method, params object[] levels) {
		// CfgHintDao is reached by name through reflection; its static method is invoked with the
		// levels as arguments.
		return (string) typeof(Game).Assembly.GetType("CfgHintDao").GetMethod(method).Invoke(null, levels);
	}

	[Fact]
	public void theHintsFollowTheLevelsOfEachCall() {
		CombatTests.game();
		// A first call at level 1 sets up state; the loop then checks that level 0 only ever gives
		// the first hint.
		hint("getForLoading", 1);
		// Ten calls 20 ms apart, so a pick that changes over time would show.
		for (int i = 0; i < 10; i++) {
			Assert.Equal(Language.get("hint.l1"), hint("getForLoading", 0));	// the only hint of a new player
			Thread.Sleep(20);
		}

		// The same for combat: after a call at 5, 5, calls at 1, 1 must only give the two low
		// hints.
		hint("getForCombat", 5, 5);
		string[] low = { Language.get("hint.h1"), Language.get("hint.m1") };
		for (int i = 0; i < 10; i++) {
			Assert.Contains(hint("getForCombat", 1, 1), low);
			Thread.Sleep(20);
		}
	}

	[Fact]
	public void theServerOfTheStartSceneLoadedAgainLeavesTheLiveConnectionRunning() {
		EngineHost.reset();
		// The private static flag that keeps the server threads running.
		FieldInfo running = typeof(Server).GetField("runThreads", BindingFlags.Static | BindingFlags.NonPublic);
		GameObject live = new GameObject("Server");
		live.SetActive(false);
		Server.instance = live.AddComponent<Server>();	// the kept one, its threads running
		running.SetValue(null, true);
		try {
			GameObject again = new GameObject("Server");
			again.AddComponent<Server>();	// refused: two Server instances
			Object.DestroyImmediate(again);	// the scene unloads
			// Destroying the refused instance must leave the flag of the live one set.
			Assert.True((bool) running.GetValue(null));
		} finally {
			// Restored even when an assert fails, so no other test sees running threads.
			running.SetValue(null, false);
			Server.instance = null;
		}
	}
}
