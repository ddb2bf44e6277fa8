// Combat: find a target, deploy ships, boosts and the mothership, fight, see the result, return; and the rules the
// battle rests on, played in this process on the combat scene of the host's table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays combat in two ways. End to end, a Session's player searches for a target, deploys ships, a
/// boost and the mothership, then reads the result panel and the record the server received. In
/// this process, game() and fight() load the combat scene from a defender reply with no user, and
/// the tests call the CombatManager directly to check damage, loot, medals, boosts and bullets.
/// Those in-process tests share static state: each fight resets EngineHost and makes a new Game.
/// hit() applies a pooled bullet to a defense without letting it fly, and requests() exposes the
/// server queue so nothing is sent.
/// </summary>
public class CombatTests {
	internal const string START = "wait 2\n" + LoadingTests.ACCEPT + "\nwait 8", FLEET = "click Canvas/Frame/RightBottom/AttackButton",
		ATTACK = "click Canvas/Loaded Panels/FleetPanel/Bottom/Attack", RESULT = "Canvas/Loaded Panels/CombatResult/";

	// a player who has played once and whose base, as the server keeps it, has grown: headquarters level 3, the
	// mothership and a fleet of 10 hunters and 5 raptors
	internal static Session veteran() {
		// The first play creates the server's record of player 1, which editPlayer then changes,
		// so the tests built on this start with "wait 7" instead of START.
		Session s = new Session().startServer("--skip-tutorial");
		s.play(START);
		s.editPlayer(1, p => {
			Session.hq3(p);
			// The first two ship entries of the record get 10 and 5. The combat tests read these
			// counts back as Ship1 and Ship2 and as the hunter and raptor quantities.
			p.Element("ships").Elements().First().Value = "10";
			p.Element("ships").Elements().ElementAt(1).Value = "5";
			p.Element("buildings").Add(new XElement("Bld", new XElement("cfgId", 3), new XElement("level", 1), new XElement("x", 4.5), new XElement("y", 2.5)));
		});
		return s;
	}

	[Fact]
	public void attackPaysAndLoadsAnOpponentsBase_nextSearchesAgain_exitReturns() {
		using (Session s = veteran()) {
			// Attack and Next each run a target search, which is why the request counted by
			// s.sent("30") must appear exactly twice.
			string output = s.play("wait 7", FLEET, "show Canvas/Loaded Panels/FleetPanel/Bottom/Attack", ATTACK, "wait 1", "show Game/Canvas/Loading",
				"wait 6", "show Canvas", "click Canvas/Next", "wait 7", "show Canvas", "click Canvas/Exit", "wait 8", "show Canvas/FrameTop");
			Assert.Contains("Attack/Price/Text: 900", output);
			Assert.Contains("Game/Canvas/Loading/txInfo: Searching for a target...", output);
			Assert.Matches(@"(?s)Skills/Ship1/Quantity/Text: 10.*Damage/Value: 0%.*Target/Name: BOT.*Next/Price: 900.*Target/Name: BOT", output);
			Assert.Equal(2, s.sent("30"));
			Assert.Contains("Canvas/FrameTop/Right/Resources/Metal/Number: 3,200", output);
		}
	}

	[Fact]
	public void shipsDeployByTapAndHold_withABoostAndTheMothership_theFightMovesTheCounters_exitEndsIt() {
		using (Session s = veteran()) {
			// Ship1 is tapped once and Ship2 held, so one hunter and every raptor are deployed.
			// The heal boost is then spent from the energy counter, and the mothership is deployed
			// before the fight runs for 8 seconds.
			string output = s.play("wait 7", FLEET, ATTACK, "wait 7", "show Canvas/Resources", "click Canvas/Skills/Ship1", "tap Map/Ships",
				"show Canvas/Skills", "click Canvas/Skills/Ship2", "hold Map/Ships", "show Canvas/Skills", "click Canvas/Skills/Boost1", "tap Map/Ships",
				"show Canvas/Energy", "click Canvas/Skills/MotherShip", "tap Map/Ships", "wait 8", "show Canvas", "click Canvas/Exit", "wait 3", "show " + RESULT,
				"click " + RESULT + "Close", "wait 8", "show Canvas/FrameTop");
			Assert.Contains("Ship1/Quantity/Text: 9", output);
			Assert.Contains("Ship2/Quantity/Text: 0", output);	// the hold deployed them all
			Assert.Contains("Canvas/Energy: 3", output);	// the heal boost cost 2
			Assert.Matches(@"Canvas/Damage/Value: [1-9]\d*%", output);
			// The metal shown during the battle is the most the loot can be, so the loot read from
			// the result must lie between 1 and that amount.
			int metal = int.Parse(Regex.Match(output, @"Resources/Metal/Text: ([\d,]+)").Groups[1].Value.Replace(",", ""));
			// The last Ship1 count shown is what was never deployed, so 10 - left is the number of
			// hunters the result should list.
			int left = int.Parse(Regex.Matches(output, @"Ship1/Quantity/Text: (\d+)").Cast<Match>().Last().Groups[1].Value);
			Match result = Regex.Match(output, @"Values/Metal: ([\d,]+)");
			int loot = int.Parse(result.Groups[1].Value.Replace(",", ""));
			Assert.InRange(loot, 1, metal);
			Assert.Contains("Ships/hunter/Quantity/Text: " + (10 - left), output);
			Assert.Contains("Ships/raptor/Quantity/Text: 5", output);
			// The expected medal change depends on the outcome: a victory shows +2 and a defeat
			// shows -1.
			Assert.Matches(output.Contains("Result: Victory") ? @"Medals/Value: <size=16>\+</size>2" : "Medals/Value: -1", output);
			Assert.Matches(@"<- #1 \d+;112;\d+;30;0;[\d.]+;" + loot + @";.*;1@" + (10 - left) + "@1;2@5@1;100@1@1", s.serverOutput);
			Assert.Contains(string.Format(CultureInfo.InvariantCulture, "Resources/Metal/Number: {0:N0}", 4100 + loot), output);	// back in the base with the loot
		}
	}
	[Fact]
	public void aNewPlayersMothershipFightsATrainZoneToTheEnd_theResultShowsItAndCloseReturnsToTheBase() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// A new player first builds the mothership and waits 32 seconds for it to finish, then
			// attacks the train zone with only the mothership.
			string output = s.play(START, "click Canvas/Frame/LeftBottom/BuildButton", "click Canvas/Loaded Panels/BuildingCardsPanel/ScrollView/Contents/bms",
				"wait 32", FLEET, "click Canvas/Loaded Panels/FleetPanel/Bottom/Train Zone/Button", "wait 2",
				"click Canvas/Loaded Panels/TrainZonePanel/Bottom/Selected/Attack Button", "wait 7", "click Canvas/Skills/MotherShip", "tap Map/Ships",
				"wait 45", "show " + RESULT, "click " + RESULT + "Close", "wait 8", "show Canvas/FrameTop");
			Match damage = Regex.Match(output, @"Top/Damage: (\d+)%");
			// The result must say Victory exactly when the shown damage is 50 % or more. For
			// example, 49 % must show Defeat.
			Assert.Contains(int.Parse(damage.Groups[1].Value) >= 50 ? "Result: Victory" : "Result: Defeat", output);
			Assert.Contains("Bottom/Elements/MotherShip/Value:", output);
			// No medal line is expected after a train zone fight.
			Assert.DoesNotContain("Medals/Value", output);
			int loot = int.Parse(Regex.Match(output, @"Values/Metal: ([\d,]+)").Groups[1].Value.Replace(",", ""));
			Assert.Matches(@"<- #1 \d+;112;\d+;34;1;[\d.]+;" + loot + ";.*;100@1@1", s.serverOutput);
			Assert.Contains(string.Format(CultureInfo.InvariantCulture, "Resources/Metal/Number: {0:N0}", 4500 + loot), output);
		}
	}

	// ---- the combat scene in this process: no user, so nothing goes to a server ----

	static readonly string cfg = Path.Combine(Path.GetTempPath(), "zw-combat-" + Guid.NewGuid().ToString("N"));

	// the game object with the project's cfg tables and texts, the host's scene and prefab tables
	internal static void game() {
		EngineHost.reset();
		// The cfg copy runs only once per test process, because cfg is a temporary directory named
		// by a fresh Guid.
		if (!Directory.Exists(cfg + "/cfg"))
			Session.copyCfg(cfg + "/cfg");
		EngineHost.persistentDataPath = cfg;
		EngineHost.resourceRoots.Clear();
		EngineHost.resourceRoots.Add(Path.Combine(Session.root, "src/Assets/Resources"));
		Scenes.register();
		Game.instance = null;
		new GameObject("Game").AddComponent<Game>();
		Game.instance.loadCombatCfgs();
		Language.load("en");
	}

	// the defender as the server's reply gives it (msgId;action;status;fields...), the attacker with these units
	static CombatManager fight(string reply, int medals, int ships, int energy) {
		// Every fight starts from a freshly reset engine and a new Game, so state left by one test
		// does not carry into the next.
		game();
		CombatLoadingData data = new CombatLoadingData();
		data.attacker.motherShip = new MotherShip(null).getCombatInfo();
		data.attacker.medals = medals;
		data.attacker.iniEnergy = energy;
		// The attacker gets only cfg ship 1, in the given count, and the first boost at level 1.
		data.attacker.ships.Add(new CombatShipInfo(Game.instance.getCfgShip(1), ships, 1));
		data.attacker.boosts.Add(new CombatBoostInfo(Game.instance.getCfgBoosts()[0], 1));
		string[] elements = reply.Split(';');
		// The second field of the reply chooses the action: 30 for BASE, 34 for a train zone.
		data.setDefender(elements, (ActionEnum) int.Parse(elements[1]));
		Game.instance.combatData = data;
		EngineHost.loadScene(2);
		// One frame lets the combat scene start before the CombatManager is returned.
		EngineHost.frame();
		return CombatManager.instance;
	}

	static CombatDefense defense(CombatManager m, int index) {
		return m.getDefenses()[index];
	}

	// a hit of this power, as a missile's
	static bool hit(CombatManager m, CombatDefense d, int power) {
		CombatBullet bullet = ObjectPool.instance.get("CombatBullet").GetComponent<CombatBullet>();
		bullet.launch(Vector3.zero, power, 0, 12);
		// The bullet is removed from the manager's list so only the direct hit below applies its
		// power. The result is true in the tests where the hit uses up the defense's health.
		m.removeBullet(bullet);
		return d.hit(bullet);
	}

	// the requests queued for the server from now on, none sent
	internal static List<string> requests() {
		// The server's write trigger is replaced by a fresh event that is not set, and the list
		// returned is the queue object itself. Requests queued afterwards therefore show up in it.
		typeof(Server).GetField("writeThreadTrigger", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new AutoResetEvent(false));
		List<string> queue = (List<string>) typeof(Server).GetField("actionsToSend", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		queue.Clear();
		return queue;
	}

	static void select(string skill) {
		// The button's onClick runs directly, without UIHost's checks for reachability or
		// interactable state.
		EngineHost.find("Canvas/Skills/" + skill).GetComponent<Button>().onClick.Invoke();
	}

	// a player's base: the generator (1000) and two Nyx (400 each), a loot of 1000 metal
	const string BASE = "1;30;1;7;3;3;1;0;Target;;1000;0;0;0;1@1@0@0@0;2@1@0@-5@0;2@1@0@5@0";

	[Fact]
	public void theDamageIsWhatTheBaseLostOfItsHealth_theGeneratorHoldsItAll_andTheLootAndMedalsFollowIt() {
		CombatManager m = fight(BASE, 300, 0, 0);
		CombatDefense generator = defense(m, 0), nyx = defense(m, 1), other = defense(m, 2);
		Assert.Equal(1800, generator.getFullHealth());

		// The full health of 1800 is 1000 + 400 + 400. A hit of 180 on a Nyx gives damage 180 /
		// 1800 = 0.1, and the generator's health drops by the same 180, to 1620.
		hit(m, nyx, 180);
		Assert.Equal(0.1f, m.getDamage(), 3);
		Assert.Equal(80, m.getLoot().metal);	// 1000 × floor(0.1 × 0.8, 2)
		Assert.Equal(1620, generator.getHealth());

		int energy = m.getEnergy();
		// Destroying the second Nyx with 400 adds its boost energy to the attacker. The damage
		// becomes (180 + 400) / 1800 ≈ 32 %, still a defeat worth -1 medal.
		Assert.True(hit(m, other, 400));
		Assert.Equal(energy + other.getBoostEnergy(), m.getEnergy());
		Assert.Equal(580 / 1800f, m.getDamage(), 3);
		Assert.False(m.isVictory());
		Assert.Equal(-1, m.getMedalsDif());

		// Another 320 on the generator brings the loss to 900 / 1800 = 0.5. That makes a victory:
		// medals +2, and a loot of 1000 × 0.5 × 0.8 = 400.
		hit(m, generator, 320);
		Assert.Equal(0.5f, m.getDamage(), 3);
		Assert.True(m.isVictory());
		Assert.Equal(2, m.getMedalsDif());
		Assert.Equal(400, m.getLoot().metal);
		Assert.Equal(440, m.getFinalLoot().metal);	// the gold league steals 10 % more

		// A further 900 takes the generator's health to zero, the damage reaches 1, and the whole
		// 1000 metal becomes loot.
		Assert.True(hit(m, generator, 900));
		Assert.Equal(1f, m.getDamage());
		Assert.Equal(1000, m.getLoot().metal);
		m.run();
		Assert.True(m.isFinished());
	}

	// a train zone that has lost 20 % before: the generator (1000) and a Nyx (400), a loot of 1000 metal
	[Fact]
	public void aFightGoesOnFromTheDamageTheTargetHad_theResultSendsTheDamageAsJudgedHere() {
		CombatManager m = fight("1;34;1;1;0.2;1000;0;0;0;1@1@0@0@0;2@1@0@-5@0", 0, 1, 0);
		Assert.Equal(0.2f, m.getDamage(), 3);
		Assert.Equal(0, m.getLoot().metal);
		hit(m, defense(m, 1), 350);
		Assert.Equal(0.4f, m.getDamage(), 3);	// 0.2 + 0.8 × 350 / 1400
		Assert.Equal(160, m.getLoot().metal);	// 1000 × (0.32 - 0.16): the first 20 % were paid then
		// With 170 more on the generator the damage is 0.4 + 0.8 × 170 / 1400 ≈ 0.497, just under
		// the 0.5 needed for victory.
		hit(m, defense(m, 0), 170);
		Assert.False(m.isVictory());	// 49.7 %

		select("Ship1");
		// A ship of the attacker is deployed at the origin before the result is saved.
		CombatController.instance.onClick(Vector3.zero, Vector3.zero);
		Game.instance.userId = 1;
		List<string> queue = requests();
		m.save();
		// The optional group lets the match succeed whether or not a field sits between 112 and
		// 34. The second group captures the damage that was sent.
		string damage = Regex.Match(queue.Single(), @"^112;(\d+;)?34;1;([^;]+);").Groups[2].Value;	// the time once a game has loaded
		Assert.True(float.Parse(damage, CultureInfo.InvariantCulture) < 0.5f, damage);
	}

	[Fact]
	public void anAmpBoostsTheDefensesInItsRange_untilItIsDestroyed() {
		CombatManager m = fight("1;30;1;7;3;3;1;0;Target;;0;0;0;0;1@1@0@0@20;5@1@0@0@0;2@1@0@2@0;2@1@0@10@0", 0, 0, 0);
		CombatDefense amp = defense(m, 1), near = defense(m, 2), far = defense(m, 3);
		// Before the amp is hit, only the defense in its range shows the glow.
		Assert.True(near.srGlow.enabled);
		Assert.False(far.srGlow.enabled);
		Assert.True(hit(m, amp, 500));
		Assert.False(near.srGlow.enabled);
	}

	// a pooled bullet flies at its own shot's speed
	[Fact]
	public void aBulletOnceAMissileFliesAtItsShotsSpeed() {
		CombatManager m = fight(BASE, 0, 0, 0);
		CombatBullet bullet = ObjectPool.instance.get("CombatBullet").GetComponent<CombatBullet>();
		bullet.launch(Vector3.zero, 100, 0, 30);	// a missile of a boost, faster
		m.removeBullet(bullet);
		bullet.transform.position = Vector3.zero;
		// The bullet is launched again from the pool, this time as ship 1's shot. After one step
		// it must have moved only the default speed times 0.03, not at the speed 30 of its earlier
		// launch.
		bullet.launch(new Vector3(10, 0, 0), new CombatFireInfo(Game.instance.getCfgShip(1), 1));
		bullet.run();
		Assert.Equal(CombatBullet.DEFAULT_SPEED * 0.03f, bullet.transform.position.magnitude, 3);	// a frame's way
	}

	// the server's numbers use '.', whatever the device's language
	[Fact]
	public void onACommaDecimalDeviceTheTargetsDamageAndItsDefensesPlacesAreAsSent() {
		// Inside this call the device uses a comma as its decimal separator. Values like 0.2, -2.5
		// and 0.35 must still parse as sent.
		Session.onCommaDecimalDevice(() => {
			CombatLoadingData.Defender zone = new CombatLoadingData.Defender("1;34;1;1;0.2;1000;0;0;0;1@1@0@0@0;2@1@0@-2.5@1.5".Split(';'),
				ActionEnum.COMBAT_TRAIN_TARGET);
			Assert.Equal(0.2f, zone.currentDamage);
			Assert.Equal(-2.5f, zone.defenses[1].position.x);
			Assert.Equal(1.5f, zone.defenses[1].position.y);
			CombatLoadingData.Defender daily = new CombatLoadingData.Defender("1;33;1;0.35;600;400;0;5;1@1@0@0@0".Split(';'), ActionEnum.COMBAT_DAILY_TARGET);
			Assert.Equal(0.35f, daily.currentDamage);
		});
	}

	[Fact]
	public void aShipReadsTheBoostsOfItsOwnCycle() {
		// Energy 10 lets the boost be bought after the ship is deployed.
		CombatManager m = fight("1;34;1;1;0;0;0;0;0;1@1@0@0@30", 0, 1, 10);
		select("Ship1");
		CombatController.instance.onClick(Vector3.zero, Vector3.zero);
		select("Boost1");
		CombatController.instance.onClick(Vector3.zero, Vector3.zero);
		CombatShip ship = m.getShips()[0];
		CombatHealBoost heal = EngineHost.find("Map/Boosts").GetComponentInChildren<CombatHealBoost>();
		// The ship is hit for 20 so that a heal can show. For as long as the heal boost is still
		// deploying, the ship's life must stay unchanged; once it leaves that status, the life
		// must have grown.
		ship.hit(20);
		float life = ship.getLife();
		while (heal.getStatusEnum() == BoostStatusEnum.DEPLOY) {
			Assert.Equal(life, ship.getLife());
			m.run();
		}
		Assert.True(ship.getLife() > life);
	}
}
