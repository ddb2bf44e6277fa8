// The base's construction jobs: build, upgrade, cancel and finish structures, pay what is missing, clean debris,
// upgrade shields.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// Drives a Session through the base's construction jobs: building from cards, upgrades refused by
/// requirements, cancellations with partial refunds, finishing with rubits, paying missing
/// resources and drones, cleaning debris, and shield and generator upgrades. Each test edits the
/// server's record of player 1 where it needs more than a new player has. It plays a script of
/// clicks, taps and waits, then asserts on the shown UI text and on how many times a request
/// pattern was sent. The last test calls the finish price and cancel percentage directly with
/// worked numbers.
/// </summary>
public class ConstructionTests {
	const string R = "Canvas/BuildingRingPanel/", B = "Canvas/Loaded Panels/BuildingDetailsPanel/", D = "Canvas/Loaded Panels/DefenseDetailsPanel/",
		S = "Canvas/Loaded Panels/ShieldDetailsPanel/", M = "Canvas/MiniModal/Panel/Box/", CARD = "click Canvas/Loaded Panels/BuildingCardsPanel/ScrollView/Contents/",
		BUILD = "click Canvas/Frame/LeftBottom/BuildButton", PAY = "click " + M + "PaySection/Actions/PayButton", SIDE = "click Terrain/Gate/Canvas",
		UPGRADE = "Actions/Upgrade/Price/Button", BLD = "tap Terrain/Wrapper/Buildings/", DEF = "tap Terrain/Wrapper/Defenses/",
		START = "wait 2\n" + LoadingTests.ACCEPT + "\nwait 8";

	// a new player past the tutorial
	static Session newPlayer() {
		return new Session().startServer("--skip-tutorial");
	}

	// a player who has played once and whose base, as the server keeps it, is changed
	static Session player(Action<XElement> edit) {
		// Playing START first creates the server's record that edit then changes; the later plays
		// begin with "wait 7".
		Session s = newPlayer();
		s.play(START);
		s.editPlayer(1, edit);
		return s;
	}

	[Fact]
	public void theCardsBuildABuildingAndADefenseThatFinishInTimeAndStayAfterAReload() {
		using (Session s = player(Session.hq3)) {
			// Taps on defenses and defense cards follow SIDE, which switches to the other part of
			// the base.
			string output = s.play("wait 7", BUILD, CARD + "bms", SIDE, BUILD, CARD + "dnyx", "wait 2", "show Canvas/FrameTop",
				"wait 30", "show Canvas/FrameTop", "show Canvas/NotificationManager");
			Assert.Equal(1, s.sent(@"70;6;3;[-\d.]+;[-\d.]+"));
			Assert.Equal(1, s.sent(@"70;102;2;[-\d.]+;[-\d.]+"));
			// The robot counter must show 0 while both jobs run and 2 once both have finished.
			Assert.Matches("(?s)Metal/Number: 3,500.*Diamond/Number: 850.*Robots/Available: 0.*Robots/Available: 2", output);
			Assert.Contains("Mothership finished!", output);
			Assert.Contains("Nyx finished!", output);
			// This second play looks both structures up again by tapping them; each ring must show
			// level 1.
			output = s.play("wait 7", BLD + "bms", "show " + R + "Labels", SIDE, "wait 1", DEF + "dnyx", "show " + R + "Labels");
			Assert.Matches(@"(?s)Labels/Name: Mothership\s+\S+Labels/Level/Text: 1.*Labels/Name: Nyx\s+\S+Labels/Level/Text: 1", output);
		}
	}

	[Fact]
	public void detailsShowBothTabsAndUpgrade_anUnmetRequirementRefuses() {
		using (Session s = newPlayer()) {
			// The metal mine's upgrade is refused for its requirement. The headquarters' upgrade
			// is accepted.
			string output = s.play(START, BLD + "bmetal", "click " + R + "Buttons/Upgrade", "show " + B + "Actions", "click " + B + UPGRADE, "click " + B + "Close",
				BLD + "bhq", "click " + R + "Buttons/Info", "show " + B + "Tabs", "click " + B + "Tabs/Tabs/Upgrade", "show " + B + "Tabs",
				"click " + B + UPGRADE, "wait 2", "show Canvas/FrameTop");
			Assert.Contains("Actions/Requirements/Requirement/Level/Text: 2", output);	// a second metal mine level needs the headquarters' level 2
			Assert.Contains("Details/Capacity/Capacities/Diamond/Value: 1,250", output);
			Assert.Contains("Upgrade/Details/Experience/Value: 3", output);
			Assert.Contains("Upgrade/Details/Time/Value: 2m 00s", output);
			// The request counted by "71" appears only once in total, and that one is the
			// headquarters' ("71;1"), so the refused upgrade sent nothing.
			Assert.Equal(1, s.sent("71"));
			Assert.Equal(1, s.sent("71;1"));
			Assert.Matches("(?s)Metal/Number: 3,500.*Robots/Available: 1", output);
		}
	}

	[Fact]
	public void cancellingAnUpgradeRefundsItsShare_cancellingANewStructureRemovesIt() {
		using (Session s = newPlayer()) {
			string output = s.play(START, BLD + "bhq", "click " + R + "Buttons/Upgrade", "click " + B + UPGRADE, "wait 2", "click " + R + "Buttons/Info",
				"click " + B + "Actions/Upgrading/Cancel", "show " + M, "click " + M + "CancelSection/Actions/Yes", "wait 2", "show Canvas/FrameTop/Right/Resources/Metal",
				BUILD, CARD + "bms", "wait 1", BLD + "bms", "click " + R + "Buttons/Info", "show Terrain", "click " + B + "Actions/Upgrading/Cancel",
				"click " + M + "CancelSection/Actions/Yes", "wait 1", "show Terrain", "show Canvas/FrameTop/Robots", "show Canvas/NotificationManager");
			int percent = int.Parse(Regex.Match(output, @"Headquarters\? You get back (\d+)% of the price").Groups[1].Value);
			// The refund is integer arithmetic on the percent shown. For example, at 95 % it is
			// 1500 × 95 / 100 = 1425 metal and 500 × 95 / 100 = 475 diamond.
			int metal = 1500 * percent / 100, diamond = 500 * percent / 100;
			Assert.InRange(percent, 90, 99);
			Assert.Contains(string.Format(CultureInfo.InvariantCulture, "Box/Price/Metal/Text: {0:N0}\n", metal), output);
			Assert.Equal(1, s.sent("73;1;" + metal + ";" + diamond + ";0"));
			Assert.Contains(string.Format(CultureInfo.InvariantCulture, "Metal/Number: {0:N0}\n", 3500 + metal), output);
			Assert.Equal(1, s.sent(@"73;6;4\d\d;9\d;0"));
			// goProgress must appear in the first Terrain dump and be gone from the second, after
			// the new mothership was cancelled.
			Assert.Single(Regex.Matches(output, "Buildings/bms/goProgress"));
			Assert.Contains("Construction of Mothership canceled.", output);
			Assert.Contains("Robots/Available: 2", output);
		}
	}

	[Fact]
	public void finishNowPaysRubitsFromTheTitle_withoutRubitsThePayButtonIsOffAndTheShopOpens() {
		// One rubit is enough for exactly one finish.
		using (Session s = player(p => p.Element("rubits").Value = "1")) {
			string output = s.play("wait 7", BLD + "bhq", "click " + R + "Buttons/Upgrade", "click " + B + UPGRADE, "wait 1", "click " + R + "Buttons/Info",
				"show " + B + "Title", "click " + B + "Title/Doing/Button", "wait 1", "show " + B + "Title", "click " + B + "Close",
				BLD + "bmetal", "click " + R + "Buttons/Upgrade", "click " + B + UPGRADE, "wait 1", "click " + R + "Buttons/Finish", "show " + M, PAY,
				"click " + M + "PaySection/Actions/StoreButton", "show Canvas/Loaded Panels/RubitsPanel/Title", "click Canvas/Loaded Panels/RubitsPanel/Close",
				BLD + "bmetal", "click " + R + "Buttons/Info", "click " + B + "Title/Doing/Button", "show " + M);
			Assert.Contains("Title/Doing/Button/Text: 1", output);
			// The headquarters' finish spends the only rubit ("1 on 1"). The metal mine's finish
			// afterwards finds none.
			Assert.Equal(1, s.sent("74;1;1;1 on 1"));
			Assert.Contains(B + "Title/Level/Text: 2", output);
			Assert.Contains("WarningMessage: <size=14>You do not have enough rubits.</size>", output);
			// With no rubits the pay button does not take the click, and the only "74" request
			// sent is the headquarters' finish.
			Assert.Contains("nothing at " + M + "PaySection/Actions/PayButton took it", output);
			Assert.Equal(1, s.sent("74"));
			Assert.Contains("RubitsPanel/Title/Text: Rubits", output);
			Assert.Contains(M + "Title: Not enough rubits", output);
		}
	}

	[Fact]
	public void missingResourcesAndDronesArePaidWithRubitsAndTheActionGoesOn() {
		using (Session s = player(p => p.Element("metal").Value = "100")) {
			// With 100 metal, three builds in a row each come up short and are paid with rubits.
			string output = s.play("wait 7", BUILD, CARD + "bdiamond", "show " + M, PAY, "wait 1", BUILD, CARD + "bmetal", PAY, BUILD, CARD + "bms", "show " + M,
				PAY, "wait 2", "show Canvas/FrameTop/Right/Rubits");
			Assert.Contains("Box/Title: Missing resources\n", output);
			Assert.Contains("Box/Price/Metal/Text: 150", output);
			Assert.Equal(1, s.sent("87;150;0;0;1 on 100"));
			Assert.Equal(1, s.sent(@"70;6;5;[-\d.]+;[-\d.]+"));
			// The rubits go from 100 to 99, 98, 95 and then 94. The costs are 1, 1 and 3 for
			// missing metal, and 1 for finishing the construction that holds the drone.
			Assert.Equal(1, s.sent("87;150;0;0;1 on 99"));
			Assert.Contains("Box/Title: Missing resources and drones", output);
			Assert.Contains("PayButton/Price: 4", output);	// 500 metal: 3 rubits, the next construction's finish: 1
			Assert.Equal(1, s.sent("87;500;0;0;3 on 98"));
			Assert.Equal(1, s.sent("74;6;1;1 on 95"));
			Assert.Equal(1, s.sent(@"70;8;3;[-\d.]+;[-\d.]+"));
			Assert.Contains("Rubits/Number: 94", output);
		}
	}

	[Fact]
	public void cleaningADebrisTakesADroneAndCanBeCancelled_finishedItGivesItsRubits() {
		using (Session s = player(Session.hq3)) {
			// The crater's removal is started, cancelled, started again and finished with rubits.
			// That is why its start request is counted twice.
			string output = s.play("wait 7", SIDE, "wait 1", DEF + "dcrater", "show " + R, "click " + R + "Buttons/Remove", "wait 1", "show Canvas/FrameTop/Robots",
				"click " + R + "Buttons/Cancel", "wait 1", "show Canvas/FrameTop/Robots", "click " + R + "Buttons/Remove", "click " + R + "Buttons/Finish", "show " + M,
				PAY, "wait 2", "show Canvas/FrameTop/Right/Rubits", "show Canvas/NotificationManager");
			Assert.Contains("Buttons/Remove/Time/Text: 2m 00s", output);
			Assert.Equal(2, s.sent("71;205"));
			Assert.Matches("(?s)Robots/Available: 1.*Robots/Available: 2", output);
			Assert.Equal(1, s.sent("73;205;0;0;0"));
			Assert.Contains("Box/Title: Finish cleaning", output);
			Assert.Equal(1, s.sent("74;205;1;1 on 100"));
			// 109 = 100 - 1 for the finish + 10 rubits found in the crater.
			Assert.Contains("Rubits/Number: 109", output);
			Assert.Contains("Crater removed. You found 10 rubits!", output);
		}
	}

	[Fact]
	public void aShieldUpgradesUntilItNeedsAHigherGenerator_theGeneratorUpgrades() {
		// A headquarters at level 3 and 3000 diamond leave only the requirements to stop the
		// upgrades. The added Nyx supplies the shield that is upgraded.
		using (Session s = player(p => {
			Session.hq3(p);
			p.Element("diamond").Value = "3000";
			p.Element("defenses").Add(new XElement("Def", new XElement("cfgId", 2), new XElement("level", 1), new XElement("x", 3), new XElement("y", 0)));	// a nyx
		})) {
			string output = s.play("wait 7", SIDE, "wait 1", DEF + "dnyx", "click " + R + "Buttons/Upgrade", "show " + D + "Actions", "click " + D + UPGRADE,
				"click " + D + "Close", "click " + R + "Buttons/Shield", "click " + S + UPGRADE, "wait 1", "click " + S + UPGRADE, "wait 1", "show " + S,
				"click " + S + UPGRADE, "click " + S + "Actions/Requirements/Requirement/Structure", "show " + D + "Title", "click " + D + UPGRADE, "wait 1");
			// The Nyx's upgrade is refused, so no "71;102" request goes out. The shield upgrades
			// twice, and its third upgrade asks for generator level 2.
			Assert.Contains(D + "Actions/Requirements/Requirement/Level/Text: 4", output);	// a nyx level 2 needs the headquarters' level 4
			Assert.Equal(0, s.sent("71;102"));
			Assert.Equal(2, s.sent("85;102"));
			Assert.Contains("Shield/Details/Experience/Label: Experience", output);
			Assert.Contains("Value Wrapper/Value: 300", output);
			// Clicking the shield's requirement opens the generator's details, where the upgrade
			// sends "71;101".
			Assert.Contains(S + "Actions/Requirements/Requirement/Level/Text: 2", output);
			Assert.Contains(D + "Title/Text: Shield Generator", output);
			Assert.Equal(1, s.sent("71;101"));
		}
	}

	[Fact]
	public void theFinishPriceIsOneRubitUpToTwoMinutesLeftThenGrowsWithTheTimeLeft_aCancelRefundsTheWholePercentsLeft() {
		// Up to 120 seconds left the price is 1 rubit; 600 seconds left cost 5.
		Assert.Equal(1, Rubits.getPrice(600, 120));
		Assert.Equal(5, Rubits.getPrice(600, 600));
		Building building = new UnityEngine.GameObject("b").AddComponent<Building>();
		SocialTests.set(building, "upgradeLeft", 27);
		SocialTests.set(building, "upgradeDuration", 30);
		// The fraction left, 27 / 30 = 0.9, is the whole cancel percentage.
		Assert.Equal(0.9f, building.getCancelPercentage(0));	// 27 s of 30 left
	}
}
