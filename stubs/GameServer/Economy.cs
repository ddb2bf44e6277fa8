// Stand-in for the game's server: a new player's base, the timers (constructions, works, hangar queues, market)
// and the state changes of the client's fire-and-forget requests. No game rule is checked: the client has checked them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

static partial class GameServer {
	const int TRAIN_ZONES = 10, GRID = 20;

	// free cells of one side of the base (buildings and defenses have separate grids), positions relative to the centre
	class Grid {
		readonly bool[,] used = new bool[GRID, GRID];
		public void mark(float x, float y, int sx, int sy) {
			int cx = (int)Math.Floor(x - sx / 2f + GRID / 2), cy = (int)Math.Floor(y - sy / 2f + GRID / 2);
			for (int i = cx; i < cx + sx; i++)
				for (int j = cy; j < cy + sy; j++)
					if (i >= 0 && j >= 0 && i < GRID && j < GRID) used[i, j] = true;
		}
		bool free(int cx, int cy, int sx, int sy) {
			for (int i = cx; i < cx + sx; i++)
				for (int j = cy; j < cy + sy; j++)
					if (used[i, j]) return false;
			return true;
		}
		// the free place nearest to the centre, with a free ring of one cell around it when possible
		public float[] place(int sx, int sy) {
			for (int margin = 1; margin >= 0; margin--) {
				float best = float.MaxValue, bx = 0, by = 0;
				for (int cx = margin; cx + sx + margin <= GRID; cx++)
					for (int cy = margin; cy + sy + margin <= GRID; cy++) {
						if (!free(cx - margin, cy - margin, sx + 2 * margin, sy + 2 * margin)) continue;
						float x = cx + sx / 2f - GRID / 2, y = cy + sy / 2f - GRID / 2, dist = Math.Abs(x) + Math.Abs(y);
						if (dist < best) { best = dist; bx = x; by = y; }
					}
				if (best < float.MaxValue) {
					mark(bx, by, sx, sy);
					return new[] { bx, by };
				}
			}
			return new[] { 0f, 0f };
		}
	}

	static Player newPlayer(int langId, string name, string device) {
		long now = unixNow();
		var p = new Player { id = store.world.nextUserId++, hash = Guid.NewGuid().ToString("N"), langId = langId, name = name,
			device = device, created = now, metal = 5000, diamond = 5000, zion = 500, rubits = 100, dailyBonusAt = now, dailyTargetDay = now / 86400 };
		if (skipTutorial || name != "") {
			p.tutorialStep = 61;
			if (name == "") p.name = "Commander" + p.id;
		}
		Grid buildings = new Grid(), defenses = new Grid();
		foreach (string[] d in cfg.debrisBase) {
			int[] size = cfg.debrisSize(Cfg.I(d, 1));
			(d.Length > 5 && d[5] == "1" ? buildings : defenses).mark((float)Cfg.D(d, 3), (float)Cfg.D(d, 4), size[0], size[1]);
			p.debris.Add(new Deb { itemId = Cfg.I(d, 0) });
		}
		foreach (int cfgId in new[] { 1, 2, 4, 5, 7, 10 }) {	// HQ, drone factory, mines, metal storage, laboratory
			if (cfg.building(cfgId) == null || Cfg.I(cfg.building(cfgId).root, 7) > 1) continue;	// what a level-1 HQ allows
			int[] size = cfg.size(false, cfgId);
			float[] pos = buildings.place(size[0], size[1]);
			p.buildings.Add(new Bld { cfgId = cfgId, level = 1, x = pos[0], y = pos[1], productionTime = now });
		}
		if (cfg.defense(1) != null) {	// the generator
			int[] size = cfg.size(true, 1);
			float[] pos = defenses.place(size[0], size[1]);
			p.defenses.Add(new Def { cfgId = 1, level = 1, x = pos[0], y = pos[1] });
		}
		p.technologies = cfg.technologies.Select(x => 1).ToList();
		int[] cap = capacity(p);	// what the client's storage holds (RegionResource caps every change)
		p.metal = Math.Min(p.metal, cap[0]);
		p.diamond = Math.Min(p.diamond, cap[1]);
		p.zion = Math.Min(p.zion, cap[2]);
		p.ships = cfg.ships.Select(x => 0).ToList();
		p.msComponents = cfg.msComponents.Select(x => 0).ToList();
		p.msAbilities = cfg.msAbilities.Select(x => 0).ToList();
		p.campaignSteps = cfg.campaigns.Select(x => 1).ToList();
		p.trainZoneDamage = Enumerable.Repeat(0f, TRAIN_ZONES).ToList();
		store.players[p.id] = p;
		store.save(p);
		store.saveWorld();
		log("new player #" + p.id);
		return p;
	}

	// ---- timers: whatever ended before now is applied (so a reload shows it done) ----
	static void advance(Player p, long now) {
		foreach (Bld b in p.buildings.ToList()) {
			if (b.upgradeEnd > 0 && b.upgradeEnd <= now) finish(p, b, b.upgradeEnd);
			if (b.workKind == 4) advanceQueue(p, b, now);
			else if (b.workKind != 0 && b.workEnd <= now) completeWork(p, b, b.workEnd);
		}
		foreach (Def d in p.defenses) if (d.upgradeEnd > 0 && d.upgradeEnd <= now) finish(p, d, d.upgradeEnd);
		foreach (Deb d in p.debris.ToList()) if (d.upgradeEnd > 0 && d.upgradeEnd <= now) finish(p, d, d.upgradeEnd);
		Bld market = p.building(12);
		if (market != null && market.level > 0) {
			if (p.marketRestockAt == 0) restock(p, market, now);
			while (p.marketRestockAt <= now) restock(p, market, p.marketRestockAt);
		}
		if (p.dailyTargetDay != now / 86400) {
			p.dailyTargetDay = now / 86400;
			p.dailyTargetDamage = 0;
		}
	}

	static void restock(Player p, Bld market, long at) {
		string[] row = cfg.structureRow(false, 12, market.level);	// Building.getMarketCapacity
		int cap = Cfg.I(row, 9);
		p.marketStock = new[] { cap, cap / 2, Cfg.I(row, 7) >= 9 ? cap / 50 : 0, 0 };
		p.marketRestockAt = at + 604800;
	}

	static void addXp(Player p, int points) {
		p.xpPoints += points;
		while (p.xpPoints >= cfg.xpThreshold(p.xpLevel + 1)) {
			p.xpPoints -= cfg.xpThreshold(p.xpLevel + 1);
			p.xpLevel++;
		}
	}

	// resources change as RegionResource.addValue does: never below 0, and a changed value is capped by the storage
	static void change(Player p, int[] r, int sign) {
		int[] cap = capacity(p), v = { p.metal, p.diamond, p.zion, p.rubits };
		for (int i = 0; i < r.Length && i < 4; i++)
			if (r[i] != 0) v[i] = Math.Min(cap[i], Math.Max(0, v[i] + sign * r[i]));
		p.metal = v[0];
		p.diamond = v[1];
		p.zion = v[2];
		p.rubits = v[3];
	}

	// Region.getStorageCapacity
	static int[] capacity(Player p) {
		int[] cap = new int[4];
		foreach (Bld b in p.buildings.Where(b => b.level > 0)) {
			string[] row = cfg.structureRow(false, b.cfgId, b.level);
			int value = Cfg.I(row, 9);
			if (b.cfgId == 1) {
				cap[0] += 2500; cap[1] += 1250; cap[2] += b.level >= 9 ? 50 : 0; cap[3] += 1000000;
			} else if (b.cfgId == 11) {
				cap[0] += value; cap[1] += value / 2; cap[2] += Cfg.I(row, 7) >= 9 ? value / 50 : 0;
			} else if (b.cfgId >= 7 && b.cfgId <= 9) {
				cap[b.cfgId - 7] += value;
			}
		}
		return cap;
	}

	static bool isMine(int cfgId) { return cfgId >= 4 && cfgId <= 6; }

	// the collectable of a mine now (as Building.run counts it), or the training xp waiting on the mothership
	static double production(Bld b, long now) {
		if (b.cfgId == 3) return b.production;
		if (!isMine(b.cfgId) || b.level == 0 || b.upgradeEnd > 0) return 0;
		double rate = Cfg.D(cfg.structureRow(false, b.cfgId, b.level), 8);
		int maxSeconds = cfg.prop("MAX_COLLECTIBLE_SECONDS", 86400);
		int seconds = b.cfgId == 6 ? maxSeconds / 2 : (int)Math.Min(maxSeconds, 7200 * Math.Pow(2, b.level - 1));
		return Math.Round(Math.Min(Math.Round(rate * seconds), b.production + rate * Math.Max(0, now - b.productionTime)), 5);
	}

	// a construction, an upgrade or a debris cleaning ends
	static void finish(Player p, object item, long at) {
		if (item is Bld b) {
			b.level++;
			b.upgradeEnd = 0;
			addXp(p, Cfg.xpOf(Cfg.price(cfg.structureRow(false, b.cfgId, b.level), 2)));
			if (isMine(b.cfgId)) {
				b.production = 0;
				b.productionTime = at;
			}
			if (b.cfgId == 12) restock(p, b, at);
			if (b.cfgId == 3)	// MotherShip.upgraded: abilities offered at this level
				for (int i = 0; i < cfg.msAbilities.Count && i < p.msAbilities.Count; i++)
					if (cfg.msAbilities[i].ElementAtOrDefault(4) != "1" && Cfg.I(cfg.msAbilities[i], 1) == b.level && p.msAbilities[i] == 0)
						p.msAbilities[i] = cfg.prop("MS_ABILITY_OFFER", 0);
		} else if (item is Def d) {
			d.level++;
			d.upgradeEnd = 0;
			addXp(p, Cfg.xpOf(Cfg.price(cfg.structureRow(true, d.cfgId, d.level), 2)));
		} else if (item is Deb r) {
			p.debris.Remove(r);
			string[] row = cfg.debrisBase.FirstOrDefault(x => Cfg.I(x, 0) == r.itemId);
			if (row != null) change(p, new[] { 0, 0, 0, Cfg.I(row, 6) }, 1);
		}
	}

	static void completeWork(Player p, Bld b, long at) {
		switch (b.workKind) {
			case 1:
				if (b.workId >= 1 && b.workId <= p.technologies.Count) {
					p.technologies[b.workId - 1] = Math.Max(p.technologies[b.workId - 1], b.workLevel);
					addXp(p, Cfg.xpOf(techPrice(b.workId, b.workLevel)));
				}
				break;
			case 2:
				if (b.workId >= 1 && b.workId <= p.msComponents.Count) {
					p.msComponents[b.workId - 1] = Math.Max(p.msComponents[b.workId - 1], b.workLevel);
					CfgEntity e = cfg.get(cfg.msComponents, b.workId);
					if (e != null) addXp(p, Cfg.xpOf(Cfg.price(e.row(b.workLevel - 1), 2)));
				}
				break;
			case 3:	// the training xp waits on the mothership until COLLECT_TRAINING
				b.production = Cfg.I(msLevel(b.level), 6);
				b.productionTime = at;
				break;
			case 4:
				for (int i = 0; i + 1 < b.queue.Count; i += 2) addShips(p, b.queue[i], b.queue[i + 1]);
				b.queue.Clear();
				break;
		}
		b.workKind = 0;
		b.workEnd = 0;
	}

	static string[] msLevel(int level) { return level >= 1 && level <= cfg.msLevels.Count ? cfg.msLevels[level - 1] : new string[0]; }
	static int[] techPrice(int techId, int level) {
		CfgEntity e = cfg.get(cfg.technologies, techId);
		return e == null ? new int[4] : Cfg.price(e.row(level - 2), 2);
	}
	static int shipSeconds(int shipId) { CfgEntity e = cfg.get(cfg.ships, shipId); return e == null ? 0 : Cfg.I(e.root, 8); }
	static int[] shipPrice(Player p, int shipId, int qty) {
		CfgEntity e = cfg.get(cfg.ships, shipId);
		if (e == null) return new int[4];
		int techId = Cfg.I(e.root, 11), level = techId >= 1 && techId <= p.technologies.Count ? p.technologies[techId - 1] : 1;
		return Cfg.price(e.row(level - 1), 1).Select(v => v * qty).ToArray();
	}
	static void addShips(Player p, int shipId, int qty) {
		if (shipId >= 1 && shipId <= p.ships.Count) p.ships[shipId - 1] = Math.Max(0, p.ships[shipId - 1] + qty);
	}

	// hangar queue: units of queue[0] are built one after the other from queueStart
	static void advanceQueue(Player p, Bld b, long now) {
		while (b.queue.Count >= 2) {
			int unit = shipSeconds(b.queue[0]);
			long done = unit <= 0 ? b.queue[1] : Math.Min(b.queue[1], (now - b.queueStart) / unit);
			if (done <= 0) break;
			addShips(p, b.queue[0], (int)done);
			b.queueStart += done * unit;
			b.queue[1] -= (int)done;
			if (b.queue[1] <= 0) b.queue.RemoveRange(0, 2);
		}
		if (b.queue.Count == 0) b.workKind = 0;
	}

	// itemIds as the client counts them: buildings 1.. and defenses 101.. in list order, debris by their own id
	static object item(Player p, int itemId) {
		Deb deb = p.debris.FirstOrDefault(d => d.itemId == itemId);
		if (deb != null && (itemId > 200 || (itemId <= 100 ? itemId > p.buildings.Count : itemId - 100 > p.defenses.Count))) return deb;
		if (itemId >= 1 && itemId <= p.buildings.Count) return p.buildings[itemId - 1];
		if (itemId >= 101 && itemId - 100 <= p.defenses.Count) return p.defenses[itemId - 101];
		return deb;
	}

	static int num(string[] a, int i) {
		int v;
		return i < a.Length && int.TryParse(a[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
	}
	static float flo(string[] a, int i) {
		float v;
		return i < a.Length && float.TryParse(a[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
	}
	// "<price> on <available>" descriptions: the price as sent
	static int sentPrice(string[] a, int i) { return i < a.Length ? num(a[i].Split(' '), 0) : 0; }

	// the requests that change the player's base; the reply is an ack with the same action id
	// (Server.Update logs such ids and does nothing else with them)
	static string request(Conn c, Player p, string id, ActionEnum action, string[] a, long t, long now) {
		object it;
		switch (action) {
			case ActionEnum.STRUCTURE_CREATE: {	// itemId;cfgId;x;y
				bool isDefense = num(a, 0) > 100;
				int cfgId = num(a, 1);
				string[] row = cfg.structureRow(isDefense, cfgId, 1);
				change(p, Cfg.price(row, 2), -1);
				long end = t + Cfg.I(row, 1);
				int expected = isDefense ? 101 + p.defenses.Count : 1 + p.buildings.Count;
				if (num(a, 0) != expected) log("warning: new itemId " + num(a, 0) + ", expected " + expected);
				if (isDefense) p.defenses.Add(new Def { cfgId = cfgId, x = flo(a, 2), y = flo(a, 3), upgradeEnd = end });
				else p.buildings.Add(new Bld { cfgId = cfgId, x = flo(a, 2), y = flo(a, 3), upgradeEnd = end, productionTime = t });
				break;
			}
			case ActionEnum.STRUCTURE_UPGRADE: {	// itemId (a debris: start cleaning)
				it = item(p, num(a, 0));
				if (it is Deb deb) {
					string[] row = cfg.debrisBase.FirstOrDefault(x => Cfg.I(x, 0) == deb.itemId) ?? new string[0];
					CfgEntity e = cfg.get(cfg.debris, Cfg.I(row, 1));	// cleaning time: row level-1 of the debris
					deb.upgradeEnd = t + Math.Max(1, e == null ? 0 : Cfg.I(e.row(Cfg.I(row, 2) - 1), 1));
				} else if (it is Bld b) {
					if (b.upgradeEnd > 0) finish(p, b, t);
					string[] row = cfg.structureRow(false, b.cfgId, b.level + 1);
					change(p, Cfg.price(row, 2), -1);
					b.upgradeEnd = t + Math.Max(1, Cfg.I(row, 1));
					if (isMine(b.cfgId)) b.production = 0;
				} else if (it is Def d) {
					if (d.upgradeEnd > 0) finish(p, d, t);
					string[] row = cfg.structureRow(true, d.cfgId, d.level + 1);
					change(p, Cfg.price(row, 2), -1);
					d.upgradeEnd = t + Math.Max(1, Cfg.I(row, 1));
				}
				break;
			}
			case ActionEnum.STRUCTURE_MOVE:	// itemId;x;y
				it = item(p, num(a, 0));
				if (it is Bld mb) { mb.x = flo(a, 1); mb.y = flo(a, 2); }
				if (it is Def md) { md.x = flo(a, 1); md.y = flo(a, 2); }
				break;
			case ActionEnum.STRUCTURE_CANCEL: {	// itemId;metal;diamond;zion (the refund)
				change(p, new[] { num(a, 1), num(a, 2), num(a, 3) }, 1);
				it = item(p, num(a, 0));
				if (it is Deb deb) deb.upgradeEnd = 0;
				else if (it is Bld b) {
					if (b.upgradeEnd > 0) {
						b.upgradeEnd = 0;
						b.productionTime = now;
						if (b.level == 0) p.buildings.Remove(b);	// later itemIds move down, as in Region.removeBaseStructure
					} else if (b.workKind != 0) {
						b.workKind = 0;
						b.queue.Clear();
					}
				} else if (it is Def d && d.upgradeEnd > 0) {
					d.upgradeEnd = 0;
					if (d.level == 0) p.defenses.Remove(d);
				}
				break;
			}
			case ActionEnum.STRUCTURE_BUY:	// itemId;rubits;"<price> on <available>": finish now
				change(p, new[] { 0, 0, 0, num(a, 1) }, -1);
				it = item(p, num(a, 0));
				if (it is Bld bb && bb.upgradeEnd == 0 && bb.workKind != 0) completeWork(p, bb, now);
				else if ((it as Bld)?.upgradeEnd > 0 || (it as Def)?.upgradeEnd > 0 || (it as Deb)?.upgradeEnd > 0) finish(p, it, now);
				break;
			case ActionEnum.COLLECT: {	// itemId;amount;deltaSecondsLog
				if (item(p, num(a, 0)) is Bld b && isMine(b.cfgId)) {
					int amount = num(a, 1);
					b.production = Math.Max(0, production(b, now) - amount);
					b.productionTime = now;
					int[] r = new int[3];
					r[b.cfgId - 4] = amount;
					change(p, r, 1);
				}
				break;
			}
			case ActionEnum.COLLECT_TRAINING: {	// xp (MotherShip.addTrainingExperience)
				Bld ms = p.building(3);
				if (ms != null) ms.production = 0;
				if (num(a, 0) > 0) {
					p.msTrainingCount++;
					p.msXpPoints += num(a, 0);
					int next = msNextXp(p.msXpLevel + 1);
					if (next <= p.msXpPoints) {
						p.msXpPoints -= next;
						p.msXpLevel++;
					}
				}
				break;
			}
			case ActionEnum.SHIPS_CREATE: {	// shipId;qty
				int ship = num(a, 0), qty = num(a, 1);
				change(p, shipPrice(p, ship, qty), -1);
				CfgEntity e = cfg.get(cfg.ships, ship);
				Bld hangar = e == null ? null : p.building(Cfg.I(e.root, 10));
				if (hangar == null) {
					addShips(p, ship, qty);
				} else {
					if (hangar.workKind != 4 || hangar.queue.Count == 0) {
						hangar.workKind = 4;
						hangar.queue.Clear();
						hangar.queueStart = t;
					}
					int n = hangar.queue.Count;
					if (n >= 2 && hangar.queue[n - 2] == ship) hangar.queue[n - 1] += qty;
					else hangar.queue.AddRange(new[] { ship, qty });
				}
				break;
			}
			case ActionEnum.SHIPS_CANCEL: {	// queueIndex;shipId;qty: unbuilt units are refunded in full
				int index = num(a, 0), ship = num(a, 1);
				CfgEntity e = cfg.get(cfg.ships, ship);
				Bld hangar = e == null ? null : p.building(Cfg.I(e.root, 10));
				if (hangar != null && hangar.workKind == 4 && 2 * index + 1 < hangar.queue.Count && hangar.queue[2 * index] == ship) {
					int qty = Math.Min(num(a, 2), hangar.queue[2 * index + 1]);
					change(p, shipPrice(p, ship, qty), 1);
					hangar.queue[2 * index + 1] -= qty;
					if (hangar.queue[2 * index + 1] <= 0) {
						hangar.queue.RemoveRange(2 * index, 2);
						if (index == 0) hangar.queueStart = t;
					}
					if (hangar.queue.Count == 0) hangar.workKind = 0;
				}
				break;
			}
			case ActionEnum.SHIPS_REMOVE:	// shipId;qty
				addShips(p, num(a, 0), -num(a, 1));
				break;
			case ActionEnum.TECHNOLOGY_UPGRADE: {	// techId: the laboratory works on it
				int tech = num(a, 0);
				if (tech < 1 || tech > p.technologies.Count) break;
				Bld lab = p.building(10);
				if (lab != null && lab.workKind != 0) completeWork(p, lab, t);
				int level = p.technologies[tech - 1] + 1;
				change(p, techPrice(tech, level), -1);
				CfgEntity e = cfg.get(cfg.technologies, tech);
				if (lab == null) {
					p.technologies[tech - 1] = level;
				} else {
					lab.workKind = 1;
					lab.workId = tech;
					lab.workLevel = level;
					lab.workEnd = t + Math.Max(1, Cfg.I(e.row(level - 2), 1));
				}
				break;
			}
			case ActionEnum.MS_COMPONENT_UPGRADE: {	// componentId
				int comp = num(a, 0);
				Bld ms = p.building(3);
				CfgEntity e = cfg.get(cfg.msComponents, comp);
				if (ms == null || e == null || comp > p.msComponents.Count) break;
				if (ms.workKind != 0) completeWork(p, ms, t);
				int level = p.msComponents[comp - 1] + 1;
				change(p, Cfg.price(e.row(level - 1), 2), -1);
				ms.workKind = 2;
				ms.workId = comp;
				ms.workLevel = level;
				ms.workEnd = t + Math.Max(1, Cfg.I(e.row(level - 1), 1));
				break;
			}
			case ActionEnum.MOTHER_TRAINING: {
				Bld ms = p.building(3);
				if (ms == null) break;
				if (ms.workKind != 0) completeWork(p, ms, t);
				string[] row = msLevel(ms.level);
				change(p, new[] { 0, Cfg.I(row, 4), 0 }, -1);
				ms.workKind = 3;
				ms.workEnd = t + Math.Max(1, Cfg.I(row, 5));
				break;
			}
			case ActionEnum.MS_BUY_ABILITY: {	// abilityId;packageId;"<price> on <available>"
				int ability = num(a, 0), package = num(a, 1);
				if (ability < 1 || ability > cfg.msAbilities.Count || ability > p.msAbilities.Count) break;
				change(p, new[] { 0, 0, 0, sentPrice(a, 2) }, -1);
				bool timed = cfg.msAbilities[ability - 1].ElementAtOrDefault(4) == "1";
				if (timed) {
					if (p.msAbilityBought > 0 && now - p.msAbilityBought >= p.msAbilities[ability - 1]) {
						p.msAbilities[ability - 1] = 0;
						p.msAbilityBought = 0;
					}
					if (p.msAbilityBought == 0) p.msAbilityBought = now;
				}
				p.msAbilities[ability - 1] += timed ? (package == 1 ? 259200 : package == 2 ? 1036800 : 2592000) : (package == 1 ? 5 : package == 2 ? 20 : 50);
				break;
			}
			case ActionEnum.SHIELD_UPGRADE: {	// itemId
				if (item(p, num(a, 0)) is Def d && cfg.shields.Count > 0) {
					d.shieldLevel++;
					int[] price = Cfg.price(cfg.shields[0].row(d.shieldLevel - 1), 1);
					change(p, price, -1);
					addXp(p, Cfg.xpOf(price));
				}
				break;
			}
			case ActionEnum.MARKET_TRADE: {	// payMetal;payDiamond;payZion;gotMetal;gotDiamond;gotZion
				int[] pay = { num(a, 0), num(a, 1), num(a, 2) }, got = { num(a, 3), num(a, 4), num(a, 5) };
				change(p, pay, -1);
				change(p, got, 1);
				for (int i = 0; i < 3; i++) p.marketStock[i] = Math.Max(0, p.marketStock[i] - got[i]);
				p.marketTotalTrade += pay.Sum();
				break;
			}
			case ActionEnum.BUY_PRICE:	// metal;diamond;zion;"<rubits> on <available>"
				change(p, new[] { 0, 0, 0, sentPrice(a, 3) }, -1);
				change(p, new[] { num(a, 0), num(a, 1), num(a, 2) }, 1);
				break;
			case ActionEnum.BUY_PROTECTION: {	// packageId;"<price> on <available>"
				string[] pack = cfg.shieldPackages.ElementAtOrDefault(num(a, 0) - 1) ?? new string[0];
				change(p, new[] { 0, 0, 0, sentPrice(a, 1) }, -1);
				p.protectionEnd = Math.Max(p.protectionEnd, now) + Cfg.I(pack, 1) * 86400L;
				p.protectionCoolEnd = now + Cfg.I(pack, 2) * 86400L;
				p.protectionPackage = num(a, 0);
				break;
			}
			case ActionEnum.COLLECT_CAMPAIGN: {	// campaignId: the step's rubits, next step
				int campaign = num(a, 0);
				CfgEntity e = cfg.get(cfg.campaigns, campaign);
				if (e == null || campaign > p.campaignSteps.Count) break;
				change(p, new[] { 0, 0, 0, Cfg.I(e.row(p.campaignSteps[campaign - 1] - 1), 2) }, 1);
				p.campaignSteps[campaign - 1]++;
				break;
			}
			case ActionEnum.TUTORIAL:
				p.tutorialStep = num(a, 0);
				break;
			case ActionEnum.CHANGE_NICK:
				if (p.name != "") p.nickChanges++;
				p.name = clean(string.Join(" ", a));
				break;
			case ActionEnum.FLEET_RELOAD_SETTING:
				p.fleetReload = num(a, 0);
				break;
			default:
				return social(c, p, id, action, a, now);
		}
		return line(id, action);
	}

	// MotherShip.getNextExperienceLevelPoints
	static int msNextXp(int level) {
		if (level <= 0) return 0;
		int v = (int)Math.Round(Math.Pow(1.4f, level - 1) * 30), factor = 1;
		while (v / factor >= 100) factor *= 10;
		return v / factor * factor;
	}
}
