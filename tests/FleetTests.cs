// Laboratory research, hangar ships, mothership and the fleet overview, played from a new player's base that the
// test grows through the game (construction cards, the ring, missing resources and finishing bought with rubits).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class FleetTests {
	/// <summary>
	/// RING and PAY already hold the "click " verb; P, LAB, HANGAR and MS are bare paths that each
	/// caller prefixes with "click", "hold" or "show" before handing them to Session.play.
	/// </summary>
	const string RING = "click Canvas/BuildingRingPanel/Buttons/", PAY = "click Canvas/MiniModal/Panel/Box/PaySection/Actions/PayButton",
		P = "Canvas/Loaded Panels/", LAB = P + "LaboratoryPanel/", HANGAR = P + "HangarPanel/", MS = P + "MotherShipPanel/";

	// builds a structure from its card, or upgrades the selected one ("^"), buying what is missing and finishing it
	static IEnumerable<string> step(string code) {
		// The card branch taps the new structure by the card's code, so the card name must match
		// the structure's object name under Terrain/Wrapper/Buildings; that tap leaves it
		// selected, which the shared Finish from the ring needs. The "^" branch relies on a
		// selection made earlier.
		return (code == "^" ? new[] { RING + "Upgrade", "click " + P + "BuildingDetailsPanel/Actions/Upgrade/Price/Button", PAY, "wait 1" }
			: new[] { "click Canvas/Frame/LeftBottom/BuildButton", "click " + P + "BuildingCardsPanel/ScrollView/Contents/" + code, PAY, "wait 1", "tap Terrain/Wrapper/Buildings/" + code })
			.Concat(new[] { RING + "Finish", PAY, "wait 1" });
	}

	/// <summary>
	/// The client waits, accepts the terms and waits 8 s to sign in and load the base before any
	/// step runs. A step starting with "tap" is passed through unchanged so it can select a
	/// structure for a following "^"; any other code is expanded by step, and "then" is appended
	/// last.
	/// </summary>
	static string play(Session s, string[] steps, params string[] then) {
		var commands = new List<string> { "wait 2", LoadingTests.ACCEPT, "wait 8" };
		foreach (string code in steps)
			commands.AddRange(code.StartsWith("tap") ? new[] { code } : step(code));
		commands.AddRange(then);
		return s.play(commands.ToArray());
	}

	/// <summary>
	/// Selects the headquarters and upgrades it once; tests append their own cards after it, so HQ2
	/// plus "blab" becomes tap, upgrade and finish, then build and finish the laboratory.
	/// </summary>
	static readonly string[] HQ2 = { "tap Terrain/Wrapper/Buildings/bhq", "^" };

	[Fact]
	public void laboratory_researchCancelResearchAgainFinishWithRubits_theLevelAndTheShipPriceRise() {
		// "--skip-tutorial" makes the new player start past the tutorial, as in every server test
		// of this class.
		using (Session s = new Session().startServer("--skip-tutorial")) {
			string tech = "click " + LAB + "Techs/ScrollView/Contents/First Row/thunter", research = "click " + LAB + "Details/Right/Upgrade/PriceWrapper/Price/Button";
			// Research, reopen and cancel with confirmation, research again, reopen, then pay the
			// finish through Title/Doing/Button, so the log holds both the cancelled and the
			// finished research.
			string output = play(s, HQ2.Concat(new[] { "blab" }).ToArray(), RING + "Enter", tech, "show " + LAB + "Details", research, "wait 1",
				RING + "Enter", "show " + LAB + "Title", "click " + LAB + "Details/Right/Upgrading/Cancel", "show Canvas/MiniModal",
				"click Canvas/MiniModal/Panel/Box/CancelSection/Actions/Yes", "wait 1",
				RING + "Enter", tech, research, "wait 1", RING + "Enter", "click " + LAB + "Title/Doing/Button", "wait 1.5", "show " + LAB);
			Assert.Contains(LAB + "Details/Right/Upgrade/PriceWrapper/Price/Diamond/Text: 200", output);
			Assert.Contains(LAB + "Details/Left/Properties/ConstructionPrice/Value: 50", output);
			// Read just after the first research started, while its time is still counting down.
			Assert.Matches(LAB + @"Title/Doing/Time: 4m 5\ds", output);
			Assert.Contains("You get back 99% of the price.", output);
			Assert.Matches(@"<- #\d+ \d+;73;\d+;6;792;198;0\r?\n", s.serverOutput);	// STRUCTURE_CANCEL: the laboratory's refund
			// Each start of research sends its own request, and cancelling doesn't remove the
			// first one from the log, so exactly two are expected.
			Assert.Equal(2, Regex.Matches(s.serverOutput, @"<- #\d+ \d+;81;\d+;1\r?\n").Count);	// TECHNOLOGY_UPGRADE
			Assert.Matches(@"<- #\d+ \d+;74;\d+;6;3;3 on \d+", s.serverOutput);	// STRUCTURE_BUY
			// After the paid finish the hunter technology reads level 2.
			Assert.Contains(LAB + "Techs/ScrollView/Contents/First Row/thunter/Level: 2", output);
			Assert.Contains(LAB + "Details/Left/Properties/ConstructionPrice/Value: 60", output);
		}
	}

	[Fact]
	public void hangar_holdingASlotBuildsInBatchesUpToTheSpace_cancelRefunds_thePendingListIsPaid_shipsArrive() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// Each hold adds hunters to the queue; four holds reach the space of 20.
			string hold = "hold " + HANGAR + "Hangar/Slot 1/Button", bottom = "show " + HANGAR + "Bottom";
			// Four holds, then a click on the item in construction cancels one hunter, the pending
			// list is paid, and 21 s pass so ships can come out.
			string output = play(s, HQ2.Concat(new[] { "bms", "bspace", "bhangar1" }).ToArray(), RING + "Enter", hold, hold, hold, hold, bottom,
				"click " + HANGAR + "Bottom/List/Building/Item", "wait 1.5", bottom, "click " + HANGAR + "Bottom/List/ScrollView/Contents/Pending/Pay",
				PAY, "wait 21", bottom, "show " + HANGAR + "Hangar");
			// 150 diamonds pay 15 hunters; 5 more wait unpaid until the space of 20 is full
			Assert.Contains(HANGAR + "Bottom/List/ScrollView/Contents/Pending/Item/Background/Quantity: 5", output);
			// Queued hunters already count against the space, before any is built.
			Assert.Contains(HANGAR + "Bottom/Space/Current: 20", output);
			Assert.Matches(@"<- #\d+ \d+;76;\d+;0;1;1\r?\n", s.serverOutput);	// SHIPS_CANCEL
			// One lower after the cancel, because the cancelled hunter frees its place.
			Assert.Contains(HANGAR + "Bottom/Space/Current: 19", output);
			// the cancelled hunter gave its 10 diamonds back: 40 are missing for the pending 5
			Assert.Matches(new Regex(@";87;\d+;0;40;0;1 on \d+\r?\n.*;75;\d+;1;5\r?\n", RegexOptions.Singleline), s.serverOutput);	// BUY_PRICE, SHIPS_CREATE
			// Captures the quantity of every creation request for hunters, whether paid at once or
			// from the pending list.
			MatchCollection creates = Regex.Matches(s.serverOutput, @";75;\d+;1;(\d+)");	// batched
			// 15 paid plus 5 pending gives 20; the cancel is a separate request, so it doesn't
			// lower this sum.
			Assert.Equal(20, creates.Cast<Match>().Sum(m => int.Parse(m.Groups[1].Value)));
			// Fewer than 10 requests for 20 hunters proves they were sent in groups, not one per
			// ship.
			Assert.True(creates.Count < 10);
			// After 21 s one hunter is built and 18 wait in construction: 1 + 18 = 19, the space
			// left after the cancel.
			Assert.Contains(HANGAR + "Hangar/Slot 1/Quantity/Text: 1", output);
			Assert.Contains(HANGAR + "Bottom/List/Building/Item/Background/Quantity: 18", output);
			// back in the game, the queue comes from the server: the 19 hunters are built or still in the queue
			output = s.play("wait 6", "tap Terrain/Wrapper/Buildings/bhangar1", RING + "Enter", "show " + HANGAR);
			Assert.Contains(HANGAR + "Bottom/Space/Current: 19", output);
			// Sums whichever of the slot quantity and the construction quantity are printed, so
			// the check holds however many hunters finished during the new start.
			Assert.Equal(19, Regex.Matches(output, @"(Slot 1/Quantity/Text|Building/Item/Background/Quantity): (\d+)").Cast<Match>().Sum(m => int.Parse(m.Groups[2].Value)));
		}
	}

	[Fact]
	public void hangarQueue_theBatchInConstructionIsTheFirst_thePendingListIsBoughtInOrder_aCancelNamesItsItem() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// Headquarters rises to 3, then a diamond storage, a hangar upgraded once and a space
			// are built, and the hangar is tapped again so the ring opens it.
			string output = play(s, HQ2.Concat(new[] { "bsdiamond", "tap Terrain/Wrapper/Buildings/bhq", "^", "bhangar1", "^", "bspace", "tap Terrain/Wrapper/Buildings/bhangar1" }).ToArray(),
				RING + "Enter", "hold " + HANGAR + "Hangar/Slot 1/Button", "hold " + HANGAR + "Hangar/Slot 2/Button",
				"click " + HANGAR + "Bottom/List/ScrollView/Contents/Pending/Pay", PAY, "wait 1.5", "show " + HANGAR + "Bottom",
				"click " + HANGAR + "Bottom/List/ScrollView/Contents/Item", "wait 1.5");
			// nothing was left to pay with: hunters then raptors waited unpaid and are bought in that order
			Match hunters = Regex.Match(s.serverOutput, @";75;\d+;1;(\d+)\r?\n"), raptors = Regex.Match(s.serverOutput, @";75;\d+;2;(\d+)\r?\n");
			// Index is the position in the server log, so hunters (cfg 1) must be created before
			// raptors (cfg 2).
			Assert.True(hunters.Success && raptors.Success && hunters.Index < raptors.Index);
			// The first batch created is the one shown in construction; the raptors' batch is the
			// first item of the list.
			Assert.Contains(HANGAR + "Bottom/List/Building/Item/Background/Quantity: " + hunters.Groups[1].Value, output);
			Assert.Contains(HANGAR + "Bottom/List/ScrollView/Contents/Item/Background/Quantity: " + raptors.Groups[1].Value, output);
			Assert.Matches(@";76;\d+;1;2;1\r?\n", s.serverOutput);	// SHIPS_CANCEL of the second item, a raptor
		}
	}

	[Fact]
	public void motherShip_upgradeAComponent_trainAndCollect_buyAnAbility() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// Build and upgrade the mothership, upgrade its laser component and pay the finish,
			// then train with the missing diamonds bought, finish with rubits, collect, and buy
			// one rage ability.
			string output = play(s, new[] { "bms", "^" }, RING + "Enter", "click " + MS + "MotherShip/Dots/mlaser", "wait 1",
				"click " + MS + "Right/Panel/Details/Upgrade/Price/Button", "wait 1", RING + "Enter", "show " + MS + "Podium",
				"click " + MS + "Title/Doing/Button", "wait 1.5", "show " + MS + "Right", "click " + MS + "Close", RING + "Train",
				"click " + MS + "Right/Panel/Train/Train/Price/Button", "show Canvas/MiniModal", PAY, "wait 1", RING + "Finish", PAY, "wait 1",
				RING + "Train", "show " + MS + "Right", "click " + MS + "Left/Abilities/rage", "click " + MS + "Left/Section/Panel/Buy Section/Actions/B1",
				"wait 1", "show " + MS + "Left");
			Assert.Matches(@";82;\d+;1\r?\n", s.serverOutput);	// MS_COMPONENT_UPGRADE
			Assert.Contains(MS + "Podium/Text: Working", output);
			Assert.Contains(MS + "Right/Panel/Details/Level/Text: 1", output);
			Assert.Contains(MS + "Right/Panel/Details/Component/Wrapper/Value: 43", output);
			Assert.Contains("Canvas/MiniModal/Panel/Box/Price/Diamond/Text: 50", output);	// training costs 400 of the 350 left
			// Singleline again: buying the 50 missing diamonds must come before the training
			// request.
			Assert.Matches(new Regex(@";87;\d+;0;50;0;1 on \d+\r?\n.*;83;\d+\r?\n", RegexOptions.Singleline), s.serverOutput);	// BUY_PRICE, MOTHER_TRAINING
			Assert.Matches(@";79;\d+;20\r?\n", s.serverOutput);	// COLLECT_TRAINING after the paid finish
			// After collecting the 20 XP of the training, the panel shows them out of 30.
			Assert.Contains("<b>20</b> of <b>30</b> XP", output);
			Assert.Matches(@";84;\d+;2;1;10 on \d+\r?\n", s.serverOutput);	// MS_BUY_ABILITY
			Assert.Contains(MS + "Left/Abilities/rage/Quantity/Text: 8", output);
		}
	}

	[Fact]
	public void motherShip_theTimeAbilityCountsDownOnItsOwnButton() {
		// The drones row as it appears in the mothership level table, newline included.
		const string DRONES = "drones,4,10,4,1,120\n";
		// Only the table starting with "code,msLevel" is changed: the row is cut out and appended
		// at the end; the other tables are returned unchanged. The Replace only works if the row
		// text matches exactly.
		string cfg = Session.copyCfg(Session.temp("cfg"), t => t.StartsWith("code,msLevel") ? t.Replace(DRONES, "") + DRONES : t);	// the time ability listed last
		using (Session s = new Session().startServer("--skip-tutorial --cfg " + cfg)) {
			s.play(CombatTests.START);
			s.editPlayer(1, p => {
				// Adds a level-1 structure of cfg 3 at tile 4.5, 2.5 to player 1's saved base.
				p.Element("buildings").Add(new XElement("Bld", new XElement("cfgId", 3), new XElement("level", 1), new XElement("x", 4.5), new XElement("y", 2.5)));
				p.Element("msAbilities").Elements().Last().Value = "10800";	// three hours of drones, bought now
				p.Element("msAbilityBought").Value = Session.now.ToString();
			});
			// The 3 s inside the panel let the ability's countdown run before it is printed.
			string output = s.play("wait 7", "tap Terrain/Wrapper/Buildings/bms", RING + "Enter", "wait 3", "show " + MS + "Left/Abilities");
			Assert.Contains(MS + "Left/Abilities/rage/Quantity/Text: 0", output);
			// 10800 s less the seconds since the purchase is just under three hours and shows as
			// "2h".
			Assert.Contains(MS + "Left/Abilities/drones/Quantity/Text: 2h", output);
		}
	}

	// in this process: a price for several ships, the mothership's bonus on a comma decimal device and its saved state
	[Fact]
	public void aPriceForSeveralShipsHoldsTheirRubits_theMothershipsBonusReadsTheCfgOnACommaDecimalDevice_itsStateHoldsNoBoughtTime() {
		// prod(3) multiplies each field: 50 × 3 = 150 metal, and the fourth argument 2 × 3 = 6
		// rubits.
		GameResources price = new GameResources(50, 10, 0, 2).prod(3);
		Assert.Equal(150, price.metal);
		Assert.Equal(6, price.rubits);

		CombatTests.game();
		// A mothership built from a loading row alone, with no game object passed as its first
		// argument.
		MotherShip ms = new MotherShip(null, new LoadingData.MotherShip("1;4;1;0;MotherShip;2;0;0;0@0@0;0@0;0".Split(';')));
		Assert.EndsWith(";~0", ms.getActionString());	// no ability of time bought
		// Two levels of 2 % give 1 + 2 × 0.02 = 1.04, compared to 3 decimals; the cfg values must
		// parse with a dot even under a comma culture.
		Session.onCommaDecimalDevice(() => Assert.Equal(1.04f, ms.getBonus(), 3));	// 2 levels of 2 %
	}

	// in this process: a hangar's queue of hunters then raptors, saved as its action string, reads back item by item
	[Fact]
	public void aHangarsQueueSavedReadsBackItemByItem() {
		CombatTests.game();
		// Sets the region's private technologies to three levels of 1 through reflection.
		SocialTests.set(new UnityEngine.GameObject("Region").AddComponent<Region>(), "technologies", new List<int> { 1, 1, 1 });
		Building hangar = new UnityEngine.GameObject("bhangar1").AddComponent<Building>();
		SocialTests.set(hangar, "cfgId", CfgBuilding.FK_BUILDING_HANGAR_M);
		hangar.working = new WorkingHangar(1, 3);
		((WorkingHangar) hangar.working).addUnit(2, 2);
		// The action string is split on '@' just as the loading code receives a saved hangar.
		LoadingData.Building loaded = new LoadingData.Building(hangar.getActionString().Split('@'));
		Assert.Equal(new[] { "1@3", "2@2" }, loaded.workingList.Select(w => w.cfgId + "@" + w.level));
	}

	[Fact]
	public void fleet_showsShipsSpaceMotherShipAndAttackPrice_finishesTheHangarsPayingOnce() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// Two holds on the hunter slot, then the attack button opens the fleet panel before
			// and after paying the hangar's finish.
			string hold = "hold " + HANGAR + "Hangar/Slot 1/Button", fleet = "show " + P + "FleetPanel";
			string output = play(s, HQ2.Concat(new[] { "bspace", "bhangar1" }).ToArray(), RING + "Enter", hold, hold, "click " + HANGAR + "Close", "wait 1",
				"show Canvas/FrameTop", "click Canvas/Frame/RightBottom/AttackButton", fleet, "click " + P + "FleetPanel/Title/Doing/Button", "wait 1.5", fleet,
				"click " + P + "FleetPanel/Close", "show Canvas/FrameTop");
			// The number of hunters in construction, read from the fleet panel; NotEmpty fails the
			// test if the line wasn't printed.
			string n = Regex.Match(output, @"hunter/Building/Quantity: (\d+)").Groups[1].Value;
			Assert.NotEmpty(n);
			Assert.Contains(P + "FleetPanel/Space/Current: " + n, output);
			Assert.Contains(P + "FleetPanel/Bottom/Attack/Price/Text: 400", output);
			Assert.Contains(P + "FleetPanel/Bottom/MotherShip/Image/Text: MotherShip", output);
			Assert.Contains(P + "FleetPanel/Ships/First Row/hunter/Quantity/Text: " + n, output);
			// The finish price shown on the fleet panel's button.
			int price = int.Parse(Regex.Match(output, @"FleetPanel/Title/Doing/Button/Text: (\d+)").Groups[1].Value);
			int[] rubits = Regex.Matches(output, @"Rubits/Number: (\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
			// The first rubits count is from before paying and the last from after closing the
			// panel: exactly one price was paid.
			Assert.Equal(rubits[0] - price, rubits[rubits.Length - 1]);
			// The request carries the price twice and, after "on", the rubits held before paying.
			Assert.Matches(@";74;\d+;7;" + price + ";" + price + " on " + rubits[0], s.serverOutput);	// one STRUCTURE_BUY for the one hangar working
		}
	}
}
