/*
 * Shows the player's combat reports in a two-tab modal, attack and defense, and lets a report
 * start a revenge attack. init builds the tabs and requests attack reports at once. Defense
 * reports are requested the first time tab 2 opens. The server replies reach loadAttacks and
 * loadDefenses, which build one CombatReport row per entry and keep the list that run refreshes. A
 * revenge goes from callRevengeCheck to the server, and then parseRevengeCheckResponse either
 * shows a shield message or calls attack.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class ReportController : LazyModalBaseController
{

	private Object reportPrefab;
	private Transform tAttackReports;
	private Transform tDefenseReports;
	private Transform tCheckRevenge;
	private bool withZion;
	private bool defensesRequested;
	private CombatReport revengeReport;
	private int revengeTargetId;
	private int revengeReportId;
	private UIAnimation revengeAnim;

	private List<CombatReport> attackReports = new List<CombatReport>();
	private List<CombatReport> defenseReports = new List<CombatReport>();
	private int tabSelected = 1;

	public override void open()
	{
		base.open();
		// When base.open leaves canOpen false, no state is reset and no tab is opened.
		if (!canOpen)
			return;

		withZion = Region.instance.hasZion();
		revengeTargetId = 0;

		// The defense tab opens first only when there are new reports; otherwise the attack tab
		// opens.
		int tabIndex = Region.instance.hasNewReports() ? 2 : 1;
		Transform tab = tPanel.Find("Tabs/Tabs/Tab " + tabIndex);
		openTab(tab);

		setFrameTopStatus(false);
	}

	public void openTab(Transform tab)
	{
		if (tab.name == "Tab 2")
		{
			tabSelected = 2;
			//only read new reports when the player reads the defenses (home)
			Region.instance.resetNewReports();

			//load defense reports on click
			if (!defensesRequested)
			{
				// The flag is set before sending and is never cleared here, so defense reports are
				// requested at most once per controller instance.
				defensesRequested = true;
				Server.send(ActionEnum.DEFENSE_REPORTS);
			}
		}
		else
			tabSelected = 1;

		General.openTab(tab);
		// Refreshing right away keeps the times on the newly visible tab current without waiting
		// for the next run call.
		refreshReportsTime();
	}

	protected override bool init()
	{
		runInterval = 5;
		section = SectionEnum.REPORTS;
		setTitle("reports.title");
		setTabs(tPanel.Find("Tabs/Tabs"), openTab);
		tPanel.Find("Tabs/Tabs/Tab 1").GetComponent<Text>().text = Language.get("reports.tab.attack");
		tPanel.Find("Tabs/Tabs/Tab 2").GetComponent<Text>().text = Language.get("reports.tab.defense");

		tAttackReports = tPanel.Find("Tabs/Contents/Tab 1/ScrollView/List");
		tAttackReports.gameObject.SetActive(false);
		tDefenseReports = tPanel.Find("Tabs/Contents/Tab 2/ScrollView/List");
		tDefenseReports.gameObject.SetActive(false);

		reportPrefab = Resources.Load("Prefabs/CombatReport");

		// Clears whatever rows the prefab lists already hold, so only rows built by load remain.
		for (int i = tDefenseReports.childCount - 1; i >= 0; i--)
			Destroy(tDefenseReports.GetChild(i).gameObject);
		for (int i = tAttackReports.childCount - 1; i >= 0; i--)
			Destroy(tAttackReports.GetChild(i).gameObject);

		Transform tTab1 = tPanel.Find("Tabs/Contents/Tab 1");
		Transform tTab2 = tPanel.Find("Tabs/Contents/Tab 2");

		tTab1.gameObject.SetActive(false);
		tTab1.Find("Loading").gameObject.SetActive(true);
		tTab1.Find("Empty").gameObject.SetActive(false);
		tTab1.Find("Empty").GetComponent<Text>().text = Language.get("reports.attack.empty");

		tTab2.gameObject.SetActive(false);
		tTab2.Find("Loading").gameObject.SetActive(true);
		tTab2.Find("Empty").gameObject.SetActive(false);
		tTab2.Find("Empty").GetComponent<Text>().text = Language.get("reports.defense.empty");

		tCheckRevenge = tPanel.Find("CheckRevenge");
		setCheckRevengeCloud(false);

		// Attack reports are requested during init, so they load even if the attack tab is never
		// clicked.
		Server.send(ActionEnum.ATTACK_REPORTS);

		return true;
	}

	public void loadAttacks(string[] elements)
	{
		attackReports = load(true, elements);
	}

	public void loadDefenses(string[] elements)
	{
		defenseReports = load(false, elements);
	}

	private List<CombatReport> load(bool isAttacks, string[] elements)
	{
		Transform container = (isAttacks ? tAttackReports : tDefenseReports);
		List<CombatReport> reports = new List<CombatReport>();

		Transform tTab = tPanel.Find("Tabs/Contents/Tab " + (isAttacks ? 1 : 2));
		tTab.Find("Loading").gameObject.SetActive(false);

		// The first two elements are skipped; report entries start at index 2, each a
		// '@'-separated record.
		for (int i = 2; i < elements.Length; i++)
		{
			string[] items = elements[i].Split('@');

			GameObject newReport = Instantiate(reportPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			Transform transf = newReport.transform;
			transf.SetParent(container);
			transf.localScale = Vector3.one;

			CombatReport report = transf.GetComponent<CombatReport>();
			reports.Add(report);
			int j = 0;

			// The fixed part of each record is 15 fields: three loot values, eleven values for
			// init and four flags where "1" means true. For example, a record with 21 fields
			// carries two ships after the fixed part.
			GameResources loot = new GameResources(int.Parse(items[j++]), int.Parse(items[j++]), int.Parse(items[j++]));

			// The float is parsed with the invariant culture, so '.' is the decimal separator
			// whatever the device locale.
			report.init(int.Parse(items[j++]), isAttacks, loot, withZion, int.Parse(items[j++]), items[j++],
				items[j++], int.Parse(items[j++]), float.Parse(items[j++], CultureInfo.InvariantCulture), int.Parse(items[j++]), long.Parse(items[j++]),
				items[j++] == "1", items[j++] == "1", items[j++] == "1", items[j++] == "1");

			// The fields after the fixed 15 are read in groups of three, one setShip call per
			// group, so they must come in whole triples.
			while (j < items.Length)
				report.setShip(int.Parse(items[j++]), int.Parse(items[j++]), int.Parse(items[j++]));
		}

		// An empty reply shows the Empty text and leaves the list container hidden.
		if (reports.Count == 0)
			tTab.Find("Empty").gameObject.SetActive(true);
		else
			container.gameObject.SetActive(true);

		// A vertical normalized position of 1 scrolls the list to the top.
		container.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

		return reports;
	}

	public override void close(bool closeToRegion)
	{
		setFrameTopStatus(true);
		base.close(closeToRegion);
	}

	public override void run()
	{
		refreshReportsTime();
	}

	private void refreshReportsTime()
	{
		List<CombatReport> reports = (tabSelected == 1 ? attackReports : defenseReports);
		foreach (CombatReport report in reports)
			report.updateTime();
	}

	public void parseRevengeCheckResponse(string[] elements)
	{
		// A result of 0 means the target is shielded. Any other value is compared with the pending
		// report's user id.
		int result = int.Parse(elements[2]);
		if (result == 0)
		{       //has a shield
			tCheckRevenge.Find("Text").GetComponent<Text>().text = Language.get("reports.revenge.error", new string[] { revengeReport.getUserName() });
			tCheckRevenge.Find("Text").gameObject.SetActive(true);
			tCheckRevenge.Find("Loading").gameObject.SetActive(false);

			// If the fade-in is still running, the removal waits for its callback, so the two
			// fades do not overlap.
			if (revengeAnim == null || !revengeAnim.isActive())
				removeRevengeCover();
			else
				revengeAnim.setCallBack(removeRevengeCover);
		}
		else
		{       //no shield - initiate combat
			// Combat starts only when the returned id matches the user of the report being
			// checked.
			if (revengeReport != null && revengeReport.getUserId() == result)
			{
				setCheckRevengeCloud(false);
				revengeTargetId = revengeReport.getUserId();
				revengeReportId = revengeReport.getId();
				attack();
			}
		}

		// Clearing the pending report lets callRevengeCheck accept a new request.
		revengeReport = null;
	}

	private void removeRevengeCover()
	{
		revengeAnim = AnimationManager.addFade(tCheckRevenge.gameObject, 3, 2.5f, false);
		// The callback hides the cloud once the fade-out ends.
		revengeAnim.setCallBack(setCheckRevengeCloud);
	}

	private void setCheckRevengeCloud()
	{
		setCheckRevengeCloud(false);
	}

	private void setCheckRevengeCloud(bool active)
	{
		tCheckRevenge.gameObject.SetActive(active);

		if (active)
		{
			// Alpha starts at 0 so the fade-in begins from invisible.
			tCheckRevenge.GetComponent<CanvasGroup>().alpha = 0;
			tCheckRevenge.Find("Loading").gameObject.SetActive(true);
			tCheckRevenge.Find("Text").gameObject.SetActive(false);
			revengeAnim = AnimationManager.addFade(tCheckRevenge.gameObject, .5f, true);
		}
	}

	public void callRevengeCheck(CombatReport report)
	{
		// Only one revenge check can be pending; further calls are ignored until a response
		// arrives.
		if (revengeReport != null)
			return;

		revengeReport = report;

		setCheckRevengeCloud(true);
		Server.send(ActionEnum.CHECK_REVENGE, new object[] { report.getUserId() });
	}

	private void attack()
	{
		if (!Game.instance.canAttackWithMaintenance(true))
			return;

		GameResources attackPrice = CombatManager.getAttackPrice(Region.instance.getHQLevel());

		if (Region.instance.canBuy(attackPrice, false))
			Game.instance.changeToCombat(revengeReportId, revengeTargetId);
		else
		{
			Response resp = new Response();
			resp.price = attackPrice;
			// attack is passed as the callback, so invoking it re-runs both the maintenance and
			// the price checks.
			MiniModal.instance.open(resp, attack);
		}
	}
}
