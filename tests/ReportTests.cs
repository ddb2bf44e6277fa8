// Train zones, the daily target, the attack on one's own base, the reports of the fights and the revenge.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ReportTests {
	/// <summary>
	/// FIGHT holds several commands separated by newlines, passed as one argument: it selects the
	/// first ship, holds on the map to send them, waits 10 s and leaves the fight.
	/// </summary>
	const string FLEET = CombatTests.FLEET, ZONES = "click Canvas/Loaded Panels/FleetPanel/Bottom/Train Zone/Button",
		TZ = "Canvas/Loaded Panels/TrainZonePanel/", REPORTS = "click Canvas/Loaded Panels/FleetPanel/Bottom/Reports",
		REP = "Canvas/Loaded Panels/ReportsPanel/", DEFENSE = REP + "Tabs/Contents/Tab 2/ScrollView/List/CombatReport(Clone)/",
		RESULT = CombatTests.RESULT, FIGHT = "click Canvas/Skills/Ship1\nhold Map/Ships\nwait 10\nclick Canvas/Exit\nwait 3";

	// what the nth "show" printed
	static string screen(string output, int n) {
		// Each "> show" line is followed by its printed lines, indented by two spaces; group 1
		// holds those lines. n starts at 0, and the indexer throws if fewer were printed.
		return Regex.Matches(output, @"> show .*\n((?:  .*\n)*)")[n].Groups[1].Value;
	}

	static string damage(string output) {
		// The fight's damage with its percent sign, or an empty string if no damage was printed.
		return Regex.Match(output, @"Top/Damage: (\d+%)").Groups[1].Value;
	}

	[Fact]
	public void theTrainZonesShowTheirLoot_anUnlockedZoneIsFought_aLockedOneCannotBeAttacked() {
		using (Session s = CombatTests.veteran()) {
			// Target 1 is shown first; Target 2 is selected and the attack click does nothing;
			// Target 1 is selected, fought, and the list is shown again.
			string output = s.play("wait 7", FLEET, ZONES, "wait 2", "show " + TZ + "Bottom", "click " + TZ + "ScrollView/List/Target 2/Button",
				"show " + TZ + "Bottom", "click " + TZ + "Bottom/Selected/Attack Button", "click " + TZ + "ScrollView/List/Target 1/Button",
				"click " + TZ + "Bottom/Selected/Attack Button", "wait 7", "show Canvas/Resources", FIGHT, "show " + RESULT, "click " + RESULT + "Close",
				"wait 8", FLEET, ZONES, "wait 2", "show " + TZ + "ScrollView");
			Assert.Matches(@"Values/Metal: 400\n.*Values/Diamond: 250\n.*Attack Button/Text: Attack", screen(output, 0));
			Assert.Contains("Values/Metal: 800", screen(output, 1));
			Assert.DoesNotContain("Attack Button", screen(output, 1));
			// sent counts requests with this prefix: one attack on zone 1 and none on the locked
			// zone 2.
			Assert.Equal(1, s.sent("34;1"));
			Assert.Equal(0, s.sent("34;2"));
			Assert.Contains("Canvas/Resources/Metal/Text: 400", output);
			// A train zone fight shows no medals.
			Assert.DoesNotContain("Medals/Value", output);
			// Screen 4 is the zone list after the fight; FIGHT itself prints nothing, so screens 2
			// and 3 are the resources and the result.
			Assert.Contains("Target 1/Status: " + damage(output), screen(output, 4));
		}
	}

	[Fact]
	public void theDailyTargetAndTheOwnBaseAreAttackedFromTheTrainZones_theDailyDamageShowsWithItsTimeLeft() {
		using (Session s = CombatTests.veteran()) {
			// Screens in order: the top wrapper, the daily target fight, its result, the top
			// wrapper again, the own-base fight, and the top bar.
			string output = s.play("wait 7", FLEET, ZONES, "wait 2", "show " + TZ + "Top Wrapper", "click " + TZ + "Top Wrapper/Daily Target/Button",
				"wait 7", "show Canvas", FIGHT, "show " + RESULT, "click " + RESULT + "Close", "wait 10", FLEET, ZONES, "wait 4", "show " + TZ + "Top Wrapper",
				"click " + TZ + "Top Wrapper/Own Region/Button", "wait 7", "show Canvas", "click Canvas/Exit", "wait 8", "show Canvas/FrameTop");
			Assert.Contains("Own Region/Title: Test your | own base", screen(output, 0));
			Assert.DoesNotContain("Time", screen(output, 0));
			Assert.Matches(@"Resources/Metal/Text: 1,800\n.*Resources/Diamond/Text: 1,200", screen(output, 1));	// 600 and 400 by headquarters level
			Assert.DoesNotContain("Target/Name", screen(output, 1));
			Assert.Equal(1, s.sent("33"));
			Assert.Contains("Daily Target/Text Wrapper/Title: Daily target", screen(output, 3));
			Assert.Equal(1, s.sent("32"));
			// Attacking one's own base brings no loot.
			Assert.Contains("Canvas/Resources/Metal/Text: 0", screen(output, 4));
			// Rubits stay at 100 after the own-base attack.
			Assert.Contains("Canvas/FrameTop/Right/Rubits/Number: 100", screen(output, 5));
		}
	}

	// two players past the tutorial with headquarters level 3; the second (client data b), with 10 hunters, attacks
	// the first (the only base to find); what the attacker saw
	static string rivals(Session s, string b) {
		s.startServer("--skip-tutorial");
		s.play(CombatTests.START);
		s.playAs(b, CombatTests.START);
		s.editPlayer(1, Session.hq3);
		s.editPlayer(2, p => {
			Session.hq3(p);
			// The first ship element becomes 10 hunters for the attacker.
			p.Element("ships").Elements().First().Value = "10";
		});
		// Returns only the attacker's output; the defender's reports are read later through
		// Session.play.
		return s.playAs(b, "wait 7", FLEET, CombatTests.ATTACK, "wait 7", "show Canvas/Target", FIGHT, "show " + RESULT, "click " + RESULT + "Close", "wait 8");
	}

	[Fact]
	public void bothSidesReportTheFightWithTheShipsSent_theDefensesTabOpensWhileNew() {
		using (Session a = new Session()) {
			string b = Session.temp("b"), fight = rivals(a, b);
			Assert.Contains("Canvas/Target/Name: Commander1", fight);
			string used = Regex.Match(fight, @"Ships/hunter/Quantity/Text: (\d+)").Groups[1].Value;
			// The expected medals and result depend on the fight's outcome: +2 for the attacker on
			// a victory, -1 on a defeat.
			bool won = fight.Contains("Result: Victory");
			string attacker = a.playAs(b, "wait 7", FLEET, REPORTS, "wait 2", "show " + REP);
			// The defender opens the reports twice: first while the defense is new, then again
			// after seeing it.
			string first = a.play("wait 7", FLEET, REPORTS, "wait 2", "show " + REP), again = a.play("wait 7", FLEET, REPORTS, "wait 2", "show " + REP);
			Assert.Matches(@"Tab 1/ScrollView/List/CombatReport\(Clone\)/Result/Text: " + (won ? "Victory" : "Defeat") + @"\n.*/Name: Commander1\n(.*\n)*"
				+ ".*/Damage: " + damage(fight) + @"\n.*/MedalsDif: " + (won ? @"\+2" : "-1") + @"\n(.*\n)*.*Ships/hunter/Quantity/Text: " + used, attacker);
			Assert.Matches(@"Tab 2/ScrollView/List/CombatReport\(Clone\)/Result/Text: " + (won ? "Defeat" : "Victory") + @"\n.*/Name: Commander2\n(.*\n)*"
				+ ".*Ships/hunter/Quantity/Text: " + used + @"\n(.*\n)*.*/Revenge/Button/Text: Revenge", first);
			Assert.Contains("Tab 1/Empty: You have not attacked anyone yet.", again);
			// Without its tab label, nothing of the defenses tab is printed once the report is no
			// longer new.
			Assert.DoesNotContain("Tab 2", screen(again, 0).Replace("Tabs/Tab 2: Defenses", ""));
		}
	}

	[Fact]
	public void revengeChecksTheAttackerThenFightsHim_aShieldedOneShowsTheError() {
		using (Session a = new Session()) {
			rivals(a, Session.temp("b"));
			a.editPlayer(2, p => p.Element("protectionEnd").Value = (Session.now + 3600).ToString());
			string shielded = a.play("wait 7", FLEET, REPORTS, "wait 2", "click " + DEFENSE + "Revenge/Button", "wait 1", "show " + REP + "CheckRevenge");
			Assert.Contains("CheckRevenge/Text: Commander2 cannot be attacked right now.", shielded);
			a.editPlayer(2, p => p.Element("protectionEnd").Value = "0");
			string output = a.play("wait 7", FLEET, REPORTS, "click " + REP + "Tabs/Tabs/Tab 2", "wait 2", "click " + DEFENSE + "Revenge/Button", "wait 1", "show Game/Canvas/Loading",
				"wait 7", "show Canvas/Target");
			// Two revenge checks, the shielded one and the one that passes; then one attack
			// request.
			Assert.Equal(2, a.sent("59;2"));
			Assert.Equal(1, a.sent("31;1;2"));
			Assert.Contains("Game/Canvas/Loading/txInfo: Loading target...", output);
			Assert.Contains("Canvas/Target/Name: Commander2", output);
		}
	}

	[Fact]
	public void aZoneUnlocksWhenThePreviousHasHalfItsLifeDestroyed() {
		using (Session s = CombatTests.veteran()) {
			s.editPlayer(1, p => {
				// Zone 1 lost 60 % of its life and zone 2 30 %, below half.
				p.Element("trainZoneDamage").Elements().First().Value = "0.6";
				p.Element("trainZoneDamage").Elements().ElementAt(1).Value = "0.3";
				p.Element("currentTrainZone").Value = "1";	// zones won
			});
			string output = s.play("wait 7", FLEET, ZONES, "wait 2", "show " + TZ, "click " + TZ + "ScrollView/List/Target 3/Button", "show " + TZ + "Bottom",
				"click " + TZ + "Bottom/Selected/Attack Button");
			// Screen 0 is the whole panel: zone 2 is reachable, zone 3 stays locked.
			Assert.Matches(@"Target 1/Status: 60%\n.*Target 2/Status: 30%\n", screen(output, 0));
			Assert.Matches(@"Values/Metal: 800\n(.*\n)*.*Attack Button/Text: Attack\n(.*\n)*.*General/Text: 1 / 10", screen(output, 0));
			Assert.Contains("Values/Metal: 1,200", screen(output, 1));
			Assert.DoesNotContain("Attack Button", screen(output, 1));
			// Zone 3 got no attack request since zone 2 lost less than half its life.
			Assert.Equal(0, s.sent("34;3"));
		}
	}

	// a report as the server's fields give it: id, isAttacker, loot, withZion, userId, name, alliance, medals, damage,
	// attacker's medals, seconds, isNew, isRevenge, revenged, canRevenge
	static Transform report(bool isAttacker, string name, float damage, bool isRevenge, bool revenged, bool canRevenge) {
		// Built from the prefab with fixed values: loot 1000, 500 and 20 with no zion, medals 7,
		// attacker's medals 300, 0 s and new.
		Transform t = ((GameObject) Object.Instantiate(Resources.Load("Prefabs/CombatReport"))).transform;
		t.GetComponent<CombatReport>().init(1, isAttacker, new GameResources(1000, 500, 20), false, 2, name, "", 7, damage, 300, 0, true,
			isRevenge, revenged, canRevenge);
		return t;
	}

	static string text(Transform t, string path) {
		// Returns null for a hidden text, so the asserts can tell hidden from empty.
		return t.Find(path).gameObject.activeInHierarchy ? t.Find(path).GetComponent<Text>().text : null;
	}

	[Fact]
	public void aReportsResultLootAndRevengeFollowItsSide() {
		CombatTests.game();
		Transform won = report(true, "Rival", 0.5f, false, false, true), lost = report(false, "Rival", 0.5f, false, false, true),
			held = report(false, "BOT", 0.49f, false, true, false), revenge = report(true, "Rival", 0.2f, true, false, false);
		Assert.Equal(new[] { "Victory", "+2", "1,100", "550", "7" },
			new[] { text(won, "Result/Text"), text(won, "MedalsDif"), text(won, "Loot/Metal/Text"), text(won, "Loot/Diamond/Text"), text(won, "Medals/Text") });
		Assert.Null(text(won, "Revenge/Button/Text"));
		Assert.Null(text(won, "Loot/Zion/Text"));
		Assert.Equal(new[] { "Defeat", "-1", "1,000", "Revenge" },
			new[] { text(lost, "Result/Text"), text(lost, "MedalsDif"), text(lost, "Loot/Metal/Text"), text(lost, "Revenge/Button/Text") });
		Assert.True(lost.Find("Revenge/Button").GetComponent<Button>().enabled);
		Assert.Equal("Victory", text(held, "Result/Text"));
		// A BOT report shows no medals.
		Assert.Null(text(held, "Medals/Text"));
		Assert.False(held.Find("Revenge/Button").GetComponent<Button>().enabled);
		// A revenge with 0.2 damage is a defeat and shows that revenge was taken.
		Assert.Equal(new[] { "Defeat", "Revenge taken" }, new[] { text(revenge, "Result/Text"), text(revenge, "Revenge/Text") });
		// The two calls set the mothership's level to 3 and the raptors' quantity to 4.
		lost.GetComponent<CombatReport>().setShip(100, 1, 3);
		lost.GetComponent<CombatReport>().setShip(2, 4, 1);
		Assert.Equal(new[] { "3", "4" }, new[] { text(lost, "MotherShip/Level/Text"), text(lost, "Ships/raptor/Quantity/Text") });
	}

	[Fact]
	public void theReportsReadTheServersDotDecimalDamageOnACommaDecimalDevice() {
		CombatTests.game();
		// The private fields that init() would fill are set through reflection, so no server is
		// needed.
		ReportController reports = new GameObject("RegionController").AddComponent<ReportController>();
		Transform panel = ((GameObject) Object.Instantiate(Resources.Load("Panels/ReportsPanel"))).transform;	// what init() gives, without a server
		SocialTests.set(reports, "tPanel", panel);
		SocialTests.set(reports, "tAttackReports", panel.Find("Tabs/Contents/Tab 1/ScrollView/List"));
		SocialTests.set(reports, "reportPrefab", Resources.Load("Prefabs/CombatReport"));
		// The report's fields are '@'-separated; damage 0.5 with a dot must read as 50 % under a
		// comma culture.
		Session.onCommaDecimalDevice(() => reports.loadAttacks("0;108;1000@500@20@1@2@Rival@@7@0.5@300@0@1@0@0@1".Split(';')));
		CombatReport report = panel.Find("Tabs/Contents/Tab 1/ScrollView/List/CombatReport(Clone)").GetComponent<CombatReport>();
		Assert.Equal(new[] { "50%", "+2" }, new[] { report.txDamage.text, report.txMedalsDif.text });
	}
}
