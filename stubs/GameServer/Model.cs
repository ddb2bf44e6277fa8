// Stand-in for the game's server: the players' state and the world (alliances, chat, reports), kept as XML files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

public class Bld {
	public int cfgId, level;
	public float x, y;
	public double production;	// stored collectable (mines) or training xp waiting (mothership)
	public long productionTime;	// unix seconds of that value
	public long upgradeEnd;		// construction of level+1 ends (0 = none)
	public int workKind;		// 0 none, 1 technology (lab), 2 MS component, 3 MS training, 4 hangar queue, 5 MS repair
	public int workId, workLevel;
	public long workEnd;
	public List<int> queue = new List<int>();	// hangar: shipId, qty, shipId, qty...
	public long queueStart;		// unix seconds when the first unit of queue[0] started
}

public class Def {
	public int cfgId, level, shieldLevel;
	public float x, y;
	public long upgradeEnd;
}

public class Deb {
	public int itemId;
	public long upgradeEnd;		// cleaning ends (0 = not being cleaned)
}

public class Player {
	public int id;
	public string hash = "", name = "", device = "";
	public int langId;
	public long created;
	public int allianceId, allianceRole;
	public int metal, diamond, zion, rubits;
	public int xpLevel = 1, xpPoints, medals, lastMedals;
	public long protectionEnd, protectionCoolEnd;
	public int protectionPackage;
	public bool newReports;
	public int fleetReload = 1, fleetReloadResult, tutorialStep = 1, nickChanges;
	public int currentTrainZone, attacksWon, defensesWon;
	public long stealMetal, stealDiamond, stealZion, marketTotalTrade;
	public int[] marketStock = new int[4];
	public long marketRestockAt;
	public long dailyBonusAt;		// unix seconds when the next daily bonus is offered
	public long dailyTargetDay;	// day number of the daily target damage
	public float dailyTargetDamage;
	public List<Bld> buildings = new List<Bld>();
	public List<Def> defenses = new List<Def>();
	public List<Deb> debris = new List<Deb>();
	public List<int> technologies = new List<int>();
	public List<int> ships = new List<int>();
	public string msName = "MotherShip";
	public int msXpLevel, msXpPoints, msTrainingCount;
	public List<int> msComponents = new List<int>();
	public List<int> msAbilities = new List<int>();
	public long msAbilityBought;
	public List<int> campaignSteps = new List<int>();
	public List<float> trainZoneDamage = new List<float>();
	public List<ChatMsg> inbox = new List<ChatMsg>();	// private messages (RANKING_MESSAGE)

	public Bld building(int cfgId) { return buildings.FirstOrDefault(b => b.cfgId == cfgId); }
	public int buildingLevel(int cfgId) { Bld b = building(cfgId); return b == null ? 0 : b.level; }
}

public class Member { public int userId, role; }

public class Alliance {
	public int id, superAdminId, status, xpRequired, medalsRequired, month, year;
	public string name = "", privateText = "";
	public List<Member> members = new List<Member>();
}

public class ChatMsg {
	public int id, viewId, userId, league, type;	// viewId: alliance id or 0 (global); type: private type (inbox)
	public bool system;
	public long time;
	public string userName = "", text = "";
}

public class Report {
	public int id, attackerId, defenderId;	// defenderId 0 = a generated opponent
	public string defenderName = "", defenderAlliance = "";
	public int defenderMedals, attackerMedals, metal, diamond, zion;
	public float damage;
	public long time;
	public bool isNew = true, isRevenge, revenged;
	public string ships = "";	// cfgId@qty@level@... (cfgId 100 = mothership)
}

public class World {
	public int nextUserId = 1, nextAllianceId = 1, nextChatId = 1, nextReportId = 1;
	public List<Alliance> alliances = new List<Alliance>();
	public List<ChatMsg> chat = new List<ChatMsg>();
	public List<Report> reports = new List<Report>();
	public List<string> listHashes = new List<string>();	// hashes given with an account list (LIST): valid for any account
}

// the data folder: world.xml and player-<id>.xml, each rewritten after a change
class Store {
	readonly string dir;
	public World world;
	public Dictionary<int, Player> players = new Dictionary<int, Player>();
	static readonly XmlSerializer playerXml = new XmlSerializer(typeof(Player)), worldXml = new XmlSerializer(typeof(World));

	public Store(string dir) {
		this.dir = dir;
		Directory.CreateDirectory(dir);
		string w = Path.Combine(dir, "world.xml");
		world = File.Exists(w) ? (World)read(worldXml, w) : new World();
		foreach (string f in Directory.GetFiles(dir, "player-*.xml")) {
			Player p = (Player)read(playerXml, f);
			players[p.id] = p;
			world.nextUserId = Math.Max(world.nextUserId, p.id + 1);
		}
	}

	static object read(XmlSerializer s, string path) {
		using (var r = File.OpenRead(path)) return s.Deserialize(r);
	}
	static void write(XmlSerializer s, string path, object o) {
		string tmp = path + ".tmp";
		using (var w = File.Create(tmp)) s.Serialize(w, o);
		if (File.Exists(path)) File.Delete(path);
		File.Move(tmp, path);
	}

	public void save(Player p) { write(playerXml, Path.Combine(dir, "player-" + p.id + ".xml"), p); }
	public void saveWorld() { write(worldXml, Path.Combine(dir, "world.xml"), world); }
	public Player get(int id) { Player p; return players.TryGetValue(id, out p) ? p : null; }
	public Alliance alliance(int id) { return world.alliances.FirstOrDefault(a => a.id == id); }
}
