/*
 * Drives the profile modal, which shows the local player's stats or another player's stats beside
 * the local player's own values. init runs once and builds a comparator grid: the scene's
 * mothership podium and HQ entries, then one created entry per ship and per boost technology, all
 * appended to tElements in that order. open compares the requested user id with the local one. For
 * the local player it renders straight from Region.instance; for anyone else it shows a loading
 * state and sends a PROFILE request whose reply reaches loadUser. loadUser parses the reply into a
 * ProfileRegion and renders it, with the cached local region supplying every "my" value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProfileController : LazyModalBaseController {

    /// <summary>
    /// Comparator prefab loaded in init and instantiated by createElement for each ship and boost
    /// technology.
    /// </summary>
    UnityEngine.Object prefabComparator;

    Transform tContents;

    Transform tInvite;

    /// <summary>
    /// Comparator entries in a fixed order: podium, HQ, ships, then boost technologies.
    /// updateElements reads them by a running index, so both methods must list and filter items the
    /// same way.
    /// </summary>
    List<Transform> tElements = new List<Transform>();
    /// <summary>
    /// One entry per mothership component config, in config order. updateMotherShip treats list
    /// position plus one as the component id.
    /// </summary>
    List<Transform> tComponents = new List<Transform>();

    /// <summary>
    /// Region being displayed: Region.instance for the local player, or the ProfileRegion parsed in
    /// loadUser for another user.
    /// </summary>
    IBaseRegion mainRegion;
    /// <summary>
    /// Local player's region, cached in init and used for every "my" value in compare mode.
    /// </summary>
    Region region;
    /// <summary>
    /// True when the displayed user differs from the local user, which turns on all the "my value"
    /// widgets.
    /// </summary>
    bool compareMode;

    /// <summary>
    /// Id of the user requested most recently; loadUser drops replies for any other id.
    /// </summary>
    int mainUserId;

    protected override bool init() {
        section = SectionEnum.PROFILE;
        setTitle("profile.title");

        region = Region.instance;

        tPanel.Find("Back/Text").GetComponent<Text>().text = Language.get("profile.back.statistics");

        tInvite = tPanel.Find("Invite");

        tContents = tPanel.Find("ScrollView/Contents");
        Transform tHeaderWrapper = tContents.Find("Header/Wrapper");
        Transform tHeaderLeft = tHeaderWrapper.Find("Left");
        tHeaderLeft.Find("Victories/Attacks/Right/Label").GetComponent<Text>().text = Language.get("profile.victories.attack");
        tHeaderLeft.Find("Victories/Defenses/Right/Label").GetComponent<Text>().text = Language.get("profile.victories.defense");
        tHeaderLeft.Find("Bottom/Space/Wrapper/Label").GetComponent<Text>().text = Language.get("profile.units.space");
        tHeaderLeft.Find("Bottom/TrainZone/Wrapper/Label").GetComponent<Text>().text = Language.get("profile.trainZone");

        Transform tHeaderCenter = tHeaderWrapper.Find("Center/Alliance");
        tHeaderCenter.Find("Active/Title").GetComponent<Text>().text = Language.get("profile.alliance");
        tHeaderCenter.Find("Inactive/Title").GetComponent<Text>().text = Language.get("profile.noAlliance", Environment.NewLine);
        tHeaderCenter.Find("Create/Title").GetComponent<Text>().text = Language.get("profile.createAlliance", Environment.NewLine);

        Transform tHeaderRightTop = tHeaderWrapper.Find("Right/Top");
        tHeaderRightTop.Find("Steal/Steal/Title").GetComponent<Text>().text = Language.get("profile.totalSteal");
        tHeaderRightTop.Find("Campaign/Campaign/Title").GetComponent<Text>().text = Language.get("profile.campaigns");

        tContents.Find("Compares/Tech Header/Text").GetComponent<Text>().text = Language.get("profile.technologies");

        Transform tComparatorsList = tContents.Find("Compares");
        prefabComparator = Resources.Load("Prefabs/ProfileComparator");
        // Counts down to index 1, so the first child of Compares is kept and every later child is
        // destroyed before the generated entries are appended.
        for (int i = tComparatorsList.childCount - 1; i > 0; i--) {
            Destroy(tComparatorsList.GetChild(i).gameObject);
        }

        Transform tHQCompare = tContents.Find("First Row/HQ Compare");
        // Podium and HQ comparators already exist in the scene rather than being created, and they
        // must take slots 0 and 1 because updateElements fills those slots first.
        tElements.Add(tContents.Find("First Row/MotherShip/Podium Compare"));
        tElements.Add(tHQCompare);

        // Ship sprites are shrunk to 0.4 scale after SetNativeSize inside createElement.
        foreach (CfgShip cfgShip in Game.instance.getCfgShips())
            createElement(tComparatorsList, cfgShip.getSprite(region), cfgShip.getScale(0.4f));
        foreach (CfgTechnology cfgTechnology in Game.instance.getCfgTechnologies()) {
            // Only boost technologies get a comparator; updateElements skips the same ones so its
            // index stays aligned with tElements.
            if (!cfgTechnology.isBoost()) continue;
            Transform tElement = createElement(tComparatorsList, cfgTechnology.getSprite(1), new Vector3(1, 1, 1));
            // Moves the technology icon down 10 units inside its comparator.
            tElement.Find("Background/Image").localPosition -= new Vector3(0, 10, 0);
        }

        // Components container
        Transform tComponents = tContents.Find("First Row/MotherShip/Components");
        for (int i = tComponents.childCount - 1; i >= 0; i--) {
            Destroy(tComponents.GetChild(i).gameObject);
        }

        List<CfgMotherShipComponent> cfgMsComponents = Game.instance.getCfgMsComponents();
        UnityEngine.Object prefabComponent = Resources.Load("Prefabs/ProfileComponent");
        foreach (CfgMotherShipComponent cfgMsComponent in cfgMsComponents) {
            Transform tComponent = ((GameObject) Instantiate(prefabComponent, Vector3.zero, Quaternion.identity)).transform;
            tComponent.SetParent(tComponents);
            tComponent.localScale = Vector3.one;
            tComponent.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("MotherShip/Components/" + cfgMsComponent.getCode());
            // this.tComponents is the field; the local variable of the same name is the container
            // transform.
            this.tComponents.Add(tComponent);
        }

        // Forces the canvas and grid layout to compute now, so child world positions are valid
        // when setHQPosition reads them in this same frame.
        Canvas.ForceUpdateCanvases();

        tComparatorsList.GetComponent<GridLayoutGroup>().CalculateLayoutInputHorizontal();
        tComparatorsList.GetComponent<GridLayoutGroup>().CalculateLayoutInputVertical();

        setHQPosition();

        setListener(tPanel.Find("Back"), onBack);
        setListener(tHeaderLeft.Find("League"), onLeague);
        setListener(tHeaderRightTop.Find("Campaign/Campaign"), Game.getController<CampaignController>().open);
        setListener(tHeaderCenter.Find("Active"), onAlliance);
        setListener(tHeaderCenter.Find("Create"), Game.getController<AllianceSettingsController>().open);
        setListener(tHeaderWrapper.Find("Center/Experience"), openXPTooltip);

        return true;
    }

    /// <summary>
    /// Aligns the HQ comparator with the last column of the first grid row. It walks the Compares
    /// children while their x keeps rising, and the first child whose x does not rise marks a row
    /// wrap. Example: x = 100, 200, 300, 100 stops at the fourth child and moves HQ to x 300. If
    /// the grid never wraps, HQ is not moved. The new Vector3 keeps y and sets z to 0.
    /// </summary>
    void setHQPosition() {
        Transform tHQCompare = tContents.Find("First Row/HQ Compare");

        Transform tList = tContents.Find("Compares");
        float lastX = 0;
        for (int i = 0; i < tList.childCount; i++) {
            float x = tList.GetChild(i).position.x;
            if (lastX < x) {
                lastX = x;
            } else {
                tHQCompare.position = new Vector3(lastX, tHQCompare.position.y);
                break;
            }
        }
    }

    public override void open() {
        // Opening without arguments shows the local player's own profile, with the Back button
        // hidden.
        open(Region.instance.getUserId(), Region.instance.getUserName(), false);
    }

    public void openToCreateAlliance() {
        open();
        // base.open may refuse to open; canOpen reports that, and then the alliance settings are
        // not opened either.
        if (!canOpen) return;
        GetComponent<AllianceSettingsController>().open();
    }

    /// <summary>
    /// Entry point for any profile. fromStatistics controls only whether the Back button to
    /// statistics is shown.
    /// </summary>
    public void open(int userId, string userName, bool fromStatistics) {
        base.open();
        if (!canOpen) return;
        setFrameTopStatus(false);
        // An empty userName falls back to the localized profile title.
        tPanel.Find("Title/Text").GetComponent<Text>().text = userName != string.Empty ? userName : Language.get("profile.title");
        tPanel.Find("Back").gameObject.SetActive(fromStatistics);
        tInvite.gameObject.SetActive(false);

        mainUserId = userId;
        // Requesting the local user's own id renders immediately; any other id goes to the server.
        compareMode = userId != Region.instance.getUserId();

        if (compareMode) {
            setLoading(true);
            // The reply is handled by loadUser, which renders only if mainUserId still matches.
            Server.send(ActionEnum.PROFILE, userId);
        } else {
            mainRegion = Region.instance;
            render();
        }
    }

    /// <summary>
    /// Parses a PROFILE reply. Positions 0 and 1 are skipped, and the user id sits at 2. The next
    /// 18 positions are passed in order to the ProfileRegion constructor: a string, an int, a
    /// string, twelve ints and three longs, ending at index 20. Technologies follow at 21, and
    /// optional mothership data starts at 22. int.Parse and long.Parse throw if a field is not
    /// numeric.
    /// </summary>
    public void loadUser(string[] elements) {
        int index = 2;
        int userId = int.Parse(elements[index++]);
        // Drops a reply for a user other than the one last opened, for example when a second
        // profile was requested before the first reply arrived.
        if (userId != mainUserId) return;
        ProfileRegion profileRegion = new ProfileRegion(userId,
            elements[index++],
            int.Parse(elements[index++]),
            elements[index++],
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            int.Parse(elements[index++]),
            long.Parse(elements[index++]),
            long.Parse(elements[index++]),
            long.Parse(elements[index++])
        );
        // index is passed by ref so each loader continues where the previous one stopped.
        loadTechnologies(profileRegion, elements, ref index);
        loadMotherShip(profileRegion, elements, ref index);

        mainRegion = profileRegion;
        render();
    }

    /// <summary>
    /// Reads one '@'-separated field of technology levels in order, for example "3@0@5" becomes [3,
    /// 0, 5]. Each piece goes through int.Parse, so a non-numeric piece throws.
    /// </summary>
    void loadTechnologies(ProfileRegion profileRegion, string[] elements, ref int index) {
        List<int> technologiesLevels = new List<int>();
        string[] technologiesLevelString = elements[index++].Split('@');
        foreach (string techLevel in technologiesLevelString) {
            technologiesLevels.Add(int.Parse(techLevel));
        }
        profileRegion.setTechnologiesLevels(technologiesLevels);
    }

    void loadMotherShip(ProfileRegion profileRegion, string[] elements, ref int index) {
        // If no fields remain after the technologies, the mothership part is absent and the
        // ProfileRegion keeps no mothership data from the reply.
        if (elements.Length <= index) return;
        // Mothership layout: a string and an int passed to setMothership, followed by
        // '@'-separated component levels.
        profileRegion.setMothership(elements[index++],
                int.Parse(elements[index++]));
        List<int> componentsLevels = new List<int>();
        string[] componentsLevelString = elements[index++].Split('@');
        foreach (string compLevel in componentsLevelString) {
            componentsLevels.Add(int.Parse(compLevel));
        }
        profileRegion.getMotherShip().setComponentsLevels(componentsLevels);
    }

    void render() {
        // Leaving loading mode re-shows the ScrollView that setLoading hid while the reply was
        // pending.
        setLoading(false);

        updateHeader();
        updateMotherShip();
        updateElements();

        // The campaign button and its warning dot appear only on the local player's own profile.
        if (!compareMode) {
            tContents.Find("Header/Wrapper/Right/Top/Campaign").gameObject.SetActive(true);
            bool hasWarning = RegionController.instance.isCampaignWarningEnabled();
            tContents.Find("Header/Wrapper/Right/Top/Campaign/Campaign/Notification").gameObject.SetActive(hasWarning);
        } else {
            tContents.Find("Header/Wrapper/Right/Top/Campaign").gameObject.SetActive(false);
        }

        // A vertical normalized position of 1 scrolls the view back to the top on each render.
        tPanel.Find("ScrollView").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }

    void setLoading(bool active) {
        tPanel.Find("Loading").gameObject.SetActive(active);
        tPanel.Find("ScrollView").gameObject.SetActive(!active);
    }

    /// <summary>
    /// Always shows the local player's XP. In compare mode updateHeader disables the Experience
    /// button, so this tooltip opens only on the player's own profile.
    /// </summary>
    void openXPTooltip() {
        string text = Language.get("profile.xp.text",
            Environment.NewLine, region.getExperienceLevel() + Environment.NewLine,
            NumberUtils.format(region.getExperiencePoints()) + Environment.NewLine,
            NumberUtils.format(region.getNextExperienceLevelPoints()));
        Tooltip.instance.open(Language.get("profile.xp.title"), text, tContents.Find("Header/Wrapper/Center/Experience"), 96, 126, Vector2.up);
    }

    Transform createElement(Transform tList, Sprite sprite, Vector3 scale) {
        // Creates one comparator under tList and records it in tElements.
        Transform tElement = ((GameObject) Instantiate(prefabComparator, Vector3.zero, Quaternion.identity)).transform;
        tElement.SetParent(tList);
        // SetParent keeps the world transform by default, so local scale is reset to 1 afterwards.
        tElement.localScale = Vector3.one;
        Image image = tElement.Find("Background/Image").GetComponent<Image>();
        image.sprite = sprite;
        // The image takes the sprite's native pixel size first, and the given scale is applied on
        // top of that.
        image.SetNativeSize();
        image.transform.localScale = scale;
        tElements.Add(tElement);
        return tElement;
    }

    /// <summary>
    /// Fills comparators in the exact order init created them. Mothership and HQ use base level 0
    /// and are always shown active; ships and technologies use base level 1 and are grayed when
    /// their requirement is not fulfilled for the displayed region.
    /// </summary>
    void updateElements() {
        int i = 0;
        int myLevelHQ = 0, motherShipLevel = 0, myLevelMotherShip = 0;

        // MotherShip
        CfgBuilding cfgMotherShip = Game.instance.getCfgBuilding(Game.ID_MOTHER_SHIP);
        motherShipLevel = mainRegion.getBuildingLevel(Game.ID_MOTHER_SHIP);
        // The local levels are read only in compare mode and stay 0 otherwise. setComparator shows
        // them only in compare mode anyway.
        if (compareMode) myLevelMotherShip = region.getBuildingLevel(Game.ID_MOTHER_SHIP);
        setComparator(tElements[i++], 0, motherShipLevel, cfgMotherShip.getMaxLevel(), true, myLevelMotherShip);

        // HQ
        CfgBuilding cfgHQ = Game.instance.getCfgBuilding(Game.ID_HEADQUARTER);
        int hqLevel = mainRegion.getBuildingLevel(cfgHQ.getId());
        // The local HQ level comes from getHQLevel, while the displayed region's level comes from
        // getBuildingLevel.
        if (compareMode) myLevelHQ = region.getHQLevel();
        setComparator(tElements[i++], 0, hqLevel, cfgHQ.getMaxLevel(), true, myLevelHQ);

        // CfgShip
        foreach (CfgShip cfgShip in Game.instance.getCfgShips()) {
            bool active = cfgShip.isFulfilled(mainRegion);
            // The local player's level is always passed here, but setComparator ignores it outside
            // compare mode.
            setComparator(tElements[i++], 1, cfgShip.getLevel(mainRegion), cfgShip.getMaxLevel(), active, cfgShip.getLevel(region));
        }

        // Technologies
        foreach (CfgTechnology cfgTechnology in Game.instance.getCfgTechnologies()) {
            if (!cfgTechnology.isBoost()) continue;
            bool active = cfgTechnology.getCfgBoost().isFulfilled(mainRegion);
            setComparator(tElements[i++], 1, mainRegion.getTechnologyLevel(cfgTechnology.getId()), cfgTechnology.getMaxLevel(), active, region.getTechnologyLevel(cfgTechnology.getId()));
        }
    }

    /// <summary>
    /// Sets the bar fills as (level - baseLevel) / (maxLevel - baseLevel). Example: base 1, level
    /// 4, max 10 gives 3 / 9 ≈ 0.33. A null max, or a max not above baseLevel, leaves the fills at
    /// 0. Subtracting from a null int? keeps it null.
    /// </summary>
    void setComparator(Transform tElement, int baseLevel, int level, int? maxLevel, bool active, int myLevel) {
        tElement.Find("Level/Value").GetComponent<Text>().text = level.ToString();

        float fill = 0;
        float myFill = 0;
        maxLevel -= baseLevel;
        if (compareMode) {
            tElement.Find("My Level").gameObject.SetActive(true);
            tElement.Find("My Level/Value").GetComponent<Text>().text = myLevel.ToString();
            if (maxLevel != null && maxLevel > 0)
                myFill = (float) (myLevel - baseLevel) / (int) maxLevel;
        } else {
            tElement.Find("My Level").gameObject.SetActive(false);
        }
        if (maxLevel != null && maxLevel > 0)
            fill = (float) (level - baseLevel) / (int) maxLevel;
        setFill(tElement.Find("Fill/Main"), fill);
        setFill(tElement.Find("Fill/Mine"), myFill);

        // When the local level is lower, the Mine bar becomes the last sibling so it draws over
        // the longer Main bar. Otherwise it becomes the first sibling and draws behind.
        if (myLevel < level) {
            tElement.Find("Fill/Mine").SetAsLastSibling();
        } else {
            tElement.Find("Fill/Mine").SetAsFirstSibling();
        }

        // Inactive entries get the shared grayscale material; a null material restores the
        // default.
        tElement.Find("Background/Image").GetComponent<Image>().material = active ? null : General.grayScale;
    }

    void setFill(Transform tElement, float fill) {
        // Maps a 0..1 fill onto 0.055..0.945 of the image: 0 gives 0.055, 0.5 gives 0.5, and 1
        // gives 0.945.
        tElement.GetComponent<Image>().fillAmount = 0.055f + fill * 0.89f;
    }

    public override void close(bool closeToRegion) {
        // Undoes the setFrameTopStatus(false) call made in open.
        setFrameTopStatus(true);
        base.close(closeToRegion);
    }

    void updateHeader() {
        Transform tLeft = tContents.Find("Header/Wrapper/Left");
        tLeft.Find("Victories/Attacks/Right/Value").GetComponent<Text>().text = NumberUtils.format(mainRegion.getAttacksWon());
        tLeft.Find("Victories/Defenses/Right/Value").GetComponent<Text>().text = NumberUtils.format(mainRegion.getDefensesWon());
        tLeft.Find("Bottom/Space/Wrapper/Value").GetComponent<Text>().text = NumberUtils.format(mainRegion.getUnitsSpace());
        tLeft.Find("Bottom/TrainZone/Wrapper/Value").GetComponent<Text>().text = NumberUtils.format(mainRegion.getCurrentTrainZone());
        CfgLeague league = mainRegion.getLeague();
        Image iLeague = tLeft.Find("League/League").GetComponent<Image>();
        // The league icon is scaled to 0.75 of its league scale, after which SetNativeSize sets
        // its pixel size.
        iLeague.transform.localScale = league.getVectorScale()*0.75f;
        iLeague.sprite = league.getSprite();
        iLeague.SetNativeSize();
        tLeft.Find("League/Medals").GetComponent<Text>().text = NumberUtils.format(mainRegion.getMedals());
        if (compareMode) {
            tLeft.Find("Victories/Attacks/Right/MyValue").gameObject.SetActive(true);
            tLeft.Find("Victories/Attacks/Right/MyValue").GetComponent<Text>().text = NumberUtils.format(region.getAttacksWon());
            tLeft.Find("Victories/Defenses/Right/MyValue").gameObject.SetActive(true);
            tLeft.Find("Victories/Defenses/Right/MyValue").GetComponent<Text>().text = NumberUtils.format(region.getDefensesWon());
            tLeft.Find("Bottom/Space/Wrapper/Value/MyValue").gameObject.SetActive(true);
            tLeft.Find("Bottom/Space/Wrapper/Value/MyValue").GetComponent<Text>().text = NumberUtils.format(region.getUnitsSpace());
            tLeft.Find("Bottom/TrainZone/Wrapper/Value/MyValue").gameObject.SetActive(true);
            tLeft.Find("Bottom/TrainZone/Wrapper/Value/MyValue").GetComponent<Text>().text = NumberUtils.format(region.getCurrentTrainZone());
            tLeft.Find("League/MyLeague").gameObject.SetActive(true);
            tLeft.Find("League/MyLeague/Image").GetComponent<Image>().sprite = region.getLeague().getSprite();
            tLeft.Find("League/MyMedals").gameObject.SetActive(true);
            tLeft.Find("League/MyMedals").GetComponent<Text>().text = NumberUtils.format(region.getMedals());
            // The league button opens statistics, so it is disabled while viewing another user.
            tLeft.Find("League").GetComponent<Button>().enabled = false;
        } else {
            tLeft.Find("Victories/Attacks/Right/MyValue").gameObject.SetActive(false);
            tLeft.Find("Victories/Defenses/Right/MyValue").gameObject.SetActive(false);
            tLeft.Find("Bottom/Space/Wrapper/Value/MyValue").gameObject.SetActive(false);
            tLeft.Find("Bottom/TrainZone/Wrapper/Value/MyValue").gameObject.SetActive(false);
            tLeft.Find("League/MyLeague").gameObject.SetActive(false);
            tLeft.Find("League/MyMedals").gameObject.SetActive(false);
            tLeft.Find("League").GetComponent<Button>().enabled = true;
        }
        Transform tCenter = tContents.Find("Header/Wrapper/Center");
        Transform tAlliance = tCenter.Find("Alliance");
        // Three alliance states: the displayed region has an alliance; this is the player's own
        // profile with a user name, so a create option is offered; or no alliance.
        if (mainRegion.hasAlliance()) {
            tAlliance.Find("Active").gameObject.SetActive(true);
            tAlliance.Find("Inactive").gameObject.SetActive(false);
            tAlliance.Find("Create").gameObject.SetActive(false);
            tAlliance.Find("Active/Name").GetComponent<Text>().text = mainRegion.getAllianceName();
        } else if (!compareMode && Region.instance.hasUserName()) {
            tAlliance.Find("Active").gameObject.SetActive(false);
            tAlliance.Find("Inactive").gameObject.SetActive(false);
            tAlliance.Find("Create").gameObject.SetActive(true);
        } else {
            tAlliance.Find("Active").gameObject.SetActive(false);
            tAlliance.Find("Inactive").gameObject.SetActive(true);
            tAlliance.Find("Create").gameObject.SetActive(false);
        }

        Transform tCenterImage = tCenter.Find("Experience/Image");
        Button btCenter = tCenter.Find("Experience").GetComponent<Button>();
        tCenterImage.Find("Level").GetComponent<Text>().text = mainRegion.getExperienceLevel().ToString();
        if (compareMode) {
            btCenter.enabled = false;
            tCenterImage.Find("Fill").gameObject.SetActive(false);
            tCenterImage.Find("Info").gameObject.SetActive(false);
            tCenterImage.Find("MyLevel").gameObject.SetActive(true);
            tCenterImage.Find("MyLevel/Value").GetComponent<Text>().text = region.getExperienceLevel().ToString();
        } else {
            btCenter.enabled = true;
            // The XP progress fill uses the local region, which in this branch is also the
            // displayed one.
            tCenterImage.Find("Fill").GetComponent<Image>().fillAmount = region.getNextExperienceLevelPercentage();
            tCenterImage.Find("Fill").gameObject.SetActive(true);
            tCenterImage.Find("Info").gameObject.SetActive(true);
            tCenterImage.Find("MyLevel").gameObject.SetActive(false);
        }

        Transform tRight = tContents.Find("Header/Wrapper/Right");
        Transform tSteal = tRight.Find("Top/Steal/Steal");
        long otherMetal = mainRegion.getTotalStealMetal();
        long otherDiamond = mainRegion.getTotalStealDiamond();
        long otherZion = mainRegion.getTotalStealZion();
        // Sums the three stolen resources; the fills below use cumulative shares.
        long total = otherMetal + otherDiamond + otherZion;
        float mFill = total > 0 ? (float)otherMetal / total : 0;
        float dFill = total > 0 ? (float)otherDiamond / total : 0;
        tSteal.Find("Metal").GetComponent<Image>().fillAmount = mFill;
        // Example: metal 50, diamond 30, zion 20 gives total 100, so Metal fill is 0.5, Diamond
        // 0.8 and Zion 1. A total of 0 leaves Metal and Diamond at 0 while Zion stays full.
        tSteal.Find("Diamond").GetComponent<Image>().fillAmount = mFill + dFill;
        tSteal.Find("Zion").GetComponent<Image>().fillAmount = 1;
        // Totals use sFormat, while the left column uses format.
        tSteal.Find("Total").GetComponent<Text>().text = NumberUtils.sFormat(total);
        Transform tStealValues = tRight.Find("StealValues");
        tStealValues.Find("Metal/Values/Value").GetComponent<Text>().text = NumberUtils.sFormat(otherMetal);
        tStealValues.Find("Diamond/Values/Value").GetComponent<Text>().text = NumberUtils.sFormat(otherDiamond);
        tStealValues.Find("Zion/Values/Value").GetComponent<Text>().text = NumberUtils.sFormat(otherZion);
        if (compareMode) {
            long myMetal = region.getTotalStealMetal();
            long myDiamond = region.getTotalStealDiamond();
            long myZion = region.getTotalStealZion();
            long myTotal = myMetal + myDiamond + myZion;
            tSteal.Find("MyTotal").gameObject.SetActive(true);
            tSteal.Find("MyTotal").GetComponent<Text>().text = NumberUtils.sFormat(myTotal);

            tStealValues.Find("Metal/Values/MyValue").gameObject.SetActive(true);
            tStealValues.Find("Diamond/Values/MyValue").gameObject.SetActive(true);
            tStealValues.Find("Zion/Values/MyValue").gameObject.SetActive(true);
            tStealValues.Find("Metal/Values/MyValue").GetComponent<Text>().text = NumberUtils.sFormat(myMetal);
            tStealValues.Find("Diamond/Values/MyValue").GetComponent<Text>().text = NumberUtils.sFormat(myDiamond);
            tStealValues.Find("Zion/Values/MyValue").GetComponent<Text>().text = NumberUtils.sFormat(myZion);
        } else {
            tSteal.Find("MyTotal").gameObject.SetActive(false);
            tStealValues.Find("Metal/Values/MyValue").gameObject.SetActive(false);
            tStealValues.Find("Diamond/Values/MyValue").gameObject.SetActive(false);
            tStealValues.Find("Zion/Values/MyValue").gameObject.SetActive(false);
        }
    }

    void updateMotherShip() {
        Transform tMotherShip = tContents.Find("First Row/MotherShip");
        IBaseMotherShip baseMotherShip = mainRegion.getBaseMotherShip();
        // The local mothership is fetched on every render but read only in compare mode.
        MotherShip myMothership = region.getMotherShip();

        tMotherShip.Find("Name").GetComponent<Text>().text = baseMotherShip.getName();
        tMotherShip.Find("Experience/Level").GetComponent<Text>().text = baseMotherShip.getXPLevel().ToString();
        if (compareMode) {
            tMotherShip.Find("Experience/MyLevel").gameObject.SetActive(true);
            tMotherShip.Find("Experience/MyLevel").GetComponent<Text>().text = myMothership.getXPLevel().ToString();
        } else {
            tMotherShip.Find("Experience/MyLevel").gameObject.SetActive(false);
        }

        int i = 0;
        foreach (Transform tComponent in tComponents) {
            // Component ids are assumed to be list position plus one, matching the config order
            // used in init.
            int level = baseMotherShip.getComponentLevel(i + 1);
            tComponent.Find("Level/Value").GetComponent<Text>().text = level.ToString();
            // A component counts as active if it has a level, or if its required building level
            // does not exceed the displayed mothership's level. Otherwise it is drawn in
            // grayscale.
            bool active = level > 0 || !(Game.instance.getCfgMsComponent(i + 1).getBuildingRequired() > baseMotherShip.getLevel());
            tComponent.Find("Image").GetComponent<Image>().material = active ? null : General.grayScale;

            if (compareMode) {
                tComponent.Find("Comparator").gameObject.SetActive(true);
                tComponent.Find("Comparator/MyValue").GetComponent<Text>().text = myMothership.getComponentLevel(i + 1).ToString();
            } else {
                tComponent.Find("Comparator").gameObject.SetActive(false);
            }
            i++;
        }
    }

    void onLeague() {
        // StatisticsController must sit on the same GameObject as this controller.
        GetComponent<StatisticsController>().open();
    }

    void onAlliance() {
        // close(false) is called before the alliance view opens, and that view receives the
        // displayed region rather than the local one.
        close(false);
        Game.getController<AllianceController>().openFromProfile(mainRegion);
    }

    void onBack() {
        close(false);
        // Returns to the statistics view this profile was opened from, which the Back button
        // allowed.
        Game.getController<StatisticsController>().recover();
    }

}
