// Alliances, chat, rankings, profiles, settings and the tutorial, played as users would (several players, one server),
// then the rules they rest on: the alliance permissions and the chat's read state.
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Covers social features in two ways. The first tests play through Session: several hosts, each
/// with its own data folder, run against one server without the tutorial. One host is often run
/// again later to see what the others did, and hosts that run at once are kept in step by '@'
/// commands that wait for markers the others print. The last two tests build the game's own objects
/// in this process over a copied cfg and English texts, setting private Region fields by
/// reflection, to check alliance permissions, join rules and which chat messages are saved as read.
/// </summary>
public class SocialTests {
	/// <summary>
	/// Commands joined with newlines are written to the host's input in one WriteLine, which the
	/// host reads as several lines.
	/// </summary>
	const string LOGIN = "wait 2\n" + LoadingTests.ACCEPT + "\nwait 8", P = "Canvas/Loaded Panels/", AL = P + "AlliancePanel/",
		ASC = P + "AllianceSettingsPanel/Box/", ST = P + "StatisticsPanel/Tabs/", CHAT = "Canvas/Chat/", CT = CHAT + "Tabs/Contents/",
		MEMBER = AL + "Right/ScrollView/Contents/Row/", EDIT = AL + "Edit Member/Box/", NOTE = "Canvas/NotificationManager/notifications/Notification(Clone): ",
		KNOB = "click " + CHAT + "ChatKnob", RANKS = "click Canvas/Frame/League", ROW = "click " + ST + "Contents/Tab 3/ScrollView/Contents/Row",
		ALLIANCES = RANKS + "\nclick " + ST + "Tabs/Tab 3\nwait 1", JOIN = "click " + AL + "Left/Join Button",
		MINE = KNOB + "\nclick " + CHAT + "Tabs/Tabs/Tab 2\nclick " + CT + "Tab Alliance/Alliance/Button\nwait 1";	// one's alliance, from the chat

	// from the profile: a name too short, then the name and the medals asked
	static string create(string name, string medals = "0") {
		// The single letter X is submitted first to get the name-length error, then the real name
		// and the medal requirement are typed and submitted again.
		return "click Canvas/FrameTop/Experience\nclick " + P + "ProfilePanel/ScrollView/Contents/Header/Wrapper/Center/Alliance/Create\ntype " + ASC
			+ "Name/Input X\nclick " + ASC + "Button\nshow " + ASC + "Name Error\ntype " + ASC + "Name/Input " + name + "\ntype " + ASC
			+ "Requirements/Medals " + medals + "\nclick " + ASC + "Button\nwait 2";
	}

	/// <summary>
	/// Chat tabs are numbered from 1; the assertions show tab 2 as the alliance tab and tab 3 as
	/// the private messages.
	/// </summary>
	static string tab(int n) { return "click " + CHAT + "Tabs/Tabs/Tab " + n; }

	/// <summary>
	/// Opens the input, types the line and waits a second before the next command.
	/// </summary>
	static string write(string text) { return "click " + CHAT + "Write\ntype " + CHAT + "Input/Input " + text + "\nwait 1"; }

	[Fact]
	public void anAllianceIsCreatedEditedJoinedFromTheRankingsManagedAndLeft() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// B gets its own data folder, so it logs in as another player.
			string b = Session.temp("b");
			// Player A, in the session's client folder, creates Rangers and sets its private text.
			string a = s.play(LOGIN, create("Rangers"), "click " + AL + "Left/Status/Manage", "type " + ASC + "Private Text/Input Be kind",
				"click " + ASC + "Button", "wait 2", "show " + AL);
			Assert.Contains(ASC + "Name Error/Text: The name needs at least 2 characters.", a);
			Assert.Contains(MEMBER + "Name Wrapper/Role: Leader", a);
			Assert.Contains(AL + "Right/Private Text/Text: Be kind", a);
			// B finds Rangers in the alliance rankings and joins, making two members.
			Assert.Contains(AL + "Right/Header/Count: #2", s.playAs(b, LOGIN, ALLIANCES, ROW, "wait 1", JOIN, "wait 2", "show " + AL + "Right"));

			// A plays again: Dropdown 1 makes B an administrator, then B is kicked with a reason,
			// leaving one member.
			string managed = s.play("wait 8", MINE, "click " + MEMBER + "Manage", "choose " + EDIT + "Tabs/Contents/Edit/Status/Dropdown 1",
				"click " + EDIT + "Button", "wait 1", "show " + AL + "Right", "click " + MEMBER + "Manage", "click " + EDIT + "Tabs/Tabs/Kick",
				"type " + EDIT + "Tabs/Contents/Kick/Input Too quiet", "click " + EDIT + "Button", "wait 1", "show " + AL + "Right");
			Assert.Contains(MEMBER + "Name Wrapper/Role: Administrator", managed);
			Assert.Contains(AL + "Right/Header/Count: #1", managed);

			// B, playing again, reads the expulsion in its private messages, rejoins and leaves,
			// after which the alliance chat tab asks it to join one.
			string left = s.playAs(b, "wait 8", KNOB, tab(3), "show " + CT + "Tab Messages", KNOB, ALLIANCES, ROW, "wait 1", JOIN, "wait 2",
				"click " + AL + "Left/Leave Button", "click " + AL + "Leave/Box/Actions/Leave", "wait 2", tab(2), "show " + CT + "Tab Alliance");
			Assert.Contains("messageText: You were expelled from the alliance Rangers: Too quiet", left);
			Assert.Contains(CT + "Tab Alliance/User/Text: Join an alliance to chat with its members.", left);
			Assert.Matches(@"<- #2 \d+;105;", s.serverOutput);
		}
	}

	[Fact]
	public void joiningAnAllianceThatFilledUpOrClosedMeanwhileIsRefused() {
		// A cfg copy lowers ALLIANCE_MAX_MEMBERS from 20 to 2, so one joiner fills an alliance;
		// the server reads it through --cfg.
		string cfg = Session.copyCfg(Session.temp("cfg"), t => t.Replace("ALLIANCE_MAX_MEMBERS,20", "ALLIANCE_MAX_MEMBERS,2"));
		using (Session s = new Session().startServer("--skip-tutorial --cfg " + cfg)) {
			string e = Session.temp("e");
			// A creates Rangers and E creates Titans; E's folder is kept so that its leader can
			// play again.
			s.play(LOGIN, create("Rangers"));
			s.playAs(e, LOGIN, create("Titans"));
			// B and D look at Rangers and Titans; then C fills Rangers up and Titans' leader closes it; then B and D join
			string looked = "@> wait 1.5", looked2 = "@> wait 1.6", filled = "@> wait 0.2", closed = "@> wait 0.1";
			// B looks at the first row, Rangers, and its wait 1.5 is the marker; it then waits
			// until C has filled Rangers and E has closed Titans before joining.
			Task<string> full = s.playAsync(Session.temp("b"), LOGIN, ALLIANCES, ROW, "wait 1.5", filled, closed, JOIN, "wait 2", "show Canvas/NotificationManager");
			// D does the same with the alliance that the assertion shows closing.
			Task<string> changed = s.playAsync(Session.temp("d"), LOGIN, ALLIANCES, ROW + "#2", "wait 1.6", filled, closed, JOIN, "wait 2", "show Canvas/NotificationManager");
			// C waits until both have looked, then joins Rangers as the second member, which
			// leaves no room; its final wait 0.2 is the filled marker.
			Task filler = s.playAsync(Session.temp("c"), LOGIN, "wait 0.5", looked, looked2, ALLIANCES, ROW, "wait 1", JOIN, "wait 2", "wait 0.2");
			// E, as Titans' leader, waits for the same looks and sets the status with Dropdown 1;
			// its final wait 0.1 is the closed marker, and this call returns once E's host has
			// quit.
			s.playAs(e, "wait 8", looked, looked2, MINE, "click " + AL + "Left/Status/Manage", "choose " + ASC + "Status/Dropdown 1", "click " + ASC + "Button",
				"wait 1", "wait 0.1");
			// filler.Wait makes sure C's host has ended; Result blocks until B's and D's have.
			filler.Wait();
			Assert.Contains(NOTE + "The alliance is full.", full.Result);
			Assert.Contains(NOTE + "The alliance changed its requirements.", changed.Result);
		}
	}

	[Fact]
	public void theChatSendsGlobalAndAllianceLinesShowsThemToOthersMarksThemReadAndOpensTheSendersProfile() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// A creates Rangers from the chat's alliance tab, then writes one global line and one
			// alliance line.
			string a = s.play(LOGIN, KNOB, tab(2), "click " + CT + "Tab Alliance/User/Actions/Create", "type " + ASC + "Name/Input Rangers",
				"click " + ASC + "Button", "wait 2", "click " + AL + "Close", "wait 1", tab(1), write("Hello all"), "show " + CT + "Tab Global",
				tab(2), write("Rangers unite"), "show " + CT + "Tab Alliance");
			Assert.Contains(CT + "Tab Global/List/Messages/ChatMessage(Clone)/messageText: Hello all", a);
			Assert.Contains(CT + "Tab Alliance/Alliance/List/Messages/ChatMessage(Clone)/messageText: Rangers unite", a);
			Assert.Matches(@"<- #1 \d+;111;\d+;1;Rangers unite", s.serverOutput);

			string b = Session.temp("b");
			// B, in no alliance, opens the chat, sees A's global line and opens its sender's
			// profile.
			string seen = s.playAs(b, LOGIN, KNOB, "wait 1", "show " + CHAT, "click " + CT + "Tab Global/List/Messages/ChatMessage(Clone)/bProfile",
				"wait 1", "show " + P + "ProfilePanel/Title");
			Assert.Contains(CT + "Tab Global/List/Messages/ChatMessage(Clone)/userText: Commander1", seen);
			Assert.DoesNotContain("Rangers unite", seen);
			Assert.Contains(P + "ProfilePanel/Title/Text: Commander1", seen);
			// The global line's id is taken from the server's outgoing log line that carries
			// Commander1's Hello all.
			string id = Regex.Match(s.serverOutput, @"-> #2 0;40;(\d+);0;1;1;Commander1;0;\d+;Hello all").Groups[1].Value;
			Assert.Equal(id, File.ReadAllText(Path.Combine(b, "general.data")).Split('@')[5]);	// the global chat read up to that line
		}
	}

	[Fact]
	public void theRankingsShowLeaguesPlayersByMedalsOrExperienceAndAlliancesWithTheJoinFilter() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// Rangers asks 5 medals and Titans 0, so the join filter can tell them apart.
			s.play(LOGIN, create("Rangers", "5"));
			s.playAs(Session.temp("e"), LOGIN, create("Titans"));
			// B, a third player, walks through the three ranking tabs: a league's details, players
			// reordered by XP, then alliances with and without the join filter.
			string b = s.playAs(Session.temp("b"), LOGIN, RANKS, "show " + ST + "Tabs", "click " + ST + "Contents/Tab 1/ScrollView/Contents/lgold", "wait 1",
				"show " + ST + "Contents/Tab 1/Panel", "click " + ST + "Tabs/Tab 2", "wait 1", "show " + ST + "Contents/Tab 2",
				"click " + ST + "Contents/Tab 2/Order/XP", "wait 1", "click " + ST + "Tabs/Tab 3", "wait 1", "show " + ST + "Contents/Tab 3",
				"click " + ST + "Contents/Tab 3/Join Filter", "wait 1", "show " + ST + "Contents/Tab 3/ScrollView/JoinContents");
			Assert.Contains(ST + "Tabs/Tab 1: Leagues", b);
			Assert.Contains(ST + "Contents/Tab 1/Panel/Title/Text: Gold League", b);
			Assert.Contains(ST + "Contents/Tab 1/Panel/Daily Reward/Values/Col 1/Value 1: 2,000", b);
			Assert.Contains(ST + "Contents/Tab 2/Order/Medals/Label: Medals", b);
			// Players must appear in the order Commander1, Commander2, Commander3, the first two
			// with their alliances.
			Assert.Matches(@"Row/Name Wrapper/Name: Commander1\n.*Alliance: Rangers\n(.*\n)*.*Row/Name Wrapper/Name: Commander2\n.*Alliance: Titans\n(.*\n)*"
				+ @".*Row/Name Wrapper/Name: Commander3\n", b);
			Assert.Matches(@"<- #3 \d+;99;\d+;2", s.serverOutput);
			Assert.Contains(ST + "Contents/Tab 3/ScrollView/Contents/Row/Name: Rangers", b);
			Assert.Contains(ST + "Contents/Tab 3/ScrollView/JoinContents/Row/Name: Titans", b);
			// With the filter, Rangers, which asks 5 medals, is left out of the join list.
			Assert.DoesNotContain("JoinContents/Row/Name: Rangers", b);
		}
	}

	[Fact]
	public void theOwnProfileShowsTheBaseAndAnotherPlayersIsComparedWithIt() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			// Commander1 creates Rangers so the compared profile has an alliance to show.
			s.play(LOGIN, create("Rangers"));
			string head = P + "ProfilePanel/ScrollView/Contents/Header/Wrapper/";
			// B opens its own profile, which offers to create an alliance, then the profile from
			// the first row of the rankings' second tab.
			string b = s.playAs(Session.temp("b"), LOGIN, "click Canvas/FrameTop/Experience", "wait 1", "show " + P + "ProfilePanel", "click " + P + "ProfilePanel/Close",
				RANKS, "click " + ST + "Tabs/Tab 2", "wait 1", "click " + ST + "Contents/Tab 2/ScrollView/Contents/Row", "wait 1", "show " + P + "ProfilePanel");
			Assert.Contains(P + "ProfilePanel/Title/Text: Commander2", b);
			Assert.Contains(head + "Center/Alliance/Create/Title: Create your | alliance", b);
			Assert.Contains(head + "Left/Bottom/TrainZone/Wrapper/Value: 0\n", b);	// no zone won yet
			Assert.Contains(P + "ProfilePanel/Title/Text: Commander1", b);
			Assert.Contains(head + "Center/Alliance/Active/Name: Rangers", b);
			Assert.Contains(head + "Center/Experience/Image/MyLevel/Value: 1", b);
			Assert.Matches(@"<- #2 \d+;98;\d+;1", s.serverOutput);
		}
	}

	[Fact]
	public void settingsTurnMusicAndFleetReloadRenameRefuseGooglePlayOpenTheTermsAndRestartInAnotherLanguage() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			string set = P + "SettingsPanel/", nick = set + "ChangeNick/Box/";
			// The name Z is rejected before Zeus is accepted and sent; Dropdown 1 switches the
			// language and the client restarts, hence the 10-second wait.
			string a = s.play(LOGIN, "click Canvas/Frame/Settings", "wait 1", "click " + set + "Middle/Left/Music/Button", "click " + set + "Fleet Reload/Toggle",
				"click " + set + "Middle/Left/ChangeNick", "type " + nick + "Input Z", "click " + nick + "Actions/Change", "show " + nick + "Input",
				"type " + nick + "Input Zeus", "click " + nick + "Actions/Change", "click " + set + "Middle/Terms Wrapper/Button",
				"click " + set + "Middle/Social/Button", "wait 1", "show Canvas/NotificationManager", "click Canvas/Frame/Settings", "wait 1",
				"choose " + set + "Middle/Left/Language/Dropdown 1", "wait 10", "show " + CHAT + "Tabs/Tabs");
			Assert.Contains(nick + "Input/Info: From 2 to 12 letters and numbers", a);
			Assert.Matches(@"<- #1 \d+;90;\d+;Zeus\s", s.serverOutput);
			Assert.Matches(@"<- #1 \d+;91;\d+;0", s.serverOutput);
			Assert.Contains("OpenURL: http://www.spacegame.example/terms", a);
			Assert.Contains(NOTE + "Could not connect your account.", a);
			// The chat tab label shows that the restart happened in Portuguese.
			Assert.Contains(CHAT + "Tabs/Tabs/Tab 2: Aliança", a);
			string[] config = File.ReadAllText(Path.Combine(s.clientData, "general.data")).Split('@');
			Assert.Equal(new[] { "1", "0" }, new[] { config[1], config[7] });	// Portuguese, music off
		}
	}

	[Fact]
	public void aNewPlayerIsGuidedStepByStepAndNamesTheCommander() {
		// Without --skip-tutorial the new player starts in the tutorial.
		using (Session s = new Session().startServer()) {
			// Clicks on the tutorial cloud advance its text; ring is the building menu's buttons
			// and pay confirms the payment dialog.
			string cloud = "click Canvas/Tutorial/Panel/Wrapper", form = "Canvas/Tutorial/Panel/Wrapper/Content/Box/Nick Form/",
				ring = "click Canvas/BuildingRingPanel/Buttons/", pay = "click Canvas/MiniModal/Panel/Box/PaySection/Actions/PayButton";
			// The player builds and finishes the bms card, upgrades and finishes bhq, then submits
			// Z, which the name form rejects, and Nova.
			string a = s.play(LOGIN, "wait 3", "show Canvas/Tutorial", cloud, "wait 1", cloud, "wait 2", "click Canvas/Frame/LeftBottom/BuildButton",
				"click " + P + "BuildingCardsPanel/ScrollView/Contents/bms", "wait 3", "show Canvas/Tooltip", ring + "Finish", "wait 1", pay, "wait 3",
				"show Canvas/Tooltip", cloud, "wait 1", cloud, "wait 2", "tap Terrain/Wrapper/Buildings/bhq", "wait 1", ring + "Upgrade", "wait 1",
				"click " + P + "BuildingDetailsPanel/Actions/Upgrade/Price/Button", "wait 1", ring + "Finish", "wait 1", pay, "wait 4",
				"show Canvas/Tutorial", "type " + form + "Input Z", "click " + form + "Button", "show " + form, "type " + form + "Input Nova",
				"click " + form + "Button", "wait 4");
			Assert.Contains("Box/Text: Welcome, commander! Your first task is to build a <color=#59D5E1>Mothership</color>.", a);
			Assert.Contains("Canvas/Tooltip/text: Constructions take time. Use <color=#59D5E1>rubits</color> to finish the Mothership right now.", a);
			Assert.Contains("Box/Text: Commander, what is your name?", a);
			Assert.Contains(form + "Info: From 2 to 12 letters and numbers", a);
			Assert.Contains("Canvas/Tooltip/text: Your Mothership is ready for battle. Attack the first <color=#59D5E1>training zone</color>.", a);
			// TUTORIAL as the steps pass: step 1's text, the mothership placed (2), paid (3: no training zone won yet)
			Assert.Matches(new Regex(@";89;\d+;1\s.*?;70;.*?;89;\d+;2\s.*?;74;.*?;89;\d+;3\s", RegexOptions.Singleline), s.serverOutput);
			// The run ends before a fourth step is reported.
			Assert.DoesNotMatch(@";89;\d+;4\s", s.serverOutput);
			Assert.Matches(@"<- #1 \d+;90;\d+;Nova\s", s.serverOutput);
			Assert.Matches(@"<- #1 \d+;63;", s.serverOutput);	// with a name the chat loads
		}
	}

	// ---- in the game's own classes: the configuration (cfg tables, texts) without a server, and a region of that user ----
	static Region region(int userId) {
		EngineHost.reset();
		string data = Session.temp("game");
		// The project's tables are copied into the cfg folder under the data path set next.
		Session.copyCfg(Path.Combine(data, "cfg"));
		EngineHost.persistentDataPath = data;
		EngineHost.resourceRoots.Add(Path.Combine(Session.root, "src/Assets/Resources"));
		Language.load("en");
		new GameObject("Game").AddComponent<Game>();
		Region r = new GameObject("Region").AddComponent<Region>();
		set(r, "userId", userId);
		return r;
	}

	internal static void set(object o, string field, object value) {
		// Sets a private instance field declared on the object's own type; a wrong name makes
		// GetField return null and SetValue throw.
		o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
	}

	// USER_ALLIANCE seen with this role: 3 xp levels and 10 medals asked, leader 1, admins 2 and 4, member 3 (more up to count)
	static Alliance alliance(int myRole, int status = 0, int count = 4) {
		// After the four fixed members, the loop adds plain members up to count, e.g. count 6 adds
		// 5 and 6, so the member list matches the count field.
		string line = "0;54;1;Rangers;1;" + myRole + ";" + status + ";3;10;12;2026;" + count + ";1@A@9@3@2;2@B@5@3@1;3@C@0@1@0;4@D@0@1@1";
		for (int i = 5; i <= count; i++)
			line += ";" + i + "@M@0@1@0";
		// The line is split on ';' as a server message would be, with hi as its last field.
		return new Alliance((line + ";hi").Split(';'));
	}

	[Fact]
	public void theLeaderManagesEveryoneElse_anAdminOnlyMembers_aMemberNobody_andJoiningNeedsRoomOpennessAndTheRequirements() {
		// region(1) makes the current user member 1, the leader.
		Region me = region(1);
		Alliance leader = alliance(2), admin = alliance(1), member = alliance(0);
		// The leader, seen with role 2, manages members 2 to 4 but not itself.
		Assert.Equal(new[] { false, true, true, true }, leader.members.ConvertAll(leader.canManageMember).ToArray());
		set(me, "userId", 2);
		// As user 2 with role 1, an admin manages only member 3, the plain member, and not the
		// leader or the other admin.
		Assert.Equal(new[] { false, false, true, false }, admin.members.ConvertAll(admin.canManageMember).ToArray());
		Assert.True(admin.canManage());
		set(me, "userId", 3);
		Assert.Equal(new[] { false, false, false, false }, member.members.ConvertAll(member.canManageMember).ToArray());
		// Neither a plain member nor someone seen with role -1 can manage the alliance.
		Assert.False(member.canManage() || alliance(-1).canManage());

		set(me, "userName", "Newcomer");
		set(me, "medals", 10);
		set(me, "experienceLevel", 3);
		// Meeting the 3 levels and 10 medals exactly is enough.
		Assert.True(alliance(-1).canJoin(me));
		Assert.False(alliance(-1, 1).canJoin(me));	// closed
		Assert.False(alliance(-1, 0, 20).canJoin(me));	// full (ALLIANCE_MAX_MEMBERS)
		// Each lack is set alone and restored afterwards, so every refusal comes from that one
		// field: a medal short, a level short, an allianceId of 7 or an empty name.
		foreach (var lack in new[] { new object[] { "medals", 9 }, new object[] { "experienceLevel", 2 }, new object[] { "allianceId", 7 }, new object[] { "userName", "" } }) {
			object had = me.GetType().GetField((string)lack[0], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(me);
			set(me, (string)lack[0], lack[1]);
			Assert.False(alliance(-1).canJoin(me), (string)lack[0]);
			set(me, (string)lack[0], had);
		}
	}

	[Fact]
	public void closingTheChatMarksWhatWasShownAsRead_privateAndGlobalMessagesApart() {
		// The Region of user 2 and the Game are built and then kept inactive, so they exist for
		// lookups.
		region(2).gameObject.SetActive(false);
		GameObject.Find("Game").SetActive(false);
		EngineHost.registerPrefab("Prefabs/ChatMessage", p => p.AddComponent<ChatMessage>());
		new GameObject("AnimationManager").AddComponent<AnimationManager>();
		ChatController chat = new GameObject("RegionController").AddComponent<ChatController>();
		Transform tabs = chat.tPanel.Find("Tabs/Tabs");
		// One frame lets the new components start before the chat is used.
		EngineHost.frame();
		chat.isAvailable = true;	// loaded, on the base
		chat.loadAck(null);
		chat.setChatStatus(true);
		chat.addMessage("0;60;5;3;1700000000;Rangers;Too quiet".Split(';'));	// a private message (expelled, with the reason)
		chat.addChatMessage("0;40;3;0;9;1;Other;0;1700000000;hello".Split(';'));
		// The unread private message lights tab 3.
		Assert.True(tabs.Find("Tab 3/Notification").gameObject.activeSelf);
		chat.setChatStatus(false);	// a panel opened and closed, the chat collapsed
		chat.setChatStatus(true);
		Assert.True(tabs.Find("Tab 1/Notification").gameObject.activeSelf);	// the global line still unread

		ChatController.isOpen = true;	// slid open by the knob
		// Tab 3 is shown and then the chat is closed; the 0.6 seconds let the closing run, after
		// which what tab 3 displayed counts as read.
		chat.onTab(tabs.Find("Tab 3"));
		chat.toggleChat();
		EngineHost.run(0.6f);
		Assert.False(tabs.Find("Tab 3/Notification").gameObject.activeSelf);
		Assert.Equal(UIColor.GREY, chat.tPanel.Find("Tabs/Contents/Tab Messages").GetComponentInChildren<ChatMessage>().timeText.color);	// no longer new
		// Message 8 arrives after closing and was never shown, so the saved mark stays at 5.
		chat.addMessage("0;60;8;1;1700000001;hi".Split(';'));
		Config config = new Config();
		// updateConfig reports a change; the global and alliance marks stay 0 because those tabs
		// were never shown while the chat was open.
		Assert.True(chat.updateConfig(config));
		Assert.Equal(new[] { 5, 0, 0, 0 }, new[] { config.lastPrivateMessageId, config.lastGlobalMessageId, config.lastGlobalChatMessageId, config.lastAllianceMessageId });
	}
}
