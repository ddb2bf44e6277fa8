// Runs the program as a user would: the game server stand-in and the host example as processes, the host fed with
// commands on its standard input; the tests read what both print.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

public sealed class Session : IDisposable {
	/// <summary>
	/// Three folders above the test assembly's folder. Exe and cfg paths are taken from there.
	/// </summary>
	public static readonly string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Session).Assembly.Location), "../../.."));
	public readonly string clientData = temp("client"), serverData = temp("server");
	private Process server;
	private readonly StringBuilder serverLog = new StringBuilder();

	public static string temp(string name) {
		// A new GUID each call, so sessions and players never share data folders.
		string dir = Path.Combine(Path.GetTempPath(), "zw-" + name + "-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	private string options = "";

	public Session startServer(string options = null) {
		// Null keeps the previous options, so restarts after editPlayer run with the same flags.
		this.options = options ?? this.options;
		server = start("stubs/GameServer/bin/Debug/GameServer.exe", "--data " + serverData + " " + this.options, serverLog);
		// A fixed wait for the server to get ready. Nothing checks that it is listening.
		Thread.Sleep(1500);
		return this;
	}

	public void stopServer() {
		if (server != null && !server.HasExited)
			server.Kill();
		// Waits for the process to end, so its player files are free before editPlayer reads them.
		server?.WaitForExit();
		server = null;
	}

	// the saved state of a player of the server stand-in, changed while the server is stopped
	public void editPlayer(int id, Action<XElement> edit) {
		stopServer();
		string file = Path.Combine(serverData, "player-" + id + ".xml");
		XElement player = XElement.Load(file);
		edit(player);
		player.Save(file);
		startServer(options);
	}

	public static void hq3(XElement player) {
		// Sets the level of the first structure in the player's list.
		player.Element("buildings").Elements().First().Element("level").Value = "3";
	}

	// the project's cfg tables copied into that folder, each changed by edit
	public static string copyCfg(string dir, Func<string, string> edit = null) {
		Directory.CreateDirectory(dir);
		foreach (string f in Directory.GetFiles(Path.Combine(root, "src/Assets/Data/cfg")))
			File.WriteAllText(Path.Combine(dir, Path.GetFileName(f)), edit == null ? File.ReadAllText(f) : edit(File.ReadAllText(f)));
		return dir;
	}

	// runs this as on a device whose language writes decimals with a comma
	public static void onCommaDecimalDevice(Action run) {
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		// pt-BR writes decimals with a comma. The finally restores the culture even when run
		// throws.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
		try {
			run();
		} finally {
			Thread.CurrentThread.CurrentCulture = culture;
		}
	}

	public static long now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	// how many times the server got this request: "action;args" after the message id and the time
	public int sent(string request) {
		string[] a = request.Split(new[] { ';' }, 2);
		// The end anchor stops "34;1" from also counting "34;10". With no arguments given, any
		// arguments or none match.
		return Regex.Matches(serverOutput, @"(?m)<- #\d+ \d+;" + a[0] + @";\d+" + (a.Length > 1 ? ";" + a[1] : "(;.*)?") + @"\r?$").Count;
	}

	/// <summary>
	/// The output handlers append from other threads, hence the lock.
	/// </summary>
	public string serverOutput { get { lock (serverLog) return serverLog.ToString(); } }

	// runs the host with these commands (one a line) and returns what it printed; "@startServer" starts the server
	// once the host has begun the command before it
	public string play(params string[] commands) {
		return playAs(clientData, commands);
	}

	// the same as another player, whose client keeps its data in that folder
	public string playAs(string data, params string[] commands) {
		StringBuilder log = new StringBuilder();
		Process host = start("host/bin/Debug/Host.exe", "--data " + data, log);
		// Registered so waitPrinted in other hosts of this session can see this log. It is never
		// removed.
		lock (hostLogs) hostLogs.Add(log);
		string previous = null;
		foreach (string command in commands) {
			if (command.StartsWith("@")) {
				// An "@" command runs only once the host has echoed the command before it. It
				// stops waiting if the host exits.
				while (!host.HasExited && !log.ToString().Contains("> " + previous))
					Thread.Sleep(100);
				if (command == "@startServer")
					startServer();
				else if (command == "@stopServer")
					stopServer();
				else
					waitPrinted(command.Substring(1), log);
				continue;
			}
			host.StandardInput.WriteLine(command);
			previous = command;
		}
		host.StandardInput.WriteLine("quit");
		// Three minutes for the host to quit before it is killed.
		if (!host.WaitForExit(180000))
			host.Kill();
		// The wait without a limit also waits for the redirected output to be fully read, so the
		// log is complete.
		host.WaitForExit();
		lock (log) return log.ToString();
	}

	private static Process start(string exe, string args, StringBuilder log) {
		// Runs under mono from the project root, so the relative paths in the commands resolve.
		ProcessStartInfo info = new ProcessStartInfo("mono", "--debug " + Path.Combine(root, exe) + " " + args) {
			UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
			WorkingDirectory = root
		};
		Process p = Process.Start(info);
		// Null data marks the end of a stream. Stdout and stderr go into the same log.
		DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
		p.OutputDataReceived += add;
		p.ErrorDataReceived += add;
		// Reading starts at once, so a full pipe never blocks the process.
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
		return p;
	}

	public void Dispose() {
		// Only the server is stopped here. Hosts already end inside playAs.
		stopServer();
	}

	// ---- several hosts at once: "@TEXT" waits until another host of this session printed TEXT ----
	private readonly List<StringBuilder> hostLogs = new List<StringBuilder>();

	// playAs on its own thread; the task's result is what the host printed
	public Task<string> playAsync(string data, params string[] commands) {
		return Task.Run(() => playAs(data, commands));
	}

	// waits (3 minutes at most) until a host of this session, other than the one printing to "mine", printed this text
	public void waitPrinted(string text, StringBuilder mine = null) {
		Stopwatch watch = Stopwatch.StartNew();
		// After three minutes it returns without error, as if the text had been printed.
		while (watch.Elapsed.TotalMinutes < 3) {
			lock (hostLogs)
				foreach (StringBuilder log in hostLogs)
					lock (log)
						if (log != mine && log.ToString().Contains(text))
							return;
			Thread.Sleep(100);
		}
	}
}
