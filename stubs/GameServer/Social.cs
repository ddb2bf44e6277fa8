// Stand-in for the game's server: replies read by the client's screens (settings, daily bonus, profile, statistics,
// alliances, chat, reports, train zones) and the opponents handed out for combat.
using System;
using System.Collections.Generic;
using System.Linq;

static partial class GameServer {
	static string social(Conn c, Player p, string id, ActionEnum action, string[] a, long now) {
		switch (action) {
			case ActionEnum.CHECK_CONNECTION:
				return line(id, ActionEnum.ATTACK_START);
			case ActionEnum.SETTINGS:
				return line(id, ActionEnum.SETTINGS, p.fleetReload == 1, p.nickChanges == 0);
			case ActionEnum.STORE_TOKEN:	// no Play Games account is ever linked here
				return line(id, ActionEnum.SOCIAL_CONNECT, 0);
			case ActionEnum.CHANGE_LANGUAGE:
				p.langId = num(a, 0) == 1 ? 1 : 0;
				return line(id, ActionEnum.VISIT);
			case ActionEnum.BUY_RUBITS:	// packageId;store;transactionId;token: never verified here, so never credited: -1 leaves it pending
				return line(id, ActionEnum.IAP_MSG, -1, a.ElementAtOrDefault(2) ?? "");
			case ActionEnum.RETRIEVE_DAILY_BONUS:
				if (now >= p.dailyBonusAt) return line(id, ActionEnum.DAILY_BONUS, 1, p.buildingLevel(1) >= 9 ? 2 : 1, cfg.leagueOf(p.medals));
				return line(id, ActionEnum.DAILY_BONUS, 0, Math.Max(1, p.dailyBonusAt - now));
			case ActionEnum.COLLECT_DAILY_BONUS: {	// CollectedBonusEnum 1 metal, 2 diamond, 3 zion, 4 rubits of the league's bonus
				string[] league = cfg.leagues.ElementAtOrDefault(cfg.leagueOf(p.medals) - 1) ?? new string[0];
				int kind = num(a, 0);
				if (kind >= 1 && kind <= 4) {
					int[] r = new int[4];
					r[kind - 1] = Cfg.I(league, 2 + kind);
					change(p, r, 1);
				}
				p.dailyBonusAt = now + 86400;
				return line(id, ActionEnum.DAILY_COLLECT, 1, 86400);
			}
			case ActionEnum.PROFILE:
				return profile(id, store.get(num(a, 0)), num(a, 0));
			case ActionEnum.USER_STATISTICS: {	// sort: 2 xp, else (0 the default, 1) medals; the reply names the sort applied
				int sort = num(a, 0) == 2 ? 2 : 1;
				var rows = new List<object> { sort };
				foreach (Player x in store.players.Values.Where(x => x.name != "" || x == p)
						.OrderByDescending(x => sort == 2 ? x.xpLevel * 1000000L + x.xpPoints : x.medals).ThenBy(x => x.id).Take(50)) {
					Alliance al = store.alliance(x.allianceId);
					rows.Add(at(x.id, clean(x.name), al == null ? 0 : al.id, al == null ? "" : clean(al.name), x.xpLevel, x.medals));
				}
				return line(id, ActionEnum.RESULT, rows.ToArray());
			}
			case ActionEnum.ALLIANCE_STATISTICS:
			case ActionEnum.ALLIANCE_JOIN_STATISTICS: {
				bool join = action == ActionEnum.ALLIANCE_JOIN_STATISTICS;
				var rows = store.world.alliances.Where(al => !join || canJoin(p, al))
					.OrderByDescending(medalsOf).Take(50).Select(al => (object)at(al.id, clean(al.name), al.members.Count, medalsOf(al)));
				return line(id, join ? ActionEnum.ALLIANCE_JOIN_STATS : ActionEnum.ALLIANCE_STATS, rows.ToArray());
			}
			case ActionEnum.ALLIANCE:
				return allianceInfo(id, p, store.alliance(num(a, 0)));
			case ActionEnum.ALLIANCE_JOIN: {	// 0 error, 1 success, 2 the alliance changed (now closed or asking more), 3 full
				Alliance al = store.alliance(num(a, 0));
				int result = al == null || p.allianceId != 0 || p.name == "" ? 0 : al.members.Count >= maxMembers() ? 3 : canJoin(p, al) ? 1 : 2;
				if (result == 1) {
					join(p, al, 0);
					allianceChat(p, al, "3;" + clean(p.name));
				}
				return line(id, ActionEnum.ALLIANCE_JOIN, result, num(a, 0));
			}
			case ActionEnum.ALLIANCE_CREATE: {	// name;status;xpReq;medalsReq;privateText
				string name = clean(a.ElementAtOrDefault(0));
				if (p.allianceId != 0 || name.Length < 2 || store.world.alliances.Any(x => x.name.Equals(name, StringComparison.OrdinalIgnoreCase)))
					return line(id, ActionEnum.ALLIANCE_FLAG, 0);
				var al = new Alliance { id = store.world.nextAllianceId++, name = name, superAdminId = p.id,
					month = DateTime.UtcNow.Month, year = DateTime.UtcNow.Year };
				editAlliance(al, a, 1);
				store.world.alliances.Add(al);
				join(p, al, 2);
				allianceChat(p, al, "1;" + name);
				return line(id, ActionEnum.ALLIANCE_FLAG, al.id, al.name, 2);
			}
			case ActionEnum.ALLIANCE_EDIT: {	// status;xpReq;medalsReq;privateText
				Alliance al = store.alliance(p.allianceId);
				if (al != null && p.allianceRole > 0) {
					editAlliance(al, a, 0);
					allianceChat(p, al, "2");
				}
				return line(id, action);
			}
			case ActionEnum.ALLIANCE_LEAVE: {
				Alliance al = store.alliance(p.allianceId);
				if (al != null) {
					allianceChat(p, al, "7;" + clean(p.name));
					leave(p, al);
				}
				return line(id, ActionEnum.ALLIANCE_LEFT, 0, "", 0);
			}
			case ActionEnum.ALLIANCE_ROLE_EDIT: {	// userId;role (2: the super admin hands over)
				Alliance al = store.alliance(p.allianceId);
				Player m = store.get(num(a, 0));
				int role = Math.Max(0, Math.Min(2, num(a, 1)));
				if (al != null && m != null && m.allianceId == al.id && p.allianceRole > 0) {
					if (role == 2) {
						al.superAdminId = m.id;
						setRole(p, al, 1);
					}
					setRole(m, al, role);
					allianceChat(p, al, "4;" + role + ";" + clean(m.name));
					foreach (Conn o in online(m.id)) push(o, ActionEnum.ALLIANCE_LEFT, al.id, al.name, role);
				}
				return line(id, action);
			}
			case ActionEnum.ALLIANCE_KICK: {	// userId;message
				Alliance al = store.alliance(p.allianceId);
				Player m = store.get(num(a, 0));
				if (al != null && m != null && m.allianceId == al.id && m.id != al.superAdminId && p.allianceRole > 0) {
					string reason = clean(string.Join(" ", a.Skip(1)));
					allianceChat(p, al, reason == "" ? "5;" + clean(m.name) : "6;" + clean(m.name) + ";" + reason);
					leave(m, al);
					privateMessage(m, reason == "" ? 2 : 3, reason == "" ? al.name : al.name + ";" + reason);
					foreach (Conn o in online(m.id)) push(o, ActionEnum.ALLIANCE_LEFT, 0, "", 0);
					store.save(m);
				}
				return line(id, action);
			}
			case ActionEnum.CHAT_LOAD: {	// the ack first, then the history as pushes
				Alliance al = store.alliance(p.allianceId);
				foreach (ChatMsg m in store.world.chat.Where(m => m.viewId == 0).Skip(Math.Max(0, store.world.chat.Count(m => m.viewId == 0) - 30)))
					push(c, ActionEnum.CHAT_ACK, chatFields(m));
				if (al != null)
					foreach (ChatMsg m in store.world.chat.Where(m => m.viewId == al.id).Reverse().Take(30).Reverse())
						push(c, ActionEnum.CHAT_ACK, chatFields(m));
				foreach (ChatMsg m in p.inbox.Skip(Math.Max(0, p.inbox.Count - 10)))
					push(c, ActionEnum.RANKING_MESSAGE, m.id, m.type, m.time, m.text);
				return line(id, ActionEnum.CHAT_LOAD);
			}
			case ActionEnum.SEND_CHAT_MESSAGE: {	// 1 alliance / 0 global;text (may hold ';')
				Alliance al = num(a, 0) == 1 ? store.alliance(p.allianceId) : null;
				string text = string.Join(";", a.Skip(1)).Replace("\n", " ").Replace("\r", " ");
				if (text.Trim() != "") addChat(new ChatMsg { viewId = al == null ? 0 : al.id, userId = p.id, userName = clean(p.name),
					league = cfg.leagueOf(p.medals), time = now, text = text });
				return line(id, action);
			}
			case ActionEnum.ATTACK_REPORTS:
				return line(id, ActionEnum.ATTACK_REPORT, store.world.reports.Where(r => r.attackerId == p.id).Reverse().Take(30)
					.Select(r => (object)reportFields(r, true)).ToArray());
			case ActionEnum.DEFENSE_REPORTS: {
				var rows = store.world.reports.Where(r => r.defenderId == p.id).Reverse().Take(30).Select(r => (object)reportFields(r, false)).ToArray();
				foreach (Report r in store.world.reports.Where(r => r.defenderId == p.id)) r.isNew = false;
				p.newReports = false;
				store.saveWorld();
				return line(id, ActionEnum.DEFENSE_REPORT, rows);
			}
			case ActionEnum.CHECK_REVENGE: {	// 0: a shield (or nobody), else the target's id
				Player target = store.get(num(a, 0));
				return line(id, ActionEnum.CHECK_REVENGE, target == null || target.protectionEnd > now ? 0 : target.id);
			}
			case ActionEnum.TRAIN_ZONE_STATUS: {	// remaining life (1 = untouched) and loot per zone
				var rows = new List<object>();
				for (int z = 1; z <= TRAIN_ZONES; z++) {
					int[] loot = zoneLoot(z);
					rows.Add(at(1f - p.trainZoneDamage.ElementAtOrDefault(z - 1), loot[0], loot[1], loot[2], loot[3]));
				}
				return line(id, ActionEnum.TRAIN_ZONE, rows.ToArray());
			}
			case ActionEnum.COMBAT_TARGET:	// each search is paid (CombatManager.getAttackPrice: HQ level² × 100 metal)
				change(p, new[] { p.buildingLevel(1) * p.buildingLevel(1) * 100, 0, 0 }, -1);
				return combatTarget(c, p, id, action, pickTarget(c, p, now));
			case ActionEnum.COMBAT_RESULT:
				return combatResult(c, p, id, a, now);
			case ActionEnum.COMBAT_REVENGE: {	// reportId;userId
				Player target = store.get(num(a, 1));
				if (target == null || online(target.id).Any()) return line(id, ActionEnum.REVENGE_TARGET_ONLINE, 0);
				Report r = store.world.reports.FirstOrDefault(x => x.id == num(a, 0));
				if (r != null) r.revenged = true;
				store.saveWorld();
				return combatTarget(c, p, id, action, target);
			}
			case ActionEnum.COMBAT_OWN_REGION:
				return line(id, ActionEnum.COMBAT_OWN_REGION, new object[] { 1 }.Concat(defenseFields(p.defenses)).ToArray());
			case ActionEnum.COMBAT_DAILY_TARGET: {
				int hq = Math.Max(1, p.buildingLevel(1));
				var rnd = new Random((int)(now / 86400) * 31 + p.id);
				return line(id, ActionEnum.COMBAT_DAILY_TARGET, new object[] { 1, p.dailyTargetDamage, 600 * hq, 400 * hq, hq >= 9 ? 10 * hq : 0, 5 }
					.Concat(defenseFields(botDefenses(rnd, hq + 1))).ToArray());
			}
			case ActionEnum.COMBAT_TRAIN_TARGET: {	// zoneId
				int zone = Math.Max(1, Math.Min(TRAIN_ZONES, num(a, 0)));
				int[] loot = zoneLoot(zone);
				return line(id, ActionEnum.COMBAT_TRAIN_TARGET, new object[] { 1, zone, p.trainZoneDamage.ElementAtOrDefault(zone - 1),
					loot[0], loot[1], loot[2], loot[3] }.Concat(defenseFields(botDefenses(new Random(zone * 7919), zone))).ToArray());
			}
			case ActionEnum.EXCEPTION:
			case ActionEnum.DEBUG:
			default:	// anything else: an ack with the same id
				return line(id, action);
		}
	}

	// ---- profile and alliances ----
	static string profile(string id, Player x, int userId) {
		if (x == null) x = new Player { id = userId, name = "?", technologies = cfg.technologies.Select(_ => 1).ToList() };
		else advance(x, unixNow());
		Alliance al = store.alliance(x.allianceId);
		Bld bunker = x.building(13);
		var f = new List<object> { x.id, clean(x.name), al == null ? 0 : al.id, al == null ? "" : clean(al.name), x.xpLevel, cfg.leagueOf(x.medals),
			x.medals, x.buildingLevel(1), x.buildingLevel(3), x.buildingLevel(14), x.buildingLevel(15), x.buildingLevel(16),
			bunker == null || bunker.level == 0 ? 0 : Cfg.I(cfg.structureRow(false, 13, bunker.level), 9),
			x.attacksWon, x.defensesWon, x.currentTrainZone, x.stealMetal, x.stealDiamond, x.stealZion,
			x.technologies.Count > 0 ? string.Join("@", x.technologies) : "0" };
		if (x.building(3) != null)
			f.AddRange(new object[] { clean(x.msName), x.msXpLevel, x.msComponents.Count > 0 ? string.Join("@", x.msComponents) : "0" });
		return line(id, ActionEnum.USER_DATA, f.ToArray());
	}

	static int maxMembers() { return cfg.prop("ALLIANCE_MAX_MEMBERS", 50); }
	static int medalsOf(Alliance al) { return al.members.Sum(m => store.get(m.userId)?.medals ?? 0); }
	static bool canJoin(Player p, Alliance al) {
		return p.allianceId == 0 && p.name != "" && al.status == 0 && al.members.Count < maxMembers()
			&& p.medals >= al.medalsRequired && p.xpLevel >= al.xpRequired;
	}

	// USER_ALLIANCE: id;name;superAdminId;myRole;status;xpReq;medalsReq;month;year;count;members…;[private text]
	static string allianceInfo(string id, Player p, Alliance al) {
		if (al == null) return line(id, ActionEnum.USER_ALLIANCE, 0);
		int myRole = p.allianceId == al.id ? p.allianceRole : -1;
		var f = new List<object> { al.id, clean(al.name), al.superAdminId, myRole, al.status, al.xpRequired, al.medalsRequired, al.month, al.year, al.members.Count };
		foreach (Member m in al.members) {
			Player x = store.get(m.userId);
			f.Add(at(m.userId, clean(x?.name), x?.medals ?? 0, x?.xpLevel ?? 1, m.role));
		}
		if (myRole >= 0) f.Add(al.privateText);
		return line(id, ActionEnum.USER_ALLIANCE, f.ToArray());
	}

	static void editAlliance(Alliance al, string[] a, int first) {
		al.status = num(a, first) == 1 ? 1 : 0;
		al.xpRequired = num(a, first + 1);
		al.medalsRequired = num(a, first + 2);
		al.privateText = string.Join(";", a.Skip(first + 3)).Replace("\n", " ").Replace("\r", " ");
	}

	static void join(Player p, Alliance al, int role) {
		al.members.RemoveAll(m => m.userId == p.id);
		al.members.Add(new Member { userId = p.id, role = role });
		p.allianceId = al.id;
		p.allianceRole = role;
		store.saveWorld();
	}

	static void setRole(Player p, Alliance al, int role) {
		p.allianceRole = role;
		foreach (Member m in al.members.Where(m => m.userId == p.id)) m.role = role;
		store.save(p);
		store.saveWorld();
	}

	// the super admin's place goes to the next member; an empty alliance is closed
	static void leave(Player p, Alliance al) {
		al.members.RemoveAll(m => m.userId == p.id);
		p.allianceId = 0;
		p.allianceRole = 0;
		if (al.members.Count == 0) {
			store.world.alliances.Remove(al);
		} else if (al.superAdminId == p.id) {
			Member next = al.members.OrderByDescending(m => m.role).First();
			al.superAdminId = next.userId;
			Player np = store.get(next.userId);
			if (np != null) setRole(np, al, 2);
		}
		store.saveWorld();
	}

	// ---- chat ----
	// CHAT_ACK: id;viewId;userId;league;userName;system;time;text - the sender's league id, whose icon the chat line shows
	// (ChatMessage.init; ChatController names the field userLevel, but no level maps to a league)
	static object[] chatFields(ChatMsg m) {
		return new object[] { m.id, m.viewId, m.userId, m.league, m.userName, m.system, m.time, m.text };
	}

	static void addChat(ChatMsg m) {
		m.id = store.world.nextChatId++;
		store.world.chat.Add(m);
		if (store.world.chat.Count > 300) store.world.chat.RemoveAt(0);
		store.saveWorld();
		foreach (Conn o in conns.Where(o => o.player != null && (m.viewId == 0 || o.player.allianceId == m.viewId)))
			push(o, ActionEnum.CHAT_ACK, chatFields(m));
	}

	// a system line of the alliance chat: "<Alliance.MessageType>;args"
	static void allianceChat(Player p, Alliance al, string text) {
		addChat(new ChatMsg { viewId = al.id, userId = p.id, userName = clean(p.name), league = cfg.leagueOf(p.medals), system = true,
			time = unixNow(), text = text });
	}

	// a private message (ChatMessage.PrivateType), kept in the player's inbox and pushed when online
	static void privateMessage(Player p, int type, string text) {
		var m = new ChatMsg { id = store.world.nextChatId++, type = type, time = unixNow(), text = text };
		p.inbox.Add(m);
		if (p.inbox.Count > 30) p.inbox.RemoveAt(0);
		store.saveWorld();
		foreach (Conn o in online(p.id)) push(o, ActionEnum.RANKING_MESSAGE, m.id, m.type, m.time, m.text);
	}

	// ---- reports: metal@diamond@zion@id@userId@name@alliance@medals@damage@attackerMedals@seconds@isNew@isRevenge@revenged@canRevenge[@ships] ----
	static string reportFields(Report r, bool forAttacker) {
		Player other = store.get(forAttacker ? r.defenderId : r.attackerId);
		Alliance al = other == null ? null : store.alliance(other.allianceId);
		string name = forAttacker ? (other == null ? r.defenderName : clean(other.name)) : clean(other?.name);
		int medals = forAttacker ? r.defenderMedals : other?.medals ?? 0;
		string s = at(r.metal, r.diamond, r.zion, r.id, forAttacker ? r.defenderId : r.attackerId, name == "" ? "-" : name,
			al == null ? "" : clean(al.name), medals, r.damage, r.attackerMedals, r.time, !forAttacker && r.isNew, r.isRevenge, r.revenged,
			!forAttacker && !r.revenged && other != null);
		return r.ships == "" ? s : s + "@" + r.ships;
	}

	// ---- combat: the opponents ----
	static int[] zoneLoot(int zone) { return new[] { 400 * zone, 250 * zone, zone >= 5 ? 5 * zone : 0, zone % 3 == 0 ? 2 : 0 }; }

	static IEnumerable<object> defenseFields(IEnumerable<Def> defenses) {
		return defenses.Where(d => d.level > 0).Select(d => (object)at(d.cfgId, d.level, d.shieldLevel, d.x, d.y));
	}

	// a generated base: the generator in the middle and some defenses its headquarters level allows
	static List<Def> botDefenses(Random rnd, int hq) {
		var list = new List<Def>();
		var grid = new Grid();
		var kinds = cfg.defenses.Where(d => d.id > 1 && Cfg.I(d.root, 7) <= Math.Max(1, hq)).ToList();
		if (kinds.Count == 0) kinds = cfg.defenses.Where(d => d.id > 1).Take(2).ToList();
		if (cfg.defense(1) != null) kinds.Insert(0, cfg.defense(1));
		int count = kinds.Count < 2 ? kinds.Count : 1 + Math.Min(12, 2 + hq);
		for (int i = 0; i < count; i++) {
			CfgEntity e = i == 0 ? kinds[0] : kinds[1 + rnd.Next(kinds.Count - 1)];	// one generator
			int[] size = cfg.size(true, e.id);
			float[] pos = grid.place(size[0], size[1]);
			list.Add(new Def { cfgId = e.id, level = Math.Max(1, Math.Min(e.rows.Count, hq - rnd.Next(2))), x = pos[0], y = pos[1] });
		}
		return list;
	}

	// another player's base (not protected, not online, not the last one), else a generated one
	static Player pickTarget(Conn c, Player p, long now) {
		var candidates = store.players.Values.Where(x => x.id != p.id && x.protectionEnd <= now && x.buildingLevel(1) > 0
			&& x.defenses.Any(d => d.level > 0) && !online(x.id).Any() && c.lastTargetId != x.id).ToList();
		Player target = candidates.Count == 0 ? null : candidates[new Random().Next(candidates.Count)];
		c.lastTargetId = target == null ? 0 : target.id;
		return target;
	}

	// ATTACK/REVENGE_TARGET: 1;userId;xpLevel;hqLevel;leagueId;medals;name;allianceName;m;d;z;r;defenses (a quarter of its resources is the loot)
	static string combatTarget(Conn c, Player p, string id, ActionEnum action, Player target) {
		endAttack(c);
		if (target != null) {
			c.attackedId = target.id;
			c.attackEnd = unixNow() + FIGHT_SECONDS;
			advance(target, unixNow());
			store.save(target);
			Alliance al = store.alliance(target.allianceId);
			return line(id, action, new object[] { 1, target.id, target.xpLevel, target.buildingLevel(1), cfg.leagueOf(target.medals), target.medals,
				clean(target.name), al == null ? "" : clean(al.name), target.metal / 4, target.diamond / 4, target.zion / 4, 0 }
				.Concat(defenseFields(target.defenses)).ToArray());
		}
		int hq = Math.Max(1, p.buildingLevel(1));
		var rnd = new Random();
		return line(id, action, new object[] { 1, 0, Math.Max(1, p.xpLevel + rnd.Next(-1, 2)), hq, cfg.leagueOf(p.medals), p.medals, "BOT", "",
			500 * hq + rnd.Next(500), 300 * hq + rnd.Next(300), hq >= 9 ? 10 * hq : 0, 0 }.Concat(defenseFields(botDefenses(rnd, hq))).ToArray());
	}

	// a player base handed out is under attack until the fight's result, another target, the attacker's return home or his
	// connection's end, or FIGHT_SECONDS (the client's fight has no time limit: the stand-in's bound, so that an attacker idling
	// in the fight does not hold the base); its owner, if he loaded meanwhile, waits on the under-attack screen until UNDER_ATTACK
	const int FIGHT_SECONDS = 180;

	static void endAttack(Conn c) {
		if (c.attackedId > 0 && c.attackEnd > unixNow())
			foreach (Conn o in online(c.attackedId)) push(o, ActionEnum.UNDER_ATTACK);
		c.attackedId = 0;
	}

	// ==== the fight's result (CombatManager.save) ====
	// target;targetId;damage;lootM;lootD;lootZ;gainM;gainD;gainZ;medalsDif;motherLife;motherXp;abilitiesUsed a@b..;seconds[;cfgId@qty@level]...
	// target = the combat reply's action (30 player/bot, 31 revenge, 32 own base, 33 daily, 34 train zone); targetId = user id or zone
	static string combatResult(Conn c, Player p, string id, string[] a, long now) {
		var target = (ActionEnum)num(a, 0);
		int targetId = num(a, 1), medalsDif = num(a, 9);
		float damage = flo(a, 2);
		int[] loot = { num(a, 3), num(a, 4), num(a, 5) }, gain = { num(a, 6), num(a, 7), num(a, 8) };
		bool regular = target == ActionEnum.COMBAT_TARGET || target == ActionEnum.COMBAT_REVENGE, victory = damage >= 0.5f;
		string ships = string.Join("@", a.Skip(14));
		if (target != ActionEnum.COMBAT_OWN_REGION) {
			change(p, gain, 1);
			p.stealMetal += gain[0];
			p.stealDiamond += gain[1];
			p.stealZion += gain[2];
		}
		// the ships sent are gone; the mothership comes back damaged (a repair) with the xp it earned; abilities are spent
		var lost = new List<int>();
		foreach (string entry in a.Skip(14)) {
			string[] e = entry.Split('@');
			if (num(e, 0) >= 1 && num(e, 0) <= p.ships.Count) {
				int qty = Math.Min(num(e, 1), p.ships[num(e, 0) - 1]);
				addShips(p, num(e, 0), -qty);
				lost.AddRange(new[] { num(e, 0), qty });
			}
		}
		Bld ms = p.building(3);
		if (ms != null && a.Skip(14).Any(x => x.StartsWith("100@"))) {
			p.msXpPoints += num(a, 11);
			for (int next = msNextXp(p.msXpLevel + 1); next > 0 && p.msXpPoints >= next; next = msNextXp(p.msXpLevel + 1)) {
				p.msXpPoints -= next;
				p.msXpLevel++;
			}
			float life = flo(a, 10);
			if (life < 1f && ms.workKind == 0 && ms.upgradeEnd == 0) {
				ms.workKind = 5;
				ms.workEnd = now + Math.Max(60, (int)((1f - life) * 600 * Math.Max(1, ms.level)));
			}
		}
		string[] used = (a.ElementAtOrDefault(12) ?? "").Split('@');
		for (int i = 0; i < used.Length && i < p.msAbilities.Count && i < cfg.msAbilities.Count; i++)
			if (cfg.msAbilities[i].ElementAtOrDefault(4) != "1") p.msAbilities[i] = Math.Max(0, p.msAbilities[i] - num(used, i));
		if (p.fleetReload == 1 && lost.Count > 0) p.fleetReloadResult = reloadFleet(p, lost, now);
		if (regular) {
			p.lastMedals = p.medals;
			p.medals = Math.Max(0, p.medals + medalsDif);
			if (victory) p.attacksWon++;
			if (p.protectionEnd > now) p.protectionEnd -= Math.Max(3600, (long)Math.Ceiling((p.protectionEnd - now) / 3600f / 4) * 3600);
			Player d = targetId > 0 ? store.get(targetId) : null;
			Alliance al = d == null ? null : store.alliance(d.allianceId);
			store.world.reports.Add(new Report { id = store.world.nextReportId++, attackerId = p.id, defenderId = d?.id ?? 0,
				defenderName = d == null ? "BOT" : clean(d.name), defenderAlliance = al == null ? "" : clean(al.name), defenderMedals = d?.medals ?? 0,
				attackerMedals = p.medals, metal = loot[0], diamond = loot[1], zion = loot[2], damage = damage, time = now,
				isRevenge = target == ActionEnum.COMBAT_REVENGE, ships = ships });
			if (store.world.reports.Count > 500) store.world.reports.RemoveAt(0);
			if (d != null) {
				advance(d, now);
				change(d, loot, -1);
				d.newReports = true;
				d.medals = Math.Max(0, d.medals + (victory ? -1 : 2));
				if (!victory) d.defensesWon++;
				store.save(d);
			}
			store.saveWorld();
			endAttack(c);
		} else if (target == ActionEnum.COMBAT_DAILY_TARGET) {
			p.dailyTargetDamage = Math.Max(p.dailyTargetDamage, damage);
		} else if (target == ActionEnum.COMBAT_TRAIN_TARGET && targetId >= 1 && targetId <= p.trainZoneDamage.Count) {
			p.trainZoneDamage[targetId - 1] = Math.Max(p.trainZoneDamage[targetId - 1], damage);
			p.currentTrainZone = 0;	// the zones won
			while (p.currentTrainZone < TRAIN_ZONES && p.trainZoneDamage[p.currentTrainZone] >= 0.5f) p.currentTrainZone++;
		}
		return line(id, ActionEnum.COMBAT_RESULT);
	}

	// the "fleet reload" setting: the lost ships go back into their hangars' queues when affordable (RebuildResultEnum)
	static int reloadFleet(Player p, List<int> lost, long now) {
		int wanted = 0, queued = 0;
		for (int i = 0; i + 1 < lost.Count; i += 2) {
			int ship = lost[i];
			CfgEntity e = cfg.get(cfg.ships, ship);
			Bld hangar = e == null ? null : p.building(Cfg.I(e.root, 10));
			if (hangar == null || hangar.level == 0 || hangar.upgradeEnd > 0 || (hangar.workKind != 0 && hangar.workKind != 4)) continue;
			wanted += lost[i + 1];
			int[] unit = shipPrice(p, ship, 1), have = { p.metal, p.diamond, p.zion };
			int qty = lost[i + 1];
			for (int r = 0; r < 3; r++) if (unit[r] > 0) qty = Math.Min(qty, have[r] / unit[r]);
			if (qty <= 0) continue;
			change(p, shipPrice(p, ship, qty), -1);
			if (hangar.workKind != 4 || hangar.queue.Count == 0) {
				hangar.workKind = 4;
				hangar.queue.Clear();
				hangar.queueStart = now;
			}
			hangar.queue.AddRange(new[] { ship, qty });
			queued += qty;
		}
		return wanted == 0 ? 0 : queued == wanted ? 1 : queued > 0 ? 2 : 4;
	}
}
