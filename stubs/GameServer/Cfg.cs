// Stand-in for the game's server: the cfg CSV tables, read the way the client's DAOs read them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

// one entity of a levelled table: its root row and one row per level (the root row is the first level)
class CfgEntity {
	public int id;
	public string code;
	public List<string[]> rows = new List<string[]>();
	public string[] root { get { return rows[0]; } }
	public string[] row(int index) { return rows[Math.Max(0, Math.Min(rows.Count - 1, index))]; }
}

class Cfg {
	public readonly string dir;
	public List<CfgEntity> buildings, defenses, debris, technologies, ships, msComponents, campaigns, shields;
	public List<string[]> debrisBase, leagues, msLevels, msAbilities, shieldPackages, rubitsPackages;
	public List<int> xpLevels;
	public Dictionary<string, string> properties = new Dictionary<string, string>();

	public Cfg(string dir) {
		this.dir = dir;
		buildings = entities("cfg_building");
		defenses = entities("cfg_defense");
		debris = entities("cfg_debris");
		technologies = entities("cfg_technology");
		ships = entities("cfg_ship");
		msComponents = entities("cfg_ms_component");
		campaigns = entities("cfg_campaign");
		shields = entities("cfg_shield");
		debrisBase = rows("cfg_debris_base");
		leagues = rows("cfg_league");
		msLevels = rows("cfg_ms_level");
		msAbilities = rows("cfg_ms_ability");
		shieldPackages = rows("cfg_shield_package");
		rubitsPackages = rows("cfg_rubits_package");
		xpLevels = rows("cfg_experience_level").Select(c => I(c, 0)).ToList();
		foreach (string[] c in rows("cfg_properties"))
			if (c.Length > 1) properties[c[0]] = c[1];
	}

	// as CSVUtils.getRows/getCols: the first line is the header; empty fields kept
	public List<string[]> rows(string name) {
		List<string[]> list = new List<string[]>();
		string path = Path.Combine(dir, name + ".csv");
		if (!File.Exists(path)) {
			Console.WriteLine("cfg: missing " + path);
			return list;
		}
		string[] lines = File.ReadAllLines(path);
		for (int i = 1; i < lines.Length; i++)
			list.Add(lines[i].Split(','));
		return list;
	}

	List<CfgEntity> entities(string name) {
		List<CfgEntity> list = new List<CfgEntity>();
		foreach (string[] c in rows(name)) {
			if (c[0] != "") list.Add(new CfgEntity { id = list.Count + 1, code = c[0] });
			if (list.Count > 0) list[list.Count - 1].rows.Add(c);
		}
		return list;
	}

	public static int I(string[] c, int i) {
		int v;
		return i < c.Length && int.TryParse(c[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
	}
	public static double D(string[] c, int i) {
		double v;
		return i < c.Length && double.TryParse(c[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
	}
	public static int[] price(string[] c, int first) {
		return new[] { I(c, first), I(c, first + 1), I(c, first + 2), I(c, first + 3) };
	}

	public CfgEntity get(List<CfgEntity> list, int id) { return id >= 1 && id <= list.Count ? list[id - 1] : null; }
	public CfgEntity building(int id) { return get(buildings, id); }
	public CfgEntity defense(int id) { return get(defenses, id); }

	// level rows: buildings and defenses level L = row L-1; technologies from level 2 (row L-2); debris cleaning = row level-1
	public string[] structureRow(bool isDefense, int cfgId, int level) {
		CfgEntity e = isDefense ? defense(cfgId) : building(cfgId);
		return e == null ? new string[0] : e.row(level - 1);
	}
	public int[] size(bool isDefense, int cfgId) {
		CfgEntity e = isDefense ? defense(cfgId) : building(cfgId);
		if (e == null) return new[] { 1, 1 };
		int col = isDefense ? 11 : 10;
		return new[] { (int)Math.Ceiling(D(e.root, col)), (int)Math.Ceiling(D(e.root, col + 1)) };
	}
	public int[] debrisSize(int cfgId) {
		CfgEntity e = get(debris, cfgId);
		return e == null ? new[] { 1, 1 } : new[] { (int)Math.Ceiling(D(e.root, 4)), (int)Math.Ceiling(D(e.root, 5)) };
	}
	public int maxLevel(List<CfgEntity> list, int id) { CfgEntity e = get(list, id); return e == null ? 0 : e.rows.Count; }

	// GameResources.getExperiencePoints with the fixed ratios of Game (1, 1.8, 50)
	public static int xpOf(int[] p) {
		int credits = (int)(1f * p[0]) + (int)(1.8f * p[1]) + (int)(50f * p[2]);
		return (int)Math.Ceiling(credits * 0.001f);
	}

	public int leagueOf(int medals) {
		int id = 1;
		for (int i = 0; i < leagues.Count; i++) {
			if (I(leagues[i], 1) > medals) break;
			id = i + 1;
		}
		return id;
	}
	public int prop(string key, int def) {
		string v;
		double d;
		return properties.TryGetValue(key, out v) && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : def;
	}
	// xp points needed to go from level-1 to level (cfg_experience_level row level-1)
	public int xpThreshold(int level) {
		return level >= 1 && level <= xpLevels.Count ? xpLevels[level - 1] : int.MaxValue;
	}

	// the files version: a positive number derived from the CSV contents (stable while the files do not change)
	public static int filesVersion(string dir) {
		uint h = 2166136261;
		if (Directory.Exists(dir)) {
			foreach (string f in Directory.GetFiles(dir, "*.csv").OrderBy(x => x, StringComparer.Ordinal)) {
				foreach (byte b in System.Text.Encoding.UTF8.GetBytes(Path.GetFileName(f))) h = (h ^ b) * 16777619;
				foreach (byte b in File.ReadAllBytes(f)) h = (h ^ b) * 16777619;
			}
		}
		int v = (int)(h & 0x7fffffff);
		return v == 0 ? 1 : v;
	}
}
