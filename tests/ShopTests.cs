// Market trade, rubits purchase, protection, daily bonus and campaigns.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests {
	const string PANELS = "Canvas/Loaded Panels/", MARKET = PANELS + "MarketPanel/", TRADE = MARKET + "Trade Panel/", KEYS = MARKET + "Key Panel/";
	const string PROTECTION = PANELS + "ProtectionPanel/", CARDS = PROTECTION + "ScrollView/Contents/", SHOP = PANELS + "RubitsPanel/";
	const string CAMPAIGNS = PANELS + "CampaignPanel/ScrollView/Group/", BUBBLE = "Terrain/Wrapper/Buildings/bhq/goCanvas/Collect";
	const string ENTER = "click Canvas/BuildingRingPanel/Buttons/Enter", PAY = "click " + TRADE + "Pay/First Button";
	/// <summary>
	/// The login steps every test starts with; concat and play take them as separate commands.
	/// </summary>
	static readonly string[] START = { "wait 2", LoadingTests.ACCEPT, "wait 8" };

	// a new player past the tutorial; then the server's file of that player as playing on would have made it
	static Session player(Action<XElement> change) {
		// The server skips the tutorial for every player of this session, and options are kept for
		// the restart that editPlayer does.
		Session s = new Session().startServer("--skip-tutorial");
		// Playing once creates the player's saved file on the server; the host quits when the
		// commands run out.
		s.play(START);
		// editPlayer stops the server, rewrites the file of player 1 and restarts with the same
		// options, so the next play logs in to the changed base.
		s.editPlayer(1, change);
		return s;
	}

	static void building(XElement p, int cfgId, int level) {
		// Sets the level of the first building with that cfgId, adding one at a fixed position
		// with level 0 when the base has none; a building already present keeps its position.
		XElement b = p.Element("buildings").Elements().FirstOrDefault(x => (int)x.Element("cfgId") == cfgId);
		if (b == null)
			p.Element("buildings").Add(b = new XElement("Bld", new XElement("cfgId", cfgId), new XElement("level", 0), new XElement("x", 4.5), new XElement("y", -4.5)));
		b.Element("level").Value = level.ToString();
	}

	static void market(XElement p, int metalStock, long restockAt) {
		// Gives the base building cfgId 1 at level 3 and cfgId 12 at level 1, then sets the first
		// stock entry to metalStock, the second to 1,000 and the restock time in Unix seconds.
		building(p, 1, 3);
		building(p, 12, 1);
		p.Element("marketStock").Elements().First().Value = metalStock.ToString();
		p.Element("marketStock").Elements().ElementAt(1).Value = "1000";
		p.Element("marketRestockAt").Value = restockAt.ToString();
	}

	static string quote(string text) {
		// Wraps text as a JSON string literal; backslashes are doubled before quotes are escaped,
		// otherwise the backslashes added for the quotes would be doubled too, e.g. {"a":1}
		// becomes "{\"a\":1}".
		return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
	}

	static string[] concat(params object[] parts) {
		// Flattens string arrays and single strings into one command list in their order, so START
		// can sit among other commands; any other argument type fails the cast.
		return parts.SelectMany(x => x as string[] ?? new[] { (string)x }).ToArray();
	}

	[Fact]
	public void theMarketTradesTheQuantityTypedOnTheKeypad_stockAndResourcesChange() {
		// 604800 seconds is one week, so no restock happens during the test.
		using (Session s = player(p => market(p, 2000, Session.now + 604800))) {
			// Clicking 2, 5 and 1 on the keypad builds the quantity 251 digit by digit.
			string o = s.play("wait 10", "tap Terrain/Wrapper/Buildings/bmarket", ENTER, "wait 1", "click " + MARKET + "Available/Metal", "wait 1.5",
				"click " + TRADE + "Quantity/Edit Button", "wait 0.5", "click " + KEYS + "2", "click " + KEYS + "5", "click " + KEYS + "1",
				"show " + TRADE + "Quantity", "show " + TRADE + "Pay", PAY, "wait 3", "show Canvas/FrameTop", ENTER, "wait 1", "show " + MARKET + "Available");
			Assert.Contains(TRADE + "Quantity/Wrapper/Value: 251", o);
			// 251 metal at 1 / 1.8 × 1.2 ≈ 0.667 diamond each comes to about 167.3, shown as 168.
			Assert.Contains(TRADE + "Pay/First Button/Value: 168", o);
			Assert.Contains("Metal/Number: 5,251", o);
			Assert.Contains("Diamond/Number: 1,082", o);
			// The market's metal stock falls from 2,000 by the 251 bought.
			Assert.Contains(MARKET + "Available/Metal/Available: 1,749", o);
			Assert.Matches(@"<- #1 \d+;86;\d+;0;168;0;251;0;0", s.serverOutput);
		}
	}

	[Fact]
	public void marketPricesFollowTheRatiosWithProfit_storageAndResourcesLimitTheQuantity_tooDearOpensThePayDialog_theRestockRefills() {
		// The restock lies 45 seconds ahead, so the wait 35 near the end, added to the earlier
		// waits, passes it; 1,000 diamonds cannot pay for the whole 1,500 metal stock.
		using (Session s = player(p => { market(p, 1500, Session.now + 45); p.Element("diamond").Value = "1000"; })) {
			string o = s.play("wait 10", "tap Terrain/Wrapper/Buildings/bmarket", ENTER, "wait 1", "show " + MARKET + "Info",
				"click " + MARKET + "Available/Diamond", "wait 1.5", "show " + TRADE + "Quantity", "show " + TRADE + "Pay",
				"click " + TRADE + "Quantity/Edit Button", "wait 0.5", "click " + KEYS + "1", "click " + KEYS + "3", "show " + TRADE + "Pay",
				"click " + KEYS + "0", "click " + KEYS + "0", "show " + TRADE + "Quantity",
				"click " + MARKET + "Selected Wrapper/Selected/Close", "wait 1", "click " + MARKET + "Available/Metal", "wait 1.5", "show " + TRADE + "Pay",
				"click " + TRADE + "Pay/First Button/Max Button", "show " + TRADE, "slide " + TRADE + "Slider 1", PAY, "wait 1", "show Canvas/MiniModal",
				"click Canvas/MiniModal/Panel/Shadow", "show Canvas/MiniModal", "wait 35", "show " + MARKET);
			// Read right after opening, before the 45-second restock is due, so two digits of
			// seconds remain.
			Assert.Matches(@"Description: The market restocks in \d\ds\.", o);
			// diamonds for metal: 1.8 / 1 * 1.2 = 2.16 metal each, and only what the free storage holds (1,250 - 1,000)
			Assert.Contains(TRADE + "Quantity/Max Adjust: Limited by your storage", o);
			Assert.Contains(TRADE + "Pay/First Button/Value: 540", o);
			Assert.Contains(TRADE + "Pay/First Button/Value: 29", o);	// 13 typed
			Assert.Equal(2, Regex.Matches(o, TRADE + "Quantity/Wrapper/Value: 250").Count);	// 1,300 typed is held to 250
			// metal for diamonds: 1 / 1.8 * 1.2 = 0.667 diamond each; the whole stock costs 1,001, Max buys what 1,000 pays
			Assert.Contains(TRADE + "Pay/First Button/Value: 1,001", o);
			Assert.Contains(TRADE + "Quantity/Wrapper/Value: 1,499", o);
			Assert.Contains(TRADE + "Pay/First Button/Value: 1,000", o);
			Assert.Single(Regex.Matches(o, "Canvas/MiniModal/Panel/Box/Title: Missing resources"));	// closed by a tap beside it
			// Sliding to the whole stock costs 1,001 against 1,000 diamonds held, so 1 diamond is
			// missing.
			Assert.Contains("Canvas/MiniModal/Panel/Box/Price/Diamond/Text: 1", o);
			// Nothing was bought, so no request of that kind reached the server.
			Assert.DoesNotMatch(@"<- #1 \d+;86;", s.serverOutput);
			// After the restock time passed the stock is back at 2,000, and the next restock is a
			// week away, hence 6d 23h.
			Assert.Contains(MARKET + "Available/Metal/Available: 2,000", o);
			Assert.Contains(MARKET + "Info/Panel/Description: The market restocks in 6d 23h.", o);
		}
	}

	[Fact]
	public void rubitsPackagesShowStorePrices_theStoreRefusesAndNothingChanges_anApprovedPurchaseGoesToTheServerAndStaysPendingUncredited() {
		StandInStoreController.reset();
		StandInStoreController.setPrice("com.zionwars.game.inapp.pouch", 0.99m, "$0.99");
		StandInStoreController.setPrice("com.zionwars.game.inapp.bag", 4.99m, "$4.99");
		string toShop = "click " + CARDS + "prot7", store = "click Canvas/MiniModal/Panel/Box/PaySection/Actions/StoreButton";
		using (Session s = new Session().startServer("--skip-tutorial"))
		using (StringWriter log = new StringWriter()) {
			TextWriter console = Console.Out;
			// Output is captured in a synchronized writer, since the client may write from other
			// threads while the test reads it.
			Console.SetOut(TextWriter.Synchronized(log));
			try {
				UnityEngine.EngineHost.reset();
				Program.start(Session.root, s.clientData);
				foreach (string c in concat(START, "click Canvas/Frame/Shield", toShop, store, "wait 1", "show " + SHOP, "click " + SHOP + "ScrollView/Contents/pouch", "wait 1", "show Canvas/NotificationManager"))
					Program.run(c);
				string refused = log.ToString();
				Assert.Contains(SHOP + "ScrollView/Contents/pouch/Price/Text: $0.99", refused);
				Assert.Contains(SHOP + "ScrollView/Contents/bag/Price/Text: $4.99", refused);
				Assert.Contains(SHOP + "ScrollView/Contents/bag/Promo/Text: <size=12>Bonus</size> 8%", refused);
				Assert.Contains("Your purchase is being processed.", refused);
				Assert.Equal("0", File.ReadAllText(Path.Combine(s.clientData, "general.data")).Split('@')[6]);	// no purchase to redeliver

				// The receipt nests JSON in JSON: the purchase token sits in a string inside the
				// payload, which itself sits as a string inside the receipt, so quote is applied
				// at each level.
				string payload = "{\"json\":" + quote("{\"purchaseToken\":\"tok7\"}") + ",\"signature\":\"s\"}";
				string receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.7\",\"Payload\":" + quote(payload) + "}";
				// From here on the store holds an approved bag purchase under transaction GPA.7.
				Assert.True(StandInStoreController.approve("com.zionwars.game.inapp.bag", "GPA.7", receipt));
				foreach (string c in new[] { "wait 2", "click Canvas/Frame/Shield", toShop, store, "wait 1", "show " + SHOP, "click " + SHOP + "ScrollView/Contents/pouch", "show Canvas/FrameTop" })
					Program.run(c);
				// Only output printed after the first phase is checked, by cutting off the length
				// already read.
				string pending = log.ToString().Substring(refused.Length);
				Assert.Matches(@"<- #1 \d+;95;\d+;2;1;GPA\.7;tok7", s.serverOutput);
				// The receipt reaches the server once, although the shop was opened and clicked
				// again.
				Assert.Single(Regex.Matches(s.serverOutput, @"<- #1 \d+;95;"));
				Assert.Contains(SHOP + "Pending: A purchase is still being processed.", pending);
				Assert.Contains("nothing at " + SHOP + "ScrollView/Contents/pouch took it", pending);
				// While a purchase is pending, no further purchase starts.
				Assert.False(Game.instance.getIAPManager().buy(1));
				// Rubits stay at 100: the pending bag is not credited.
				Assert.Contains("Rubits/Number: 100", pending);
			} finally {
				Console.SetOut(console);
				UnityEngine.EngineHost.quit();
				UnityEngine.EngineHost.reset();
				StandInStoreController.reset();
			}
		}
	}

	[Fact]
	public void protectionBoughtWithRubitsShowsItsTimeAndCooldown_withoutRubitsTheShopOfferOpens() {
		using (Session s = new Session().startServer("--skip-tutorial")) {
			string o = s.play(concat(START, "click Canvas/Frame/Shield", "wait 1", "click " + CARDS + "prot7", "wait 1", "show Canvas/MiniModal",
				"click Canvas/Frame/Shield", "click " + CARDS + "prot1", "wait 1", "click Canvas/Frame/Shield", "wait 1", "show " + PROTECTION,
				"click " + CARDS + "prot3", "show Canvas/FrameTop"));
			// prot7 is clicked while the player has too few rubits and opens the offer to get more
			// instead.
			Assert.Contains("Canvas/MiniModal/Panel/Box/Title: Not enough rubits", o);
			Assert.Contains("Canvas/MiniModal/Panel/Box/PaySection/Actions/StoreButton/Text: Get rubits", o);
			Assert.Contains(PROTECTION + "Header/Status/Text: Protection active", o);
			Assert.Contains(PROTECTION + "Header/Time: 23h 59m", o);
			Assert.Contains(CARDS + "prot1/Title: Cooldown", o);
			Assert.Contains(CARDS + "prot1/Sub Title/Text: 1d 23h 59m", o);
			Assert.Contains("nothing at " + CARDS + "prot3 took it", o);	// no second package in the cooldown
			// 100 rubits less the 30 that the logged request carries.
			Assert.Contains("Rubits/Number: 70", o);
			Assert.Matches(@"<- #1 \d+;88;\d+;1;30 on 100", s.serverOutput);
			// Only one purchase reached the server: prot3 took no click during the cooldown.
			Assert.Single(Regex.Matches(s.serverOutput, @"<- #1 \d+;88;"));
		}
	}

	[Fact]
	public void theDailyBonusTimerAsksTheServer_theHQShowsTheBonus_collectingOneResourceAddsIt() {
		// The bonus becomes due 25 seconds after the edit; the first click, about 10 seconds in,
		// comes too early, and the second, 20 seconds later, comes after it.
		using (Session s = player(p => p.Element("dailyBonusAt").Value = (Session.now + 25).ToString())) {
			string o = s.play("wait 10", "click " + BUBBLE, "wait 20", "click " + BUBBLE, "wait 1", "show " + PANELS,
				"click " + PANELS + "DailyBonusPanel/Box/Options/Metal", "wait 3", "show Canvas/FrameTop");
			Assert.Single(Regex.Matches(o, "DailyBonusPanel/Box/Title: Daily reward"));	// not before the timer ends
			Assert.Contains("DailyBonusPanel/Box/Options/Metal/Text: 500", o);
			Assert.Contains("DailyBonusPanel/Box/Options/Diamond/Text: 200", o);
			Assert.Contains("DailyBonusPanel/Box/Options/Rubits/Text: 1", o);
			// Choosing the metal option adds its 500 to the metal shown.
			Assert.Contains("Metal/Number: 5,500", o);
			Assert.Matches(@"<- #1 \d+;93;\d+\r?\n", s.serverOutput);
			Assert.Matches(@"<- #1 \d+;94;\d+;1\r?\n", s.serverOutput);
		}
	}

	[Fact]
	public void campaignsShowProgressFromTheBase_aReachedStepsRubitsAreCollected_afterTheLastStepTheCampaignIsCompleted() {
		// Campaign progress is derived from the base, so buildings cfgId 1 at level 2 and cfgId 2
		// at level 4 are set, and the first campaign entry is set to step 3.
		using (Session s = player(p => { building(p, 1, 2); building(p, 2, 4); p.Element("campaignSteps").Elements().First().Value = "3"; })) {
			string o = s.play("wait 10", "click Canvas/Frame/Campaign", "wait 1", "show " + CAMPAIGNS, "click " + CAMPAIGNS + "cnyx/Left/Circle/Collect",
				"click " + CAMPAIGNS + "chq/Left/Circle/Collect", "click " + CAMPAIGNS + "crobot/Left/Circle/Collect", "wait 1.5", "show " + CAMPAIGNS, "show Canvas/FrameTop");
			// Before collecting, chq has reached its step while cnyx has not, so cnyx's collect
			// button takes no click.
			Assert.Contains(CAMPAIGNS + "chq/Left/Text: 2 / 2", o);
			Assert.Contains(CAMPAIGNS + "chq/Left/Circle/Collect/Step/Label: 1", o);
			Assert.Contains(CAMPAIGNS + "crobot/Left/Circle/Collect/Step/Label: 3", o);
			Assert.Contains(CAMPAIGNS + "cnyx/Left/Text: 0 / 1", o);
			Assert.Contains("nothing at " + CAMPAIGNS + "cnyx/Left/Circle/Collect took it", o);
			// After collecting, chq moves on to its next step, 2 of 3.
			Assert.Contains(CAMPAIGNS + "chq/Left/Text: 2 / 3", o);
			Assert.Contains(CAMPAIGNS + "chq/Details/Reward/Value: 10", o);
			// crobot's last step was collected, so it shows as completed.
			Assert.Contains(CAMPAIGNS + "crobot/Details/Finished/Done: Campaign completed!", o);
			Assert.Contains(CAMPAIGNS + "crobot/Details/Finished/Text: Current: 4", o);
			Assert.Contains("Rubits/Number: 125", o);
			Assert.Matches(@"<- #1 \d+;80;\d+;2\r?\n", s.serverOutput);
			Assert.Matches(@"<- #1 \d+;80;\d+;1\r?\n", s.serverOutput);
		}
	}
}
