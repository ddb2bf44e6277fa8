/*
 * Shows a three-tab statistics modal: league details, a player ranking and an alliance ranking.
 * open resets the loaded flags, hides the ranking tabs for users without a name, selects the
 * user's league without animation and shows the first tab. The ranking tabs load lazily. openTab
 * clears the rows, sends a server request and marks it pending. The public load methods then build
 * rows from the '@'-separated elements they receive and mark the list as loaded. The pending and
 * loaded flags stop duplicate requests, and close(true) destroys all rows so the next visit
 * reloads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatisticsController : LazyModalBaseController
{
    /**
     * Region Fields
     */
    private Transform tLeagueSelected, tPlayerTab, tAllianceTab, tUsersLoading, tAlliancesLoading, tUserList, tUsersOrder, tAllianceList, tAlliancesJoinList, tAllianceFilter;
    /// <summary>
    /// Filled in league config order by initLeague and indexed by config id minus one in
    /// openLeagueDetails, so ids must run 1, 2, 3… in that same order.
    /// </summary>
    private List<Transform> tLeagues = new List<Transform>();
    private CfgLeague leagueSelected;
    private Transform tLeaguePanel;
    private Object userRowPrefab, allianceRowPrefab;
    /// <summary>
    /// A LoadingCalled flag is true between a request and its response; a Loaded flag is true once
    /// rows are built. open resets only the Loaded flags and the join filter, not the pending
    /// flags.
    /// </summary>
    private bool usersLoadingCalled, alliancesLoadingCalled, alliancesJoinLoadingCalled,  usersLoaded, alliancesLoaded, alliancesJoinLoaded, withAllianceFilter;
    /// <summary>
    /// Starts at 0; onChangePlayerSort sets 2 for XP and 1 for medals, and the value is sent with
    /// USER_STATISTICS.
    /// </summary>
    private int playerSort;

    /**
     * Constructor
     */
    public StatisticsController() { }

    /**
     * Implementation Methods
     */
    public override void open()
    {
        base.open();
        // base.open decides canOpen; nothing below runs when the modal may not open.
        if (!canOpen) return;

        setFrameTopStatus(false);
        // Clearing the loaded flags forces fresh server data the next time a ranking tab is shown
        // during this opening.
        usersLoaded = alliancesLoaded = alliancesJoinLoaded = withAllianceFilter = false;

        /*
         * if was able to open the modal, but the user doesnt have a name,
         * means that he will be registered at this moment. 
         * In this case we can't show the statistics for he/her
         */
        bool hasRegistered = Region.instance.hasUserName();
        tPanel.Find("Tabs/Tabs/Tab 2").gameObject.SetActive(hasRegistered);
        tPanel.Find("Tabs/Tabs/Tab 3").gameObject.SetActive(hasRegistered);

        // auto = true applies the highlight instantly rather than through the fade and scale
        // animations used for clicks.
        openLeagueDetails(Region.instance.getLeagueId(), true);
        openTab(0);
        setMyLeague();
    }

    /// <summary>
    /// Opens normally, then switches the alliance tab to the list of alliances the user can join;
    /// index 2 is the third tab.
    /// </summary>
    public void openAlliancesToApply()
    {
        open();
        if (!canOpen) return;

        withAllianceFilter = true;
        openTab(2);
    }

    /// <summary>
    /// Reopens without resetting flags or reselecting a league, so lists loaded earlier stay as
    /// they were.
    /// </summary>
    public void recover()
    {
        base.open();
        if (!canOpen) return;

        setFrameTopStatus(false);
    }

    protected override bool init()
    {
        section = SectionEnum.STATISTICS;
        Transform tTabs = tPanel.Find("Tabs/Tabs");
        tTabs.Find("Tab 1").GetComponent<Text>().text = Language.get("statistics.tab1.title");
        tTabs.Find("Tab 2").GetComponent<Text>().text = Language.get("statistics.tab2.title");
        tTabs.Find("Tab 3").GetComponent<Text>().text = Language.get("statistics.tab3.title");

        // These find and cache the transforms that openTab and the load methods use, so they must
        // run before the first openTab.
        initLeague();
        initUsersStats();
        initAlliancesStats();

        /**
         * Tabs
         */
        setTabs(tTabs, openTab);
        openTab(0);

        return true;
    }

    /// <summary>
    /// elements[2] holds the sort type and user rows start at elements[3], so the position shown is
    /// i - 2 (elements[3] is rank 1). Each row is userId@name@allianceId@acronym@xp@medals.
    /// </summary>
    public void loadUserStatistics(string[] elements)
    {
        for (int i = 3; i < elements.Length; i++)
        {
            string[] cols = elements[i].Split('@');
            GameObject goRow = (GameObject)Instantiate(userRowPrefab, Vector3.zero, Quaternion.identity);
            Transform tRow = goRow.transform;
            tRow.name = "Row"; 
            tRow.SetParent(tUserList);
            tRow.localScale = Vector3.one;

            int col = 0, userId = int.Parse(cols[col++]);
            tRow.Find("Position").GetComponent<Text>().text = (i - 2).ToString();
            string userName = cols[col++];
            tRow.Find("Name Wrapper/Name").GetComponent<Text>().text = userName;
            int allianceId = int.Parse(cols[col++]);
            Transform tAllianceAcronym = tRow.Find("Name Wrapper/Alliance");
            // The acronym column is present even without an alliance. For "42@Ann@0@@1200@35" the
            // acronym is hidden and col still advances, so XP reads 1200 and medals read 35.
            if (allianceId > 0)
            {
                tAllianceAcronym.GetComponent<Text>().text = cols[col++];
                tAllianceAcronym.gameObject.SetActive(true);
            }
            else
            {
                tAllianceAcronym.gameObject.SetActive(false);
                col++;
            }

            tRow.Find("XP/Value").GetComponent<Text>().text = NumberUtils.format(int.Parse(cols[col++]));
            tRow.Find("Medals/Value").GetComponent<Text>().text = NumberUtils.format(int.Parse(cols[col++]));
            
            // The signed-in user's own row is highlighted.
            if (userId == Region.instance.getUserId())
            {
                tRow.GetComponent<Image>().color = UIColor.getAlpha(1f);
            }

            Button button = tRow.GetComponent<Button>();
            // userId and userName are declared inside the loop, so each listener captures its own
            // row's values.
            button.onClick.AddListener(delegate() { GetComponent<ProfileController>().open(userId, userName, true); });
        }

        Transform tParent = tUserList.parent;
        tParent.Find("Empty").gameObject.SetActive(tUserList.childCount == 0);

        int type = int.Parse(elements[2]);
        // Type 1 turns on the medals toggle and any other positive type turns on XP. Setting isOn
        // may fire onChangePlayerSort, but usersLoadingCalled is still true here, so its
        // openTab(1) returns early and only playerSort is synced.
        if (type > 0)
        {
            tUsersOrder.Find("XP").GetComponent<Toggle>().isOn = type != 1;
            tUsersOrder.Find("Medals").GetComponent<Toggle>().isOn = type == 1;
            tUsersOrder.gameObject.SetActive(true);
        }

        tUsersLoading.gameObject.SetActive(false);
        usersLoadingCalled = false;
        usersLoaded = true;

        tParent.gameObject.SetActive(true);
        tParent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Reached only when a sort toggle turns on. Choosing the current sort does nothing; otherwise
    /// it drops the cached list and requests it again in the new order.
    /// </summary>
    void onChangePlayerSort(bool isXP)
    {
        int newSort = isXP ? 2 : 1;
        if (playerSort == newSort)
            return;

        playerSort = newSort;
        usersLoaded = false;
        openTab(1);
    }

    public void loadAllianceStatistics(string[] elements)
    {
        loadAllianceStatistics(tAllianceList, elements);

        // Shared by the normal and join lists, so hiding the spinner and setting the flags happen
        // in these wrappers, not in the row builder.
        tAlliancesLoading.gameObject.SetActive(false);
        tAllianceList.gameObject.SetActive(true);
        
        alliancesLoadingCalled = false;
        alliancesLoaded = true;
    }
    public void loadJoinAllianceStatistics(string[] elements)
    {
        loadAllianceStatistics(tAlliancesJoinList, elements);

        tAlliancesLoading.gameObject.SetActive(false);
        tAlliancesJoinList.gameObject.SetActive(true);

        alliancesJoinLoadingCalled = false;
        alliancesJoinLoaded = true;
    }

    /// <summary>
    /// Builds alliance rows into either list. Rows start at elements[2], so the position shown is i
    /// - 1. Each row is allianceId@acronym@members@medals.
    /// </summary>
    void loadAllianceStatistics(Transform tList, string[] elements)
    {
        Transform tPanel = tList.parent;
        RectTransform rtPanel = tPanel.GetComponent<RectTransform>();
        // The join filter only makes sense for a registered user without an alliance. The scroll
        // panel's top edge moves down by 100 to make room for it, or by 40 when it is hidden.
        if (Region.instance.getAllianceId() == 0 && Region.instance.hasUserName())
        {
            tAllianceFilter.gameObject.SetActive(true);
            rtPanel.offsetMax = new Vector2(rtPanel.offsetMax.x, -100);
            // Keeps the toggle in step with the current list. If this fires onJoinFilter,
            // openTab(2) finds the pending flag still set and only switches the visible list.
            tAllianceFilter.GetComponent<Toggle>().isOn = withAllianceFilter;
        }
        else
        {
            tAllianceFilter.gameObject.SetActive(false);
            rtPanel.offsetMax = new Vector2(rtPanel.offsetMax.x, -40);
        }

        for (int i = 2; i < elements.Length; i++)
        {
            string[] cols = elements[i].Split('@');
            GameObject goRow = (GameObject)Instantiate(allianceRowPrefab, Vector3.zero, Quaternion.identity);
            Transform tRow = goRow.transform;
            tRow.name = "Row";
            tRow.SetParent(tList);
            tRow.localScale = Vector3.one;

            int col = 0, allianceId = int.Parse(cols[col++]);
            tRow.Find("Position").GetComponent<Text>().text = (i - 1).ToString();
            string acronym = cols[col++];
            tRow.Find("Name").GetComponent<Text>().text = acronym;
            tRow.Find("Members/Value").GetComponent<Text>().text = NumberUtils.format(int.Parse(cols[col++]));
            tRow.Find("Medals/Value").GetComponent<Text>().text = NumberUtils.format(int.Parse(cols[col++]));

            // For a user with no alliance, getAllianceId() is 0 here, so no row matches unless an
            // alliance id of 0 is sent.
            if (allianceId == Region.instance.getAllianceId())
                tRow.GetComponent<Image>().color = UIColor.getAlpha(1f);

            Button button = tRow.GetComponent<Button>();
            button.onClick.AddListener(delegate() { GetComponent<AllianceController>().openFromStats(allianceId, acronym); });
        }

        tPanel.Find("Empty").gameObject.SetActive(tList.childCount == 0);
        tPanel.gameObject.SetActive(true);
        tPanel.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
    }

    void clearUserRows()
    {
        // The loop runs backwards so the child indexes stay valid while children are removed.
        for (int i = tUserList.childCount - 1; i >= 0; i--)
        {
            Destroy(tUserList.GetChild(i).gameObject);
        }

        // The list and the sort row are hidden and the spinner is shown until loadUserStatistics
        // arrives.
        tUserList.parent.gameObject.SetActive(false);
        tUsersOrder.gameObject.SetActive(false);
        tUsersLoading.gameObject.SetActive(true);
    }

    /// <summary>
    /// Destroys the rows of only the chosen list, but hides both lists, the filter and the panel so
    /// nothing stale shows while the request is pending.
    /// </summary>
    void clearAllianceRows(bool join)
    {
        if (join)
        {
            for (int i = tAlliancesJoinList.childCount - 1; i >= 0; i--)
            {
                Destroy(tAlliancesJoinList.GetChild(i).gameObject);
            }
        }
        else
        {
            for (int i = tAllianceList.childCount - 1; i >= 0; i--)
            {
                Destroy(tAllianceList.GetChild(i).gameObject);
            }
        }
        
        tAllianceList.parent.gameObject.SetActive(false);
        tAllianceList.gameObject.SetActive(false);
        tAlliancesJoinList.gameObject.SetActive(false);
        tAllianceFilter.gameObject.SetActive(false);
        tAlliancesLoading.gameObject.SetActive(true);
    }

    void initLeague()
    {
        // Builds one clickable entry per configured league and fills the fixed labels of the
        // details panel.
        Transform tTab = tPanel.Find("Tabs/Contents/Tab 1");
        tLeaguePanel = tTab.Find("Panel");
        tTab.Find("Text").GetComponent<Text>().text = Language.get("league.details", new string[] { System.Environment.NewLine});

        tLeaguePanel.Find("Daily Reward/Title").GetComponent<Text>().text = Language.get("league.dailyBonus.title");
        tLeaguePanel.Find("Daily Reward/Details").GetComponent<Text>().text = Language.get("league.dailyBonus.subTitle");
        tLeaguePanel.Find("Medals/Title").GetComponent<Text>().text = Language.get("league.medals.title");
        tLeaguePanel.Find("Bonus/Title").GetComponent<Text>().text = Language.get("league.stealBonus.title");

        // This local name hides the field of the same name, so the field is reached through
        // this.tLeagues below.
        Transform tLeagues = tTab.Find("ScrollView/Contents");
        for (int i = tLeagues.childCount - 1; i >= 0; i--)
        {
            Destroy(tLeagues.GetChild(i).gameObject);
        }

        Object prefab = Resources.Load("Prefabs/League");
        foreach (CfgLeague cfgLeague in Game.instance.getCfgLeagues())
        {
            GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
            Transform tLeague = go.transform;
            tLeague.name = cfgLeague.getCode();
            tLeague.SetParent(tLeagues);
            tLeague.localScale = Vector3.one;

            tLeague.Find("Name").GetComponent<Text>().text = cfgLeague.getName();
            tLeague.Find("Medals").GetComponent<Text>().text = NumberUtils.format(cfgLeague.getMedalsRequired());

            Image image = tLeague.Find("Image").GetComponent<Image>();
            image.sprite = cfgLeague.getSprite();
            image.SetNativeSize();
            image.transform.localScale = cfgLeague.getVectorScale();

            // id is a per-iteration local, so each button opens its own league.
            int id = cfgLeague.getId();
            Button button = go.GetComponent<Button>();
            button.onClick.AddListener(delegate() { openLeagueDetails(id, false); });
            this.tLeagues.Add(go.transform);
        }
    }

    void initUsersStats()
    {
        userRowPrefab = Resources.Load("Prefabs/StatsUserRow");
        tPlayerTab = tPanel.Find("Tabs/Contents/Tab 2");
        tUsersLoading = tPlayerTab.Find("Loading");
        tUserList = tPlayerTab.Find("ScrollView/Contents");
        tUsersOrder = tPlayerTab.Find("Order");

        tPlayerTab.Find("ScrollView/Empty").GetComponent<Text>().text = Language.get("general.emptyList");

        tPlayerTab.Find("Search/Button/Text").GetComponent<Text>().text = Language.get("statistics.filter");
        tPlayerTab.Find("Search").position = new Vector3(0, 0, 0);

        tUsersOrder.Find("Label").GetComponent<Text>().text = Language.get("statistics.sort.title") + ":";
        tUsersOrder.Find("XP/Label").GetComponent<Text>().text = Language.get("statistics.sort.experience");
        tUsersOrder.Find("Medals/Label").GetComponent<Text>().text = Language.get("statistics.sort.medals");

        Toggle toggle = tUsersOrder.Find("XP").GetComponent<Toggle>();
        // Existing listeners are removed first so a repeated init does not stack handlers.
        toggle.onValueChanged.RemoveAllListeners();
        // Only a toggle turning on reacts, so the toggle being switched off does not trigger a
        // second reload.
        toggle.onValueChanged.AddListener(delegate(bool value) { if (value) onChangePlayerSort(true); });

        toggle = tUsersOrder.Find("Medals").GetComponent<Toggle>();
        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(delegate(bool value) { if (value) onChangePlayerSort(false); });
    }

    void initAlliancesStats()
    {
        allianceRowPrefab = Resources.Load("Prefabs/StatsAllianceRow");
        tAllianceTab = tPanel.Find("Tabs/Contents/Tab 3");
        tAlliancesLoading = tAllianceTab.Find("Loading");
        tAllianceList = tAllianceTab.Find("ScrollView/Contents");
        tAlliancesJoinList = tAllianceTab.Find("ScrollView/JoinContents");
        tAllianceFilter = tAllianceTab.Find("Join Filter");

        tAllianceFilter.Find("Label").GetComponent<Text>().text = Language.get("statistics.alliance.filter");
        tAllianceTab.Find("ScrollView/Empty").GetComponent<Text>().text = Language.get("general.emptyList");
        tAllianceFilter.GetComponent<Toggle>().onValueChanged.AddListener(onJoinFilter);
    }

    void setMyLeague()
    {
        Transform tMyLeague = tPanel.Find("League");
        Image image = tMyLeague.Find("Image").GetComponent<Image>();

        CfgLeague league = Region.instance.getLeague();
        // The user's league badge is drawn at 90% of the league's configured scale.
        image.transform.localScale = league.getVectorScale() * 0.9f;
        image.sprite = league.getSprite();
        image.SetNativeSize();

        tMyLeague.Find("Medals").GetComponent<Text>().text = NumberUtils.format(Region.instance.getMedals());
    }

    /// <summary>
    /// Reverses the highlight of the current league entry. It needs tLeagueSelected and
    /// leagueSelected to refer to the same league, which openLeagueDetails keeps true.
    /// </summary>
    void clearPreviousLeague()
    {
        AnimationManager.addFade(tLeagueSelected.Find("Selected").gameObject, 0.1f, false);
        AnimationManager.addScale(tLeagueSelected.Find("Image").gameObject, 0.1f, leagueSelected.getScale());
        leagueSelected = null;
    }

    /// <summary>
    /// Moves the highlight to a league entry and fills the details panel from its config. For
    /// example, cfgId 3 selects tLeagues[2].
    /// </summary>
    void openLeagueDetails(int cfgId, bool auto)
    {
        if (leagueSelected != null)
            clearPreviousLeague();

        tLeagueSelected = tLeagues[cfgId - 1];
        if (auto)
        {
            tLeagueSelected.Find("Selected").GetComponent<CanvasGroup>().alpha = 1f;
            tLeagueSelected.Find("Image").localScale = Vector3.one;
        }
        else
        {
            AnimationManager.addFade(tLeagueSelected.Find("Selected").gameObject, 0.25f, true);
            AnimationManager.addScale(tLeagueSelected.Find("Image").gameObject, 0.25f, 1);
        }

        leagueSelected = Game.instance.getCfgLeague(cfgId);

        tLeaguePanel.Find("Title/Text").GetComponent<Text>().text = leagueSelected.getName();

        GameResources dailyBonus = leagueSelected.getDailyBonus();
        Transform tValues = tLeaguePanel.Find("Daily Reward/Values");
        // The value slots are laid out in two columns: metal and diamond in column 1 (Value 1, 2),
        // zion and rubits in column 2 (Value 3, 4).
        tValues.Find("Col 1/Value 1").GetComponent<Text>().text = NumberUtils.format(dailyBonus.metal);
        tValues.Find("Col 2/Value 3").GetComponent<Text>().text = NumberUtils.format(dailyBonus.zion);
        tValues.Find("Col 1/Value 2").GetComponent<Text>().text = NumberUtils.format(dailyBonus.diamond);
        tValues.Find("Col 2/Value 4").GetComponent<Text>().text = NumberUtils.format(dailyBonus.rubits);

        tLeaguePanel.Find("Medals/Medals").GetComponent<Text>().text = NumberUtils.format(leagueSelected.getMedalsRequired());
        // The daily medal expiry is passed as a localisation parameter, wrapped in rich-text size,
        // colour and bold tags on a new line.
        string medalsExpirePerDay = System.Environment.NewLine + "<size=20><color=#ffaf67><b>"+ leagueSelected.getMedalsExpirePerDay() + "</b></color></size>";
        tLeaguePanel.Find("Medals/Details").GetComponent<Text>().text = Language.get("league.medals.expireInfo", new string[] { medalsExpirePerDay });

        // The steal bonus is a fraction and the cast truncates: 0.155 becomes 15%.
        tLeaguePanel.Find("Bonus/Bonus").GetComponent<Text>().text = NumberUtils.format((int)(leagueSelected.getStealBonus() * 100)) + "%";
    }

    public override void close(bool closeToRegion) 
    {
        // Undoing the highlight here lets the next open's auto selection start from a clean state.
        if (leagueSelected != null)
            clearPreviousLeague();

        if (closeToRegion)
        {
            // Destroying all rows and showing the spinners makes the next visit start empty; open
            // has already reset the loaded flags.
            clearUserRows();
            clearAllianceRows(false);
            clearAllianceRows(true);
        }

        setFrameTopStatus(true);
        base.close(closeToRegion); 
    }

    void openTab(int index)
    {
        // Maps a zero-based index to the tab named "Tab n", so 0 becomes "Tab 1".
        openTab(tPanel.Find("Tabs/Tabs/Tab " + (index + 1)));
    }

    void openTab(Transform tTab)
    {
        General.openTab(tTab);
        // Sibling index 1 is the player tab and 2 is the alliance tab; the league tab at 0 needs
        // no loading.
        switch (tTab.GetSiblingIndex())
        {
            case 1: 
                // A request is sent only when none is pending and no list is cached.
                if (usersLoadingCalled || usersLoaded) return;
                clearUserRows();
                Server.send(ActionEnum.USER_STATISTICS, new object[] { playerSort });
                usersLoadingCalled = true;
                break;
            case 2: 
                // Both alliance lists share one scroll view. A list that is cached or pending is
                // only made visible; otherwise it is cleared and requested.
                if (withAllianceFilter)
                {
                    if (alliancesJoinLoadingCalled || alliancesJoinLoaded)
                    { 
                        tAllianceList.gameObject.SetActive(false);
                        tAlliancesJoinList.gameObject.SetActive(true);
                        tAlliancesJoinList.parent.Find("Empty").gameObject.SetActive(tAlliancesJoinList.childCount == 0);
                        return;
                    }
                    clearAllianceRows(true);
                    Server.send(ActionEnum.ALLIANCE_JOIN_STATISTICS);
                    alliancesJoinLoadingCalled = true;
                }
                else{
                    if (alliancesLoadingCalled || alliancesLoaded)
                    {
                        tAllianceList.gameObject.SetActive(true);
                        tAlliancesJoinList.gameObject.SetActive(false);
                        tAllianceList.parent.Find("Empty").gameObject.SetActive(tAllianceList.childCount == 0);
                        return;
                    }
                    clearAllianceRows(false);
                    Server.send(ActionEnum.ALLIANCE_STATISTICS);
                    alliancesLoadingCalled = true;
                }
                break;
        }
    }

    /// <summary>
    /// Switching the filter re-runs the alliance tab logic, which shows a cached list or requests
    /// the missing one.
    /// </summary>
    private void onJoinFilter(bool isOn)
    {
        withAllianceFilter = isOn;
        openTab(2);
    }
}
