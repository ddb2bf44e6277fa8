// Stand-in for the game's server: ports, HTTP files, the line protocol, authentication and the loading chain.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// one client connection; lines are written under its own lock (pushes come from other connections' threads)
class Conn {
	public TcpClient tcp;
	public StreamWriter writer;
	public Player player;
	public int newUserLang;
	public int lastTargetId;	// the player base handed out last (a "next target" search skips it)
	public int attackedId;	// the player base this connection's fight runs on, until attackEnd (seconds)
	public long attackEnd;
	readonly object writeLock = new object();

	public void send(string line) {
		lock (writeLock) {
			try {
				writer.WriteLine(line);
				writer.Flush();
				GameServer.log("-> " + (player != null ? "#" + player.id + " " : "") + line);
			} catch (Exception) {
			}
		}
	}
}

static partial class GameServer {
	static string dataDir = "server-data", cfgDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Assets/Data/cfg");
	const int httpPort = 80, gamePort = 6565, secondPort = 9339, maintenancePort = 6665;
	static long maintenanceAt;
	static bool maintenance, versionError, listAccounts, skipTutorial;
	static Cfg cfg;
	static Store store;
	static readonly object gate = new object();	// every request runs under this lock
	static readonly List<Conn> conns = new List<Conn>();
	[ThreadStatic] static List<KeyValuePair<Conn, string>> pushes;	// sent after the request's reply

	static int Main(string[] args) {
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		try {
			for (int i = 0; i < args.Length; i++) {
				switch (args[i]) {
					case "--data": dataDir = args[++i]; break;
					case "--cfg": cfgDir = args[++i]; break;
					case "--maintenance": maintenance = true; break;
					case "--maintenance-in": maintenanceAt = unixNow() + long.Parse(args[++i]); break;
					case "--version-error": versionError = true; break;
					case "--list": listAccounts = true; break;
					case "--skip-tutorial": skipTutorial = true; break;
					default: throw new ArgumentException("unknown option " + args[i]);
				}
			}
		} catch (Exception e) {
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine("usage: GameServer.exe [--data DIR] [--cfg DIR]"
				+ " [--maintenance] [--maintenance-in SECONDS] [--version-error] [--list] [--skip-tutorial]");
			return 2;
		}
		cfg = new Cfg(cfgDir);
		store = new Store(dataDir);
		Console.WriteLine("GameServer: cfg " + Path.GetFullPath(cfgDir) + " (files version " + Cfg.filesVersion(cfgDir) + "), data "
			+ Path.GetFullPath(dataDir) + ", " + store.players.Count + " players");

		listen(maintenancePort, c => {	// maintenance port: one line, then close
			using (var w = new StreamWriter(c.GetStream())) w.WriteLine(maintenance ? "2" : "1");
		});
		if (!maintenance) {	// under maintenance the game ports stay closed, so the client asks the maintenance port
			listen(gamePort, serve);
			listen(secondPort, serve);
		}
		new Thread(http) { IsBackground = true }.Start();
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	public static void log(string line) {
		Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
	}

	static void listen(int port, Action<TcpClient> handler) {
		var listener = new TcpListener(IPAddress.Any, port);
		try {
			listener.Start();
		} catch (SocketException e) {
			Console.Error.WriteLine("GameServer: cannot listen on " + port + ": " + e.Message);
			Environment.Exit(1);
		}
		Console.WriteLine("GameServer: listening on " + port);
		new Thread(() => {
			while (true) {
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => {
					try {
						handler(client);
					} catch (Exception e) {
						log("connection error: " + e.Message);
					} finally {
						client.Close();
					}
				}) { IsBackground = true }.Start();
			}
		}) { IsBackground = true }.Start();
	}

	// ---- HTTP: the cfg files, their version, and the client's error reports ----
	static void http() {
		var listener = new HttpListener();
		listener.Prefixes.Add("http://*:" + httpPort + "/");
		try {
			listener.Start();
			Console.WriteLine("GameServer: http on " + httpPort);
		} catch (Exception e) {
			Console.WriteLine("GameServer: no http on " + httpPort + ": " + e.Message);
			return;
		}
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			ThreadPool.QueueUserWorkItem(_ => {
				try {
					answerHttp(ctx);
				} catch (Exception e) {
					log("http error: " + e.Message);
				}
			});
		}
	}

	static void answerHttp(HttpListenerContext ctx) {
		string path = ctx.Request.Url.AbsolutePath, body = "";
		int status = 200;
		if (ctx.Request.HasEntityBody)
			using (var r = new StreamReader(ctx.Request.InputStream)) body = r.ReadToEnd();
		if (path == "/files/version") {
			body = Cfg.filesVersion(cfgDir).ToString();
		} else if (path.StartsWith("/files/") && path.EndsWith(".csv") && path.IndexOf("..") < 0 && path.IndexOf('/', 7) < 0
				&& File.Exists(Path.Combine(cfgDir, path.Substring(7)))) {
			body = File.ReadAllText(Path.Combine(cfgDir, path.Substring(7)));
		} else if (path.StartsWith("/site/")) {
			Console.WriteLine("http " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + Uri.UnescapeDataString(body.Replace('+', ' ')));
			body = "ok";
		} else {
			status = 404;
			body = "not found";
		}
		log("http " + ctx.Request.HttpMethod + " " + path + " -> " + status);
		byte[] bytes = Encoding.UTF8.GetBytes(body);
		ctx.Response.StatusCode = status;
		ctx.Response.ContentType = "text/plain; charset=utf-8";
		ctx.Response.ContentLength64 = bytes.Length;
		ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		ctx.Response.OutputStream.Close();
	}

	// ---- the line protocol ----
	static void serve(TcpClient client) {
		var c = new Conn { tcp = client, writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) };
		var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
		lock (gate) conns.Add(c);
		log("client connected " + client.Client.RemoteEndPoint);
		try {
			string line;
			while ((line = reader.ReadLine()) != null) {
				if (line.Trim() == "") continue;
				log("<- " + (c.player != null ? "#" + c.player.id + " " : "") + line);
				pushes = new List<KeyValuePair<Conn, string>>();
				string reply;
				try {
					reply = handle(c, line.Split(';'));
				} catch (Exception e) {	// a bad request still gets its reply, so the client never waits
					log("error on '" + line + "': " + e);
					string[] f = line.Split(';');
					reply = f[0] + ";" + (f.Length > 1 && f[1] == "4" ? "4;1" : c.player == null ? "1" : f.Length > 1 ? f[1] : "1");
				}
				c.send(reply);
				foreach (var p in pushes) p.Key.send(p.Value);
			}
		} catch (IOException) {
		} finally {
			lock (gate) conns.Remove(c);
			log("client disconnected" + (c.player != null ? " #" + c.player.id : ""));
		}
	}

	static long unixNow() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

	static string fmt(object o) {
		if (o is float) return ((float)o).ToString("0.####", CultureInfo.InvariantCulture);
		if (o is double) return ((double)o).ToString("0.#####", CultureInfo.InvariantCulture);
		if (o is bool) return (bool)o ? "1" : "0";
		return Convert.ToString(o, CultureInfo.InvariantCulture);
	}
	static string line(string msgId, ActionEnum action, params object[] fields) {
		var sb = new StringBuilder(msgId).Append(';').Append((int)action);
		foreach (object o in fields) sb.Append(';').Append(fmt(o));
		return sb.ToString();
	}
	static string at(params object[] parts) { return string.Join("@", parts.Select(fmt)); }
	static void push(Conn c, ActionEnum action, params object[] fields) { pushes.Add(new KeyValuePair<Conn, string>(c, line("0", action, fields))); }
	static IEnumerable<Conn> online(int userId) { return conns.Where(x => x.player != null && x.player.id == userId); }
	static string clean(string s) { return (s ?? "").Replace(";", " ").Replace("@", " ").Replace("\n", " ").Replace("\r", " ").Trim(); }

	// a request: "<msgId>;<actionId>[;<serverSeconds>][;args]" -> exactly one reply line
	static string handle(Conn c, string[] f) {
		string id = f[0];
		var action = (ActionEnum)int.Parse(f[1]);
		long now = unixNow();
		// the client inserts its server time after loading, except for PING, SAVE, EXCEPTION: recognise it by its value
		long t = now;
		int first = 2;
		if (action != ActionEnum.PING && action != ActionEnum.SAVE && action != ActionEnum.EXCEPTION && f.Length > 2
				&& long.TryParse(f[2], out t) && Math.Abs(t - now) < 3 * 86400) {
			first = 3;
			t = Math.Min(t, now);
		} else {
			t = now;
		}
		string[] a = f.Skip(first).ToArray();
		var sw = Stopwatch.StartNew();
		lock (gate) {
			if (action == ActionEnum.PING || action == ActionEnum.SAVE) return line(id, action);
			if (action == ActionEnum.AUTHENTICATE) return authenticate(c, id, a);
			if (c.player == null) return line(id, ActionEnum.PING);	// before authentication only AUTHENTICATE (or PING) is accepted
			Player p = c.player;
			advance(p, now);
			string reply = loading(c, p, id, action, now, sw) ?? request(c, p, id, action, a, t, now);
			store.save(p);
			return reply;
		}
	}

	// ---- authentication ----
	static string authenticate(Conn c, string id, string[] a) {
		if (versionError) return line(id, ActionEnum.AUTHENTICATE, 0);
		int fv = Cfg.filesVersion(cfgDir);
		if (a.Length >= 3 && a.Length <= 5) {	// returning user: VERSION;userId;hash;systemLanguage
			Player p = store.get(num(a, 1));
			if (p == null || (a[2] != p.hash && !store.world.listHashes.Contains(a[2]))) return line(id, ActionEnum.AUTHENTICATE, 1);
			foreach (Conn o in online(p.id)) if (o != c) push(o, ActionEnum.RECONNECT);	// the account's older connection: another device
			c.player = p;
			return line(id, ActionEnum.AUTHENTICATE, 2, fv, p.langId, p.id);
		}
		if (a.Length >= 9) {	// new user: VERSION;langId;acceptSeconds;unixSeconds;model;name;deviceId;os;systemLanguage[;social;token]
			c.newUserLang = num(a, 1) == 1 ? 1 : 0;
			if (listAccounts) {
				if (store.players.Count == 0) newPlayer(0, "Demo", "demo");
				string hash = Guid.NewGuid().ToString("N");
				store.world.listHashes.Add(hash);
				store.saveWorld();
				var fields = new List<object> { 4, hash };
				foreach (Player p in store.players.Values.OrderBy(x => x.id).Take(20)) {
					Alliance al = store.alliance(p.allianceId);
					fields.Add(at(p.id, clean(p.name), al == null ? "" : clean(al.name), p.buildingLevel(1), p.xpLevel, p.medals));
				}
				return line(id, ActionEnum.AUTHENTICATE, fields.ToArray());
			}
			c.player = newPlayer(c.newUserLang, "", a[6]);
		} else {	// new user after "new account" in the account list: VERSION only
			c.player = newPlayer(c.newUserLang, "", "");
		}
		return line(id, ActionEnum.AUTHENTICATE, 3, fv, c.player.langId, c.player.id, c.player.hash);
	}

	// ---- the loading chain: LOAD_x -> x_INFO with [2] processing ms, [3] server epoch ms, fields from [4] ----
	static string loading(Conn c, Player p, string id, ActionEnum action, long now, Stopwatch sw) {
		var fields = new List<object>();
		ActionEnum replyId;
		switch (action) {
			case ActionEnum.LOAD_REGION:
				endAttack(c);	// the attacker is back in his base
				Conn attacker = conns.FirstOrDefault(x => x.attackedId == p.id && x.attackEnd > now);
				if (attacker != null) return line(id, ActionEnum.REGION_INFO, attacker.attackEnd - now);	// under attack: the seconds left, nothing more
				replyId = ActionEnum.REGION_INFO;
				Alliance al = store.alliance(p.allianceId);
				Bld market = p.building(12);
				fields.AddRange(new object[] { clean(p.name), al == null ? 0 : al.id, al == null ? "" : al.name, al == null ? 0 : p.allianceRole, 0,
					p.metal, p.diamond, p.zion, p.rubits, p.xpLevel, p.xpPoints, p.medals, p.lastMedals,
					Math.Max(0, p.protectionEnd - now), Math.Max(0, p.protectionCoolEnd - now), p.protectionPackage, p.newReports,
					p.fleetReloadResult, p.tutorialStep, p.currentTrainZone, TRAIN_ZONES, p.attacksWon, p.defensesWon,
					p.stealMetal, p.stealDiamond, p.stealZion, p.marketTotalTrade,
					p.marketStock[0], p.marketStock[1], p.marketStock[2], p.marketStock[3],
					market != null && market.level > 0 ? Math.Max(1, p.marketRestockAt - now) : 0,
					secondsToNextDay(now), p.dailyTargetDamage,
					p.building(1) != null && now >= p.dailyBonusAt ? at(p.buildingLevel(1) >= 9 ? 2 : 1, cfg.leagueOf(p.medals))
						: Math.Max(1, p.dailyBonusAt - now).ToString() });
				p.fleetReloadResult = 0;	// shown once
				break;
			case ActionEnum.LOAD_BUILDINGS:
				replyId = ActionEnum.BUILDING_INFO;
				foreach (Bld b in p.buildings) fields.Add(buildingInfo(p, b, now));
				break;
			case ActionEnum.LOAD_DEFENSES:
				replyId = ActionEnum.DEFENSE_INFO;
				foreach (Def d in p.defenses) fields.Add(at(d.cfgId, d.level, d.shieldLevel, d.x, d.y, left(d.upgradeEnd, now)));
				break;
			case ActionEnum.LOAD_DEBRIS:
				replyId = ActionEnum.DEBRIS_INFO;
				foreach (Deb d in p.debris) fields.Add(d.upgradeEnd > 0 ? at(d.itemId, left(d.upgradeEnd, now)) : d.itemId.ToString());
				break;
			case ActionEnum.LOAD_TECHNOLOGIES:
				replyId = ActionEnum.TECHNOLOGY_INFO;
				fields.AddRange(p.technologies.Cast<object>());
				break;
			case ActionEnum.LOAD_MOTHERSHIP:
				replyId = ActionEnum.MEDAL_INFO;
				fields.AddRange(new object[] { clean(p.msName), p.msXpLevel, p.msXpPoints, p.msTrainingCount,
					p.msComponents.Count > 0 ? string.Join("@", p.msComponents) : "0",
					p.msAbilities.Count > 0 ? string.Join("@", p.msAbilities) : "0",
					p.msAbilityBought > 0 ? Math.Max(1, now - p.msAbilityBought) : 0 });
				break;
			case ActionEnum.LOAD_SHIPS:
				replyId = ActionEnum.SHIP_INFO;
				fields.AddRange(p.ships.Cast<object>());
				break;
			case ActionEnum.LOAD_CAMPAIGNS:
				replyId = ActionEnum.CAMPAIGN_INFO;
				for (int i = 0; i < p.campaignSteps.Count; i++) fields.Add(at(i + 1, p.campaignSteps[i], 0));
				break;
			case ActionEnum.LOAD_FINISH:
				replyId = ActionEnum.FINISH_LOADING;
				fields.Add(maintenanceAt == 0 ? -1 : Math.Max(0, maintenanceAt - unixNow()));	// seconds to the maintenance, -1 none
				break;
			default:
				return null;
		}
		fields.InsertRange(0, new object[] { sw.ElapsedMilliseconds, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
		return line(id, replyId, fields.ToArray());
	}

	static int left(long end, long now) { return end > 0 ? (int)Math.Max(1, end - now) : 0; }
	static int secondsToNextDay(long now) { return (int)(86400 - now % 86400); }

	// cfgId@level@x@y@production@upgradeLeft[@work]: lab tech@level@left, MS comp@level@left or 0@1@left (training),
	// hangar ship@qty@secondsOfTheWholeFirstBatch[@ship@qty]..., MS repair 0@0@left
	static string buildingInfo(Player p, Bld b, long now) {
		var s = new StringBuilder(at(b.cfgId, b.level, b.x, b.y, production(b, now), left(b.upgradeEnd, now)));
		if (b.workKind == 1 || b.workKind == 2) s.Append('@').Append(at(b.workId, b.workLevel, left(b.workEnd, now)));
		else if (b.workKind == 3 || b.workKind == 5) s.Append('@').Append(at(0, b.workKind == 3 ? 1 : 0, left(b.workEnd, now)));
		else if (b.workKind == 4 && b.queue.Count >= 2) {
			int unit = shipSeconds(b.queue[0]);
			s.Append('@').Append(at(b.queue[0], b.queue[1], Math.Max(1, b.queueStart + (long)b.queue[1] * unit - now)));
			for (int i = 2; i + 1 < b.queue.Count; i += 2) s.Append('@').Append(at(b.queue[i], b.queue[i + 1]));
		}
		return s.ToString();
	}
}
