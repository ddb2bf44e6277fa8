// The player's base: loading, the region clock, selecting and moving structures, collecting, pause and errors.
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

public class RegionTests {
	private const string B = "Terrain/Wrapper/Buildings/";
	private const string RING = "Canvas/BuildingRingPanel/Labels/";

	// a player past the tutorial, signed in once
	private static Session player(string options = "") {
		// Options follow "--skip-tutorial"; the HUD assert makes each test start from a signed-in,
		// loaded base.
		Session s = new Session().startServer("--skip-tutorial " + options);
		Assert.Contains(LoadingTests.HUD, s.play("wait 2", LoadingTests.ACCEPT, "wait 8", "show Canvas/FrameTop"));
		return s;
	}

	private static XElement building(XElement player, int cfgId) {
		// Only the first structure of that cfg is returned, and First throws if the base has none.
		return player.Element("buildings").Elements("Bld").First(b => (int) b.Element("cfgId") == cfgId);
	}

	[Fact]
	public void theBaseLoadsWithItsStructuresResourcesRobotsAndLevel() {
		using (Session s = player()) {
			// "show" with no path prints the whole scene, top bar included.
			string output = s.play("wait 6", "show", "tap " + B + "bmetal", "show " + RING, "tap " + B + "bhq", "show " + RING);
			Assert.Contains("Canvas/FrameTop/Right/Resources/Metal/Number: 5,000", output);
			Assert.Contains("Canvas/FrameTop/Right/Resources/Diamond/Number: 1,250", output);
			Assert.Contains("Canvas/FrameTop/Experience/Level: 1", output);
			Assert.Contains("Canvas/FrameTop/Robots/Available: 2", output);
			Assert.DoesNotContain("Resources/Zion", output);	// from HQ 9
			Assert.Contains(RING + "Name: Metal Mine", output);
			Assert.Contains(RING + "Name: Headquarters", output);
		}
	}

	[Fact]
	public void theClockFinishesAnUpgradeFillsAMineAndCountsDownToTheMaintenance() {
		using (Session s = player("--maintenance-in 3600")) {
			s.editPlayer(1, p => {
				p.Element("metal").Value = "1000";
				// The upgrade of cfg 2 ends 16 s later; the 6 s and 14 s waits pass that point.
				building(p, 2).Element("upgradeEnd").Value = (Session.now + 16).ToString();
				building(p, 4).Element("productionTime").Value = (Session.now - 1000).ToString();
			});
			string output = s.play("wait 6", "tap " + B + "bdrone", "show Canvas/BuildingRingPanel", "show Canvas/Frame/Maintenance", "wait 14", "tap 3,-3", "tap " + B + "bdrone", "show Canvas/BuildingRingPanel",
				"click " + B + "bmetal/goCanvas/Collect", "wait 1", "show Canvas/FrameTop/Right/Resources/Metal");
			// Split once at the deselecting tap: part 0 holds the ring during the upgrade, part 1
			// the one after it.
			string[] rings = output.Split(new[] { "> tap 3,-3" }, 2, System.StringSplitOptions.None);
			Assert.Contains("Buttons/Finish/Label: Finish", rings[0]);	// upgrading
			// Cut before the collect click so only the second ring is searched.
			Assert.DoesNotContain("Buttons/Finish/Label", rings[1].Substring(0, rings[1].IndexOf("> click")));	// done
			Assert.Matches(@"Metal/Number: 1,4\d\d", output);	// 0.4 a second for about 1000 s
			// The 3600 s maintenance countdown, printed after a few seconds have passed.
			Assert.Matches(@"Maintenance/Text: 59m \d\ds", output);
			Assert.Matches(@"<- #1 \d+;78;\d+;3;4\d\d;", s.serverOutput);
		}
	}

	[Fact]
	public void collectingIsCappedByTheMineAndByTheStorage() {
		using (Session s = player()) {
			s.editPlayer(1, p => {
				p.Element("metal").Value = "1000";
				// 100000 s is far more than the mine holds, so the mine's cap decides: 1000 + 2880
				// = 3880.
				building(p, 4).Element("productionTime").Value = (Session.now - 100000).ToString();
			});
			string output = s.play("wait 6", "click " + B + "bmetal/goCanvas/Collect", "wait 1", "show Canvas/FrameTop/Right/Resources/Metal");
			Assert.Contains("Metal/Number: 3,880", output);	// the mine holds 2 hours: 2880
			s.editPlayer(1, p => {
				// Only 100 of the mine's 2880 fit: 7400 + 100 = 7500, the storage limit.
				p.Element("metal").Value = "7400";
				building(p, 4).Element("productionTime").Value = (Session.now - 100000).ToString();
			});
			output = s.play("wait 6", "click " + B + "bmetal/goCanvas/Collect", "wait 1", "show Canvas/FrameTop/Right/Resources/Metal");
			Assert.Contains("Metal/Number: 7,500", output);	// HQ 2500 and the metal storage 5000
		}
	}

	[Fact]
	public void eachCollectTellsTheSecondsSinceTheLastOne() {
		using (Session s = player()) {
			s.editPlayer(1, p => {
				p.Element("metal").Value = "7400";
				building(p, 4).Element("productionTime").Value = (Session.now - 100000).ToString();
			});
			const string COLLECT = "click " + B + "bmetal/goCanvas/Collect";
			// Collect, then build the mothership by its card so its metal cost frees room, then
			// collect again.
			s.play("wait 12", COLLECT, "wait 1", "click Canvas/Frame/LeftBottom/BuildButton",
				"click Canvas/Loaded Panels/BuildingCardsPanel/ScrollView/Contents/bms", "tap -12,12", "wait 3", COLLECT, "wait 1");
			// the storage had room for 100, then for the 500 that the mothership's construction paid
			int[] seconds = Regex.Matches(s.serverOutput, @";78;\d+;3;(100|500);(\d+)\r?$", RegexOptions.Multiline).Cast<Match>()
				.Select(m => int.Parse(m.Groups[2].Value)).ToArray();
			Assert.Equal(2, seconds.Length);
			// The second collect comes a few seconds after the first, well under the time since
			// loading.
			Assert.InRange(seconds[1], 2, 8);	// the seconds since the first collect, not since the base loaded
		}
	}

	[Fact]
	public void aTapSelectsAndDeselectsAndAStructureMovesOnlyToAFreePlace() {
		using (Session s = player()) {
			// Select, deselect with a tap on free ground, drag onto the headquarters (refused),
			// then drag to 2,-7.
			string output = s.play("wait 6", "tap " + B + "bmetal", "show " + RING, "tap 3,-3", "show " + RING,
				"drag " + B + "bmetal " + B + "bhq", "wait 1", "drag " + B + "bmetal 2,-7", "wait 2");
			// The name appears once: the deselected ring doesn't print it again.
			Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(output, "Name: Metal Mine").Count);
			// The drop point 2,-7 is saved as 2.5, -7.5.
			Assert.Matches(@"<- #1 \d+;72;\d+;3;2.5;-7.5", s.serverOutput);
			// The refused drag sent no move request.
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(s.serverOutput, @";72;"));
		}
	}

	[Fact]
	public void removingANewStructureMovesTheLaterItemIdsDown() {
		using (Session s = player()) {
			const string M = "Canvas/MiniModal/Panel/Box/CancelSection/Actions/Yes", CARD = "click Canvas/Loaded Panels/BuildingCardsPanel/ScrollView/Contents/";
			// Builds the mothership and then the diamond storage, cancels the mothership's
			// construction from its details, and finally moves the storage.
			s.play("wait 6", "click Canvas/Frame/LeftBottom/BuildButton", CARD + "bms", "tap -12,12", "click Canvas/Frame/LeftBottom/BuildButton", CARD + "bsdiamond",
				"tap -12,12", "wait 12",
				"tap " + B + "bms", "click Canvas/BuildingRingPanel/Buttons/Info", "click Canvas/Loaded Panels/BuildingDetailsPanel/Actions/Upgrading/Cancel",
				"click " + M, "wait 1", "drag " + B + "bsdiamond -5,-6", "wait 2");
			Assert.Matches(@"<- #1 \d+;70;\d+;7;8;", s.serverOutput);	// the diamond storage was the 7th structure
			Assert.Matches(@"<- #1 \d+;73;\d+;6;", s.serverOutput);		// the mothership, 6th, is cancelled and removed
			Assert.Matches(@"<- #1 \d+;72;\d+;6;", s.serverOutput);	// then the diamond storage moves as the 6th
		}
	}

	[Fact]
	public void pauseSavesAndResumeChecksTheConnection() {
		using (Session s = player()) {
			s.play("wait 6", "pause", "wait 1", "resume", "wait 2");
			Assert.Matches(@"<- #1 \d+;2\r?\n", s.serverOutput);
			Assert.Matches(@"<- #1 \d+;92;\d+", s.serverOutput);
		}
	}

	[Fact]
	public void anExceptionShowsTheErrorScreenAndRetryReturnsToLoading_aLostConnectionShowsTheInternetMessage() {
		using (Session s = player()) {
			// the base as the server keeps it holds a structure that this client's cfg tables don't know
			s.editPlayer(1, p => p.Element("buildings").Add(new XElement("Bld", new XElement("cfgId", 99), new XElement("level", 1))));
			string output = s.play("wait 8", "show Game/Canvas/Exception", "click Game/Canvas/Exception/Box/Button", "wait 8", "show Game/Canvas/Exception");
			Assert.Contains("Game/Canvas/Exception/Box/Text: Something went wrong. The game will restart.", output);
			// The error screen reports the exception's type to the server.
			Assert.Matches(@"<- #1 \d+;5;Message: \w+Exception", s.serverOutput);
			// Three sign-in requests, as the existing comment lists; the Retry reload repeats the
			// same failure.
			Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(s.serverOutput, @"<- \d+;4;").Count);	// signed in, loaded, loaded again by Retry
			// Removes the unknown structure so the next start loads normally.
			s.editPlayer(1, p => p.Element("buildings").Elements().Last().Remove());

			// "@stopServer" stops the server mid-script so the client loses its connection.
			output = s.play("wait 6", "show Canvas/FrameTop", "@stopServer", "wait 20", "show Game/Canvas/Exception");
			Assert.Contains("Game/Canvas/Exception/Box/Text: No internet connection", output);
		}
	}

	// a pulse with no count of steps, as the ring or a card could call attention, until the code finishes it
	[Fact]
	public void aPulseWithoutStepsGoesOnUntilItIsFinished() {
		// A fresh engine so the animation manager and the card are the only objects.
		EngineHost.reset();
		new GameObject("AnimationManager").AddComponent<AnimationManager>();
		GameObject card = new GameObject("Card");
		UIAnimation pulse = AnimationManager.addScaleUpDown(card, 0.2f, 0, 1.2f);
		// Runs half a second of engine time; the pulse stays active because it has no count of
		// steps.
		EngineHost.run(0.5f);
		Assert.True(pulse.isActive());
		pulse.finish();
		Assert.False(pulse.isActive());
		// finish leaves the card at its normal scale.
		Assert.Equal(Vector3.one, card.transform.localScale);
	}
}
