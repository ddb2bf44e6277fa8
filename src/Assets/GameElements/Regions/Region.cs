/*
 * Holds the local player's base and drives it in time: buildings, defenses, debris, technology
 * levels, ship counts, experience, shield protection, daily bonus, market stock, alliance and
 * league data. load() builds this state from Server.instance.loadingData, creating structures from
 * prefabs under the terrain manager's transforms. It must run before the first Update, because
 * Update calls into the resources and experience objects that load creates. Each frame, Update
 * ticks every structure by whole elapsed seconds and counts down the shield, daily bonus, market
 * restock and maintenance timers. Purchases spend through canBuy and then report to the server.
 * The get...ActionString methods write the state out as semicolon-separated text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Region : MonoBehaviour, IBaseRegion {

    /// <summary>
    /// Set in Awake, so the most recently awakened Region is the one the rest of the game reaches.
    /// addMarketTrade also goes through it rather than through this.
    /// </summary>
    public static Region instance;

    /// <summary>
    /// HQ level thresholds compared with &gt;=. Level 9 or more turns on zion (hasZion,
    /// buildingFinished); level 3 or more turns on the defense gate objects.
    /// </summary>
    public static int HQ_ZION_LEVEL = 9;
    public static int HQ_DEFENSE_LEVEL = 3;
    /// <summary>
    /// Seconds until the daily bonus can be retrieved, with -1 meaning no countdown. Update
    /// decrements it only while it is positive, so the retrieve request is sent once when it
    /// crosses zero.
    /// </summary>
    private int dailyBonusLeft = -1;
    private int experienceLevel;
    private int experiencePoints;
    private List<Building> buildings = new List<Building>();
    private List<Defense> defenses = new List<Defense>();
    private List<Debris> debris = new List<Debris>();
    /// <summary>
    /// Technology levels and ship quantities are indexed by config id minus one, so config id 1 is
    /// element 0.
    /// </summary>
    private List<int> technologies = new List<int>();
    private List<int> ships = new List<int>();
    private List<Campaign> campaigns = new List<Campaign>();
    /// <summary>
    /// After load this is the total robots minus the structures loaded while upgrading; addNewRobot
    /// and freedRobot each add one.
    /// </summary>
    private int availableRobots;
    private int protectionLeft;
    private int protectionCoolDownLeft;
    private int protectionLastPackId;
    /// <summary>
    /// Seconds until the market refills; Update re-arms it for another 604800 seconds (7 × 86400)
    /// after each refill.
    /// </summary>
    private int marketRestockLeft;
    private int attacksWon;
    private int defensesWon;
    private int currentTrainZone;
    private int dailyTargetLeft;
    /// <summary>
    /// Starts at 1 and is replaced by setMedals with the highest league whose medal requirement is
    /// met.
    /// </summary>
    private int leagueId = 1;
    private long totalStealMetal;
    private long totalStealDiamond;
    private long totalStealZion;
    private long marketTotalTrade;
    private MotherShip motherShip;
    private RegionResources resources;
    private GameResources marketStock;
    private GameResources dailyBonus;
    private PlayerExperience xpElement;
    private float dailyTargetDamage;

    private int userId;
    private int allianceId;
    /// <summary>
    /// Reference time in whole seconds on the Time.realtimeSinceStartup clock; load sets it to
    /// minus the server's refresh difference, so the first Update also covers the time since that
    /// refresh.
    /// </summary>
    private int lastCall;
    private int medals;
    private int allianceRole;
    private string userName;
    private string allianceName;
    private bool newReports;

    private void Awake() {
        instance = this;
    }

    /// <summary>
    /// Only whole seconds are consumed: lastCall advances by the truncated delta, so fractions
    /// carry into later frames. Example: lastCall 10 and clock 10.7 gives delta 0 and nothing
    /// ticks; at 11.2 delta is 1 and lastCall becomes 11.
    /// </summary>
    private void Update() {
        resources.run();
        xpElement.run();
        // Example on the first frame after load: with a refresh difference of 30, lastCall is -30,
        // so a clock of 5.4 gives a delta of 35.
        int deltaSeconds = (int)(Time.realtimeSinceStartup - lastCall);
        if (deltaSeconds > 0) {
            // Buildings, defenses and debris are each advanced by the same delta before the timers
            // below are counted down.
            runStructures(buildings, deltaSeconds);
            runStructures(defenses, deltaSeconds);
            runStructures(debris, deltaSeconds);
            lastCall += deltaSeconds;
            // protection time left
            if (protectionLeft > 0) {
                // An overshooting delta clamps the shield to zero instead of going negative, and
                // the shield display is refreshed only on that transition.
                if (deltaSeconds >= protectionLeft) {
                    protectionLeft = 0;
                    RegionController.instance.updateShieldStatus();
                } else
                    protectionLeft -= deltaSeconds;
            }
            // The cooldown is decremented only while positive; buyProtection checks only whether
            // it is above zero.
            if (protectionCoolDownLeft > 0)
                protectionCoolDownLeft -= deltaSeconds;
            // daily bonus retrieval
            if (dailyBonusLeft > 0) {
                dailyBonusLeft -= deltaSeconds;
                // Once the value is at or below zero the outer guard stops further decrements, so
                // the request goes out a single time until new data re-arms the countdown.
                if (dailyBonusLeft <= 0) {
                    Server.send(ActionEnum.RETRIEVE_DAILY_BONUS);
                }
            }
            // restock market
            if (marketRestockLeft > 0) {
                marketRestockLeft -= deltaSeconds;
                if (marketRestockLeft <= 0) {
                    marketRestock(getBuilding((int)BuildingEnum.MARKETPLACE));
                    // Adding the period rather than assigning it keeps the schedule aligned.
                    // Example: an overshoot to -3 re-arms at 604797.
                    marketRestockLeft += 604800;
                }
            }
            if (Game.instance.maintenanceLeft > 0) {
                // Clamped at zero so the restart below triggers exactly when the countdown ends.
                Game.instance.maintenanceLeft = Mathf.Max(0, Game.instance.maintenanceLeft - deltaSeconds);
                RegionController.instance.setMaintenanceLeft();
                if (Game.instance.maintenanceLeft == 0) {
                    Game.instance.setLoadingStatus(true);
                    Game.restart(1);
                }
            }
        }

        // animation of defenses
        if (Game.currentSection != SectionEnum.REGION && Game.currentSection != SectionEnum.CONSTRUCTION_CARDS)
            return;
        if (RegionController.instance.isBuildingSide)
            return;

        // The glow counter is a single static shared by every defense and cycles 1 to 200. It only
        // advances while the region view is showing the defense side.
        if (++Defense.animGlowIndex > 200)
            Defense.animGlowIndex = 1;

        foreach (Defense defense in defenses) {
            defense.runAnim();
        }
    }

    /// <summary>
    /// Adds the traded resources to the stored amounts, accumulates the trade total used for
    /// statistics, then re-evaluates only the trade campaigns.
    /// </summary>
    public void addMarketTrade(GameResources resources, int marketTrade) {
        instance.addResources(resources);
        marketTotalTrade += marketTrade;
        RegionController.instance.checkCampaigns(new CampaignTypeEnum[] { CampaignTypeEnum.TRADE_CREDITS });
    }

    /// <summary>
    /// Walks the list backwards, so an entry removed from the list while it runs does not shift the
    /// entries still to be visited.
    /// </summary>
    private void runStructures<T>(List<T> list, int deltaSeconds) where T : BaseStructure {
        for (int i = list.Count - 1; i >= 0; i--) {
            list[i].run(deltaSeconds);
        }
    }

    #region GETTERS

    public int getProtectionLeft() {
        return protectionLeft;
    }

    public int getProtectionCoolDownLeft() {
        return protectionCoolDownLeft;
    }

    public int getProtectionLastPackage() {
        return protectionLastPackId;
    }

    public bool isProtectionActive() {
        return protectionLeft > 0;
    }

    public int getUserId() {
        return userId;
    }

    public string getUserName() {
        return userName;
    }

    public bool hasUserName() {
        // Compares against string.Empty only; load fills the name from the loading data.
        return userName != string.Empty;
    }

    public bool canAttack() {
        // Attacks need an HQ of level 3 or more; a missing HQ counts as level 0.
        return getHQLevel() > 2;
    }

    #endregion

    public void setUserName(string userName) {
        this.userName = userName;
        // The chat is reloaded with the new name, passing false, unlike the alliance change, which
        // passes true.
        ChatController.instance.load(false);
    }

    public List<Building> getBuildings() {
        return buildings;
    }

    public List<Defense> getDefenses() {
        return defenses;
    }

    public List<Debris> getDebris() {
        return debris;
    }

    public List<int> getTechnologies() {
        return technologies;
    }

    public List<int> getShips() {
        return ships;
    }

    public void addShips(int cfgId, int addQuantity) {
        // No bounds or sign check is made here; the config id must be 1-based and within the ship
        // list.
        ships[cfgId - 1] += addQuantity;
    }

    public void removeShips(CfgShip cfg, int removeQuantity) {
        // Validated before any change, so a failed removal leaves the count untouched and sends
        // nothing to the server.
        if (removeQuantity > ships[cfg.getId() - 1])
            throw new System.Exception("Try to remove more than I have");

        ships[cfg.getId() - 1] -= removeQuantity;
        Server.send(ActionEnum.SHIPS_REMOVE, new object[] {
            cfg.getId(), removeQuantity
        });
    }

    public void setAlliance(int id, string name, int role) {
        // The change flag is taken before the fields are overwritten; the modal and chat handling
        // below runs only when the id actually changes.
        bool diff = allianceId != id;
        allianceId = id;
        allianceName = name;
        allianceRole = role;
        if (diff) {
            // left alliance, close all modals
            if (Game.currentSection == SectionEnum.ALLIANCE && id == 0) {
                Game.getController<AllianceController>().close(true);
                ChatController.instance.clearLastAllianceRead();
            }
            // update chat tabs
            ChatController.instance.load(true);
        }
    }

    public void setAlliance(string[] elements) {
        // Fields are read from index 2 in the order id, name, role. Example: elements [a, b, "7",
        // "Name", "2"] gives id 7, name "Name", role 2.
        int index = 2;
        int id = int.Parse(elements[index++]);
        string name = elements[index++];
        int role = int.Parse(elements[index++]);
        setAlliance(id, name, role);
    }

    /// <summary>
    /// Returns 0 when the hangar does not exist or has no work queued; otherwise the queue reports
    /// how many of that ship are being built.
    /// </summary>
    public int getShipsInConstruction(int cfgShipId, int hangarId) {
        Building hangar = getBuilding(hangarId);
        if (hangar == null)
            return 0;
        WorkingHangar workingHangar = (WorkingHangar)hangar.working;
        if (workingHangar == null)
            return 0;
        return workingHangar.getQuantityBuilding(cfgShipId);
    }

    public int countCfgStructure(CfgBaseStructure cfgStructure) {
        // Compares the exact runtime type, so any config that is not exactly CfgBuilding is
        // counted against the defense list.
        if (cfgStructure.GetType() == typeof(CfgBuilding))
            return countCfgStructure(buildings, cfgStructure.getId());
        return countCfgStructure(defenses, cfgStructure.getId());
    }

    private int countCfgStructure<T>(List<T> list, int cfgId) where T : BaseStructure {
        int count = 0;
        foreach (T structure in list) {
            if (structure.getCfgId() == cfgId)
                count++;
        }
        return count;
    }

    /// <summary>
    /// A missing building reads as level 0; when several share a config id, the first in the list
    /// is used.
    /// </summary>
    public int getBuildingLevel(int cfgId) {
        Building building = getBuilding(cfgId);
        if (building == null)
            return 0;
        return building.getLevel();
    }

    public int getHQLevel() {
        return getBuildingLevel((int)BuildingEnum.HEADQUARTERS);
    }

    public Building getBuilding(int cfgId) {
        foreach (Building building in buildings) {
            if (building.getCfgId() == cfgId)
                return building;
        }
        return null;
    }

    public int getDefenseLevel(int cfgId) {
        Defense defense = getDefense(cfgId);
        if (defense == null)
            return 0;
        return defense.getLevel();
    }

    public Defense getDefense(int cfgId) {
        foreach (Defense defense in defenses) {
            if (defense.getCfgId() == cfgId)
                return defense;
        }
        return null;
    }

    public int getTechnologyLevel(int cfgId) {
        // Same 1-based config id convention as the ship list, with no bounds check.
        return technologies[cfgId - 1];
    }

    public int getShipQuantity(int cfgId) {
        // index starts with 1
        return ships[cfgId - 1];
    }

    public int getExperienceLevel() {
        return experienceLevel;
    }

    public int getExperiencePoints() {
        return experiencePoints;
    }

    public void setDailyBonus(int dailyBonusType, int dailyBonusLeague) {
        // Type 0 means no pending bonus. Otherwise the reward comes from the given league's table
        // and the HQ, which must exist, shows the collect marker.
        if (dailyBonusType == 0) {
            dailyBonus = null;
            return;
        }
        dailyBonus = Game.instance.getCfgLeague(dailyBonusLeague).getDailyBonus(dailyBonusType);
        getBuilding((int)BuildingEnum.HEADQUARTERS).showDailyCollect();
    }

    /// <summary>
    /// Element 2 equal to "1" means a bonus is ready, with its type at index 3 and league at index
    /// 4. Otherwise a fourth element holds the seconds until the next one. Example: [.., .., "0",
    /// "3600"] sets the countdown to 3600 and returns true.
    /// </summary>
    public bool parseDailyBonus(string[] elements) {
        if (elements[2] == "1") {
            setDailyBonus(int.Parse(elements[3]), int.Parse(elements[4]));
            return true;
        }
        if (elements.Count() > 3) {
            dailyBonusLeft = int.Parse(elements[3]);
            return true;
        }

        return false;
    }

    public bool parseDailyCollectResponse(string[] elements) {
        // Any element 2 other than "1" is a failed collect and leaves the countdown unchanged.
        if (elements[2] != "1")
            return false;

        if (elements.Count() > 3)
            dailyBonusLeft = int.Parse(elements[3]);

        return true;
    }

    public GameResources getDailyBonus() {
        return dailyBonus;
    }

    public void addDailyBonus(GameResources resources, CollectedBonusEnum collectedEnum) {
        // The bonus is cleared before crediting, so getDailyBonus returns null from here on; the
        // server is told which collection option was used.
        dailyBonus = null;
        addResources(resources);
        getBuilding((int)BuildingEnum.HEADQUARTERS).hideDailyCollect(new PriceUtils(resources));
        Server.send(ActionEnum.COLLECT_DAILY_BONUS, (int)collectedEnum);
    }

    public List<Campaign> getCampaigns() {
        return campaigns;
    }

    public GameResources getResources() {
        return resources.getGameResources();
    }

    public void addResources(GameResources addResources) {
        this.addResources(addResources, false);
    }

    public void addResources(GameResources addResources, bool auto) {
        // Every addition refreshes all buildings so their displays reflect the new totals.
        resources.add(addResources, auto);
        refreshBuildings();
    }

    public int getAvailableRobots() {
        return availableRobots;
    }

    public MotherShip getMotherShip() {
        return motherShip;
    }

    public IBaseMotherShip getBaseMotherShip() {
        return motherShip;
    }

    public void setAvailableRobots(int availableRobots) {
        this.availableRobots = availableRobots;
        RegionController.instance.setAvailableRobots(this.availableRobots);
    }

    /// <summary>
    /// The total is re-read from the robots base before the available count grows by one.
    /// </summary>
    private void addNewRobot() {
        RegionController.instance.setTotalRobots(getTotalRobots());
        availableRobots++;
        RegionController.instance.setAvailableRobots(availableRobots);
    }

    private int getTotalRobots() {
        // The first robots base found supplies the total through its current value; without one
        // the total is 0.
        foreach (Building building in buildings) {
            if (building.getCfgId() == (int)BuildingEnum.ROBOTS_BASE)
                return building.getCurrentValue();
        }
        return 0;
    }

    public GameResources getStorage() {
        return resources.getStorage();
    }

    public GameResources getMarketStock() {
        return marketStock;
    }

    /// <summary>
    /// Sums the per-second rates of every mine of each kind and scales them to an hour, truncating.
    /// Example: two metal mines at 0.25 per second give (int)(0.5 × 3600) = 1800.
    /// </summary>
    public GameResources getProduction() {
        double productionMetal = 0;
        double productionDiamond = 0;
        double productionZion = 0;
        foreach (Building building in buildings) {
            if (building.getCfgId() == (int)BuildingEnum.MINE_METAL)
                productionMetal += building.getProductionRate();
            else if (building.getCfgId() == (int)BuildingEnum.MINE_DIAMOND)
                productionDiamond += building.getProductionRate();
            else if (building.getCfgId() == (int)BuildingEnum.MINE_ZION)
                productionZion += building.getProductionRate();
        }
        return new GameResources((int)(productionMetal * 3600), (int)(productionDiamond * 3600), (int)(productionZion * 3600));
    }

    /// <summary>
    /// An upgrade in progress takes priority over queued work. A structure doing neither returns
    /// true without spending anything.
    /// </summary>
    public bool buyFinish(BaseStructure structure) {
        if (structure.isUpgrading())
            return buyConstruction(structure);
        if (structure.isBuilding() && ((Building)structure).isWorking())
            return buyWork((Building)structure);
        return true;
    }

    private bool buyConstruction(BaseStructure structure) {
        int price = structure.getFinishPrice();
        // The description records the price against the rubits held before payment. Example: price
        // 50 with 200 rubits gives "50 on 200".
        string description = "";
        description += price;
        description += " on " + getAvailableRubits();
        // With buyIfPossible true, canBuy deducts the price when it succeeds, so the finish runs
        // only after payment.
        if (canBuy(new GameResources(price), true)) {
            // The time is captured before the local finish runs and is sent along with the
            // request.
            float requestSentTime = Time.realtimeSinceStartup;
            structure.finishUpgrade(true);
            Server.sendWithTime(ActionEnum.STRUCTURE_BUY, requestSentTime, structure.getItemId(), price, description);
            return true;
        }
        MiniModal.instance.openShop();
        return false;
    }

    private bool buyWork(Building building) {
        int price = building.working.getFinishPrice();
        string description = "";
        description += price;
        description += " on " + getAvailableRubits();
        if (canBuy(new GameResources(price), true)) {
            float requestSentTime = Time.realtimeSinceStartup;
            building.finishWork(true);
            Server.sendWithTime(ActionEnum.STRUCTURE_BUY, requestSentTime, building.getItemId(), price, description);
            if (building.getCfgId() == (int)BuildingEnum.MOTHERSHIP)
                building.collectIfVisible();
            return true;
        }
        MiniModal.instance.openShop();
        return false;
    }

    public bool buyProtection(CfgShieldPackage package) {
        // No purchase, message or shop is offered while the cooldown runs.
        if (protectionCoolDownLeft > 0)
            return false;
        string description = "";
        description += package.getRubitsPrice();
        description += " on " + getAvailableRubits();
        if (canBuy(new GameResources(package.getRubitsPrice()), true)) {
            // Days are converted to seconds and added to any remaining shield, so packages stack.
            // Example: 2 days adds 172800. The cooldown is replaced, not added.
            protectionLeft += package.getDays() * 86400;
            RegionController.instance.updateShieldStatus();
            protectionCoolDownLeft = package.getCooldownDays() * 86400;
            protectionLastPackId = package.getCfgId();
            Server.send(ActionEnum.BUY_PROTECTION, package.getCfgId(), description);
            NotificationManager.add(Language.get("protection.bought"));
            return true;
        }
        MiniModal.instance.openShop();
        return false;
    }

    public void addExperiencePoints(int points) {
        experiencePoints += points;
        updateExperienceLevel();
        xpElement.set(experienceLevel, getNextExperienceLevelPercentage());
    }

    /// <summary>
    /// Recursive level-up that carries the surplus. Example: level 3 with 150 points where level 4
    /// needs 100 becomes level 4 with 50, then checks the level 5 threshold.
    /// </summary>
    private void updateExperienceLevel() {
        int nextLevelPoints = getNextExperienceLevelPoints();
        if (experiencePoints >= nextLevelPoints) {
            // add level and discount points
            experiencePoints -= nextLevelPoints;
            experienceLevel++;
            updateExperienceLevel();
        }
    }

    public int getNextExperienceLevelPoints() {
        // The threshold is the configured requirement for the level after the current one.
        return Game.instance.getCfgExperienceLevel(experienceLevel + 1);
    }

    public float getNextExperienceLevelPercentage() {
        // A ratio of current points to the next level's requirement, passed to the experience
        // display.
        return (float)experiencePoints / (float)getNextExperienceLevelPoints();
    }

    private GameResources getStorageCapacity() {
        GameResources storageCapacity = new GameResources(0);
        foreach (Building building in buildings) {
            // Level 0 buildings are still under first construction and add no capacity.
            if (building.getLevel() == 0)
                continue;
            switch (building.getCfgId()) {
            case (int)BuildingEnum.HEADQUARTERS:
                // HQ and bunker add a full resource set, while each storage building adds to its
                // own resource only.
                storageCapacity.add(building.getCfg().getHQCapacity(building.getLevel()));
                break;
            case (int)BuildingEnum.UNITS_BUNKER:
                storageCapacity.add(building.getCfg().getBunkerCapacity(building.getLevel()));
                break;
            case (int)BuildingEnum.STORAGE_METAL:
                storageCapacity.metal += building.getCfg().getStorageCapacity(building.getLevel());
                break;
            case (int)BuildingEnum.STORAGE_DIAMOND:
                storageCapacity.diamond += building.getCfg().getStorageCapacity(building.getLevel());
                break;
            case (int)BuildingEnum.STORAGE_ZION:
                storageCapacity.zion += building.getCfg().getStorageCapacity(building.getLevel());
                break;
            }
        }
        return storageCapacity;
    }

    public GameResources getFreeStorage() {
        return resources.getFreeStorage();
    }

    public bool canBuy(GameResources price, bool buyIfPossible) {
        // Deducts on success when buyIfPossible is true; otherwise it only tests that the stored
        // amounts cover the price.
        if (buyIfPossible)
            return resources.sub(price);
        return resources.contains(price);
    }

    /// <summary>
    /// Finds the upgrading structure with the least time left across all three lists. On a tie, the
    /// earlier one is kept, since replacement needs a strictly smaller time.
    /// </summary>
    public BaseStructure getNextStructureToFinish() {
        BaseStructure nextStructure = null;
        getNextStructureToFinish(buildings, ref nextStructure);
        getNextStructureToFinish(defenses, ref nextStructure);
        getNextStructureToFinish(debris, ref nextStructure);
        return nextStructure;
    }

    private void getNextStructureToFinish<T>(List<T> list, ref BaseStructure nextStructure) where T : BaseStructure {
        // The best so far is carried between lists through ref; a value of 0 also stands for no
        // candidate yet, so a structure at 0 left is replaced by the next one found.
        int nextUpgradeLeft = nextStructure == null ? 0 : nextStructure.getUpgradeLeft();
        foreach (T structure in list) {
            if (!structure.isUpgrading())
                continue;
            if (nextUpgradeLeft == 0 || nextUpgradeLeft > structure.getUpgradeLeft()) {
                nextUpgradeLeft = structure.getUpgradeLeft();
                nextStructure = structure;
            }
        }
    }

    public Response addStructure(int cfgId, bool isBuilding) {
        if (isBuilding)
            return addBuilding(cfgId);
        return addDefense(cfgId);
    }
    
    private Response addBuilding(int cfgId) {
        TerrainManager manager = getTerrainManager();
        CfgBuilding cfg = Game.instance.getCfgBuilding(cfgId);
        // Free space is checked before charging, so a full terrain costs nothing.
        Vector2? cell = manager.getFreeGridPosition(cfg.getSize());
        if (cell == null) {
            // no space
            return new Response { message = Language.get("building.construction.space.error") };
        }
        // Payment happens here; a failed result is returned as-is and nothing is placed.
        Response response = BaseStructure.checkAndPay(this, cfg);
        if (response.result == false)
            return response;
        TouchManager tm = Camera.main.GetComponent<TouchManager>();
        tm.setPositionByTerrain(cell.Value);

        Object prefab = Resources.Load("Prefabs/BaseBuilding");
        Building b = instantiateStructure<Building>(prefab, cell.Value, manager.tBuildings, false);
        b.goCanvas.transform.localScale = tm.getWorldCanvasScale(Camera.main.orthographicSize);
        // New buildings start at level 0, and construction is then run as an upgrade to level 1.
        b.init(cfgId, 0);
        b.startUpgrade();
        buildings.Add(b);
        // The mothership wrapper is created when the building is placed, not when it finishes.
        if (cfgId == (int)BuildingEnum.MOTHERSHIP)
            motherShip = new MotherShip(b);
        // on tutorial we show the moving mode to create better tutorial positioning
        if (Tutorial.instance.showMovingMode()) {
            RegionController.instance.setMovingMode(b, b.transform.localPosition);
        } else {
            RegionController.instance.setStructureSelected(b, false);
        }
        RegionController.instance.checkBuildingButton();
        return response;
    }

    private Response addDefense(int cfgId) {
        TerrainManager manager = getTerrainManager();
        CfgDefense cfg = Game.instance.getCfgDefense(cfgId);
        Vector2? cell = manager.getFreeGridPosition(cfg.getSize());
        if (cell == null) {
            // no space
            return new Response { message = Language.get("defense.construction.space.error") };
        }
        // Same order as for buildings: space first, then payment, then placement.
        Response response = BaseStructure.checkAndPay(this, cfg);
        if (response.result == false)
            return response;

        Camera.main.GetComponent<TouchManager>().setPositionByTerrain(cell.Value);

        Object prefab = Resources.Load("Prefabs/BaseDefense");
        Defense d = instantiateStructure<Defense>(prefab, cell.Value, manager.tDefenses, false);
        // Defenses also start at level 0 with shield level 0 and build through an upgrade.
        d.init(cfgId, 0, 0);
        d.startUpgrade();
        defenses.Add(d);

        if (Tutorial.instance.showMovingMode()) {
            RegionController.instance.setMovingMode(d, d.transform.localPosition);
        } else {
            RegionController.instance.setStructureSelected(d, false);
        }
        RegionController.instance.checkBuildingButton();
        return response;
    }

    public void refreshBuildings() {
        foreach (Building building in buildings) {
            building.refresh();
        }
    }

    public int getMedals() {
        return medals;
    }

    /// <summary>
    /// Removing a building or defense decrements that type's static id counter and lets the
    /// remaining structures adjust their ids against the removed one. Debris leaves the counters
    /// alone.
    /// </summary>
    public void removeBaseStructure(BaseStructure structure) {
        if (structure.isDebris()) {
            debris.Remove((Debris)structure);
        } else if (structure.isBuilding()) {
            Building.itemIdCounter--;
            buildings.Remove((Building)structure);
            checkItemIds(buildings, structure.getItemId());
            if (structure.getCfgId() == (int)BuildingEnum.MOTHERSHIP)
                motherShip = new MotherShip(null);
        } else {
            Defense.itemIdCounter--;
            defenses.Remove((Defense)structure);
            checkItemIds(defenses, structure.getItemId());
        }
        RegionController.instance.setStructureUnselected();
    }

    private void checkItemIds<T>(List<T> structures, int removedId) where T : BaseStructure {
        foreach (BaseStructure structure in structures) {
            structure.checkItemId(removedId);
        }
    }

    /// <summary>
    /// Structures loaded from saved data get their level, stored production and remaining upgrade
    /// time.
    /// </summary>
    private Building loadBuilding(Object prefab, int level, int cfgId, Vector2 tilePos, double production, int upgradeLeft, Transform tTerrain) {
        Building b = instantiateStructure<Building>(prefab, tilePos, tTerrain, true);
        b.init(cfgId, level);
        b.load(production, upgradeLeft);
        buildings.Add(b);
        return b;
    }

    private Defense loadDefense(Object prefab, int level, int shieldLevel, int cfgId, Vector2 tilePos, int upgradeLeft, Transform tTerrain) {
        Defense d = instantiateStructure<Defense>(prefab, tilePos, tTerrain, true);
        d.init(cfgId, level, shieldLevel);
        d.load(upgradeLeft);
        defenses.Add(d);
        return d;
    }

    private Debris loadDebris(Object prefab, int itemId, int level, int cfgId, Vector2 tilePos, bool buildingSide, int rubits, int upgradeLeft, Transform tTerrain) {
        Debris d = instantiateStructure<Debris>(prefab, tilePos, tTerrain, true);
        d.init(itemId, cfgId, level, buildingSide, rubits);
        d.load(upgradeLeft);
        debris.Add(d);
        return d;
    }

    /// <summary>
    /// Instantiates the prefab under the terrain transform at the tile position with identity
    /// rotation. The structure component is taken from the children, and its depth is then adjusted
    /// for the tile.
    /// </summary>
    private T instantiateStructure<T>(Object prefab, Vector2 tilePos, Transform tTerrain, bool isLoading) where T : BaseStructure {
        GameObject go = (GameObject)Instantiate(prefab, tTerrain);
        go.transform.localRotation = Quaternion.identity;
        go.transform.localPosition = tilePos;
        T structure = go.GetComponentInChildren<T>();
        structure.adjustZPosition(tilePos);
        return structure;
    }

    private TerrainManager getTerrainManager() {
        return RegionController.instance.terrainManager;
    }

    private void buildingFinished(Building building) {
        // to support map save
        if (Server.instance == null)
            return;
        switch (building.getCfgId()) {
        case (int)BuildingEnum.STORAGE_METAL:
        case (int)BuildingEnum.STORAGE_DIAMOND:
            // Any storage-related completion recomputes the capacity from all buildings rather
            // than adding the single change.
            resources.setMaxResources(getStorageCapacity());
            break;
        case (int)BuildingEnum.STORAGE_ZION:
            resources.setMaxResources(getStorageCapacity());
            break;

        case (int)BuildingEnum.HEADQUARTERS:
            resources.setMaxResources(getStorageCapacity());
            // The threshold checks run on every HQ completion; they only ever turn the features
            // on.
            if (building.getLevel() >= HQ_ZION_LEVEL) {
                RegionController.instance.setZionStatus(true);
            }
            if (building.getLevel() >= HQ_DEFENSE_LEVEL) {
                RegionController.instance.terrainManager.setGateObjectsStatus(true);
            }
            RegionController.instance.refreshDefensesLevel(building.getLevel());
            Server.instance.config.setHQLevel(building.getLevel());
            Tutorial.instance.refresh();
            break;

        case (int)BuildingEnum.MOTHERSHIP:
            Tutorial.instance.refresh();
            motherShip.upgraded();
            break;

        case (int)BuildingEnum.UNITS_BUNKER:
            resources.setMaxResources(getStorageCapacity());
            break;

        case (int)BuildingEnum.ROBOTS_BASE:
            // Each finished robots base level adds one available robot and re-reads the total.
            addNewRobot();
            break;

        case (int)BuildingEnum.MARKETPLACE:
            // Finishing the marketplace refills the stock right away to its new capacity.
            marketRestock(building);
            break;
        }
    }

    public float getDailyTargetDamage() {
        return dailyTargetDamage;
    }

    public int getDailyTargetLeft() {
        return dailyTargetLeft;
    }

    public void structureFinished(BaseStructure structure, int xpPoints) {
        // Experience is added first, so a level-up is reflected before campaigns are re-checked.
        addExperiencePoints(xpPoints);
        if (structure.isBuilding()) {
            buildingFinished((Building)structure);
            RegionController.instance.checkCampaigns(new [] { CampaignTypeEnum.BUILDING, CampaignTypeEnum.MOTHERSHIP_LEVEL, CampaignTypeEnum.UNITS_STORAGE });
        } else if (structure.isDefense()) {
            RegionController.instance.checkCampaigns(new[] { CampaignTypeEnum.DEFENSE });
            // Any finished defense recomputes the shared amplifier bonus.
            Defense.updateAMPBonus();
        }
        RegionController.instance.checkBuildingButton();
    }

    public void freedRobot() {
        setAvailableRobots(availableRobots + 1);
    }

    public void addTechnologyLevel(CfgTechnology cfg) {
        // The level is raised first, and the experience granted is the one from the price of that
        // new level.
        int newLevel = technologies[cfg.getId() - 1] + 1; //CfgTechnology index starts on 1, List index starts on 0
        technologies[cfg.getId() - 1] = newLevel;
        addExperiencePoints(cfg.getLevelInfo(newLevel).getPrice().getExperiencePoints());
        RegionController.instance.checkCampaigns(new[] { CampaignTypeEnum.TECH_UPGRADES });
    }

    public void addMotherShipComponentLevel(CfgMotherShipComponent cfg) {
        // Same pattern as technologies, applied to a mothership component, without a campaign
        // check.
        int newLevel = motherShip.getComponentLevel(cfg.getId()) + 1;
        motherShip.setComponentLevel(cfg.getId(), newLevel);
        addExperiencePoints(cfg.getLevelInfo(newLevel).getPrice().getExperiencePoints());
    }

    public void load() {
        userId = Game.instance.userId;
        // Set to an empty stock first and replaced later from the loading data.
        marketStock = new GameResources(0, 0, 0);
        LoadingData loadingData = Server.instance.loadingData;
        lastCall = -loadingData.lastRefreshDif;
        allianceId = loadingData.allianceId;
        allianceName = loadingData.allianceName;
        allianceRole = loadingData.allianceRole;
        technologies = loadingData.technologies;
        ships = loadingData.ships;
        // Buildings must be loaded before the storage capacity, robot total and HQ level below are
        // computed, since all of them scan the building list.
        int buildingInUpgrade = loadBuildings(loadingData);
        buildingInUpgrade += loadDefenses(loadingData.defenses);
        buildingInUpgrade += loadDebris(loadingData.debris);
        loadExperience(loadingData.xpLevel, loadingData.xpPoints);
        setMedals(loadingData.medals);
        protectionLeft = loadingData.protectionLeft;
        protectionLastPackId = loadingData.protectionLastPackageId;
        protectionCoolDownLeft = loadingData.protectionCoolDownLeft;
        marketStock = loadingData.marketStock;
        marketRestockLeft = loadingData.marketRestockLeft;
        attacksWon = loadingData.attacksWon;
        defensesWon = loadingData.defensesWon;
        totalStealMetal = loadingData.totalStealMetal;
        totalStealDiamond = loadingData.totalStealDiamond;
        totalStealZion = loadingData.totalStealZion;
        marketTotalTrade = loadingData.marketTotalTrade;
        currentTrainZone = loadingData.currentTrainZone;
        dailyTargetLeft = loadingData.dailyTargetLeft;
        dailyTargetDamage = loadingData.dailyTargetDamage;
        // A positive countdown means the bonus is not ready yet. Otherwise the stored type is
        // applied, and type 0 clears it.
        if (loadingData.dailyBonusLeft > 0)
            dailyBonusLeft = loadingData.dailyBonusLeft;
        else
            setDailyBonus(loadingData.dailyBonusType, loadingData.dailyBonusLeague);
        resources = new RegionResources(loadingData.resources, getStorageCapacity());
        int totalRobots = getTotalRobots();
        // Each structure loaded while upgrading occupies a robot. Example: robots base value 3
        // with one building and one debris upgrading gives 1 available.
        availableRobots = totalRobots - buildingInUpgrade;
        RegionController.instance.setTotalRobots(totalRobots);
        RegionController.instance.setAvailableRobots(availableRobots);
        if (hasZion())
            RegionController.instance.setZionStatus(true);
        // Guarantees a mothership wrapper even when no mothership building was loaded.
        if (motherShip == null)
            motherShip = new MotherShip(null);
        loadCampaigns(loadingData.campaigns);
        Defense.updateAMPBonus();
        int hqLevel = getHQLevel();
        bool defenseGateStatus = hqLevel >= HQ_DEFENSE_LEVEL;
        RegionController.instance.terrainManager.setGateObjectsStatus(defenseGateStatus);
        Server.instance.config.setHQLevel(hqLevel);
        userName = loadingData.userName;
        Tutorial.instance.setStep(loadingData.tutorialStep);
        newReports = loadingData.newReports;
        if (newReports)
            RegionController.instance.setCombatNotification(true);
        // Any rebuild result other than NONE or SUCCESS produces an error whose text key is the
        // enum name in lower case after "reloadFleet.notification.".
        if (loadingData.fleetReloadResult != (int)RebuildResultEnum.NONE && loadingData.fleetReloadResult != (int)RebuildResultEnum.SUCCESS) {
            string localizationKey = ((RebuildResultEnum)loadingData.fleetReloadResult).ToString().ToLower();
            NotificationManager.addError(Language.get("reloadFleet.notification." + localizationKey));
        }
    }

    private void setMedals(int medals) {
        this.medals = medals;
        // Takes the league before the first one whose requirement is not met. Example:
        // requirements 0, 100 and 300 with 150 medals stop at the third, leaving the second
        // league's id. If even the first is unmet, leagueId keeps its previous value.
        foreach (CfgLeague league in Game.instance.getCfgLeagues()) {
            if (this.medals < league.getMedalsRequired())
                break;
            leagueId = league.getId();
        }
    }

    private int loadBuildings(LoadingData loadingData) {
        Object prefab = Resources.Load("Prefabs/BaseBuilding");
        Transform tTerrain = getTerrainManager().tBuildings; // buildings and debris
        int buildingInUpgrade = 0;
        // Building ids are renumbered from zero on each load.
        Building.itemIdCounter = 0;
        foreach (LoadingData.Building building in loadingData.buildings) {
            Building b = loadBuilding(prefab, building.level, building.cfgId, building.tilePos, building.production, building.upgradeLeft, tTerrain);
            if (b.isUpgrading())
                buildingInUpgrade++;
            if (b.getCfgId() == (int)BuildingEnum.MOTHERSHIP)
                motherShip = new MotherShip(b, loadingData.motherShip);
            // working
            if (building.isWorking()) {
                WorkingBase w = null;
                // Mothership work with config id 0 is a repair when its level is 0 and training
                // otherwise. Work with a real config id is component work.
                if (b.getCfgId() == (int)BuildingEnum.MOTHERSHIP) {
                    if (building.getWork().cfgId == 0) {
                        if (building.getWork().level == 0)
                            w = new WorkingMotherShipRepair(building.getWork().left);
                        else
                            w = new WorkingMotherShipTraining(building.getWork().left);
                    } else
                        w = new WorkingMotherShip(building.getWork());
                } else if (b.getCfgId() == (int)BuildingEnum.LABORATORY) {
                    w = new WorkingLaboratory(building.getWork());
                } else if (b.getCfgId() == (int)BuildingEnum.HANGAR_1 || b.getCfgId() == (int)BuildingEnum.HANGAR_2 || b.getCfgId() == (int)BuildingEnum.HANGAR_ULTRA) {
                    w = new WorkingHangar(building.workingList);
                }
                if (w != null)
                    b.addWork(w);
            }
        }
        RegionController.instance.checkBuildingButton();
        return buildingInUpgrade;
    }


    private int loadDefenses(List<LoadingData.Defense> dList) {
        Object prefab = Resources.Load("Prefabs/BaseDefense");
        Transform tTerrain = getTerrainManager().tDefenses;
        int buildingInUpgrade = 0;
        // Defense ids restart from their own base value on each load, apart from the building
        // range.
        Defense.itemIdCounter = 100;
        foreach (LoadingData.Defense defense in dList) {
            Defense d = loadDefense(prefab, defense.level, defense.shieldLevel, defense.cfgId, defense.tilePos, defense.upgradeLeft, tTerrain);
            if (d.isUpgrading())
                buildingInUpgrade++;
        }
        return buildingInUpgrade;
    }

    private int loadDebris(List<LoadingData.Debris> dList) {
        Object prefab = Resources.Load("Prefabs/BaseDebris");
        // buildings and debris
        Transform tDebrisBuildingTerrain = getTerrainManager().tBuildings;
        // defense and debris
        Transform tDebrisDefenseTerrain = getTerrainManager().tDefenses;
        int upgradingDebris = 0;
        foreach (LoadingData.Debris debrisData in dList) {
            // Debris is placed under the buildings or defenses transform according to its saved
            // side.
            Transform tTerrain = debrisData.buildingSide ? tDebrisBuildingTerrain : tDebrisDefenseTerrain;
            Debris d = loadDebris(prefab, debrisData.itemId, debrisData.level, debrisData.cfgId, debrisData.tilePos, debrisData.buildingSide, debrisData.rubits, debrisData.upgradeLeft, tTerrain);
            if (d.isUpgrading())
                upgradingDebris++;
        }
        return upgradingDebris;
    }

    private void loadExperience(int xpLevel, int xpPoints) {
        experienceLevel = xpLevel;
        experiencePoints = xpPoints;
        // Running the level-up here means stored points at or above the threshold are carried into
        // levels before the display is created.
        updateExperienceLevel(); // if did not add any points, it does not run, must force first run
        xpElement = new PlayerExperience(experienceLevel, getNextExperienceLevelPercentage());
    }

    private void loadCampaigns(List<LoadingData.Campaign> cList) {
        foreach (LoadingData.Campaign campaign in cList) {
            campaigns.Add(new Campaign(campaign));
        }
        // update progress/info of campaigns
        RegionController.instance.checkCampaigns(null);
    }

    public bool hasZion() {
        return getHQLevel() >= HQ_ZION_LEVEL;
    }

    /// <summary>
    /// Sums the unit capacity of every units storage building at its current level.
    /// </summary>
    public int getUnitsSpace() {
        int space = 0;
        foreach (Building building in buildings) {
            if (building.getCfgId() == (int)BuildingEnum.UNITS_STORAGE) {
                space += building.getCfg().getUnitsSpace(building.getLevel());
            }
        }
        return space;
    }

    /// <summary>
    /// Counts the space of every ship held plus the ships still queued in the three hangars.
    /// Example: 4 ships of space 5 plus a hangar queue of space 10 gives 30.
    /// </summary>
    public int getUnitSpaceOccupied() {
        int spaceOccupied = 0;
        foreach (CfgShip ship in Game.instance.getCfgShips()) {
            int quantity = getShipQuantity(ship.getId());
            if (quantity > 0)
                spaceOccupied += ship.getSpace() * quantity; 
        }
        // hangar space
        spaceOccupied += getConstructionSpace(BuildingEnum.HANGAR_1);
        spaceOccupied += getConstructionSpace(BuildingEnum.HANGAR_2);
        spaceOccupied += getConstructionSpace(BuildingEnum.HANGAR_ULTRA);
        return spaceOccupied;
    }

    private int getConstructionSpace(BuildingEnum bEnum) {
        Building hangar = getBuilding((int)bEnum);
        // Only a working hangar contributes, using its queue's space.
        if (hangar != null && hangar.isWorking()) {
            return ((WorkingHangar)hangar.working).getSpace();
        }
        return 0;
    }

    public int getAttacksWon() {
        return attacksWon;
    }

    public int getDefensesWon() {
        return defensesWon;
    }

    public int getCurrentTrainZone() {
        return currentTrainZone;
    }

    public long getTotalStealMetal() {
        return totalStealMetal;
    }

    public long getTotalStealDiamond() {
        return totalStealDiamond;
    }

    public long getTotalStealZion() {
        return totalStealZion;
    }

    public long getMarketTotalTrade() {
        return marketTotalTrade;
    }

    public CfgLeague getLeague() {
        return Game.instance.getCfgLeague(leagueId);
    }

    public int getLeagueId() {
        return leagueId;
    }

    public bool hasAlliance() {
        return allianceId != 0;
    }

    public string getAllianceName() {
        return allianceName;
    }

    public int getAllianceId() {
        return allianceId;
    }

    public int getAllianceRole() {
        return allianceRole;
    }

    public int getMarketRestockLeft() {
        return marketRestockLeft;
    }

    private void marketRestock(Building building) {
        // Without a built marketplace, the stock and the restock countdown are left alone.
        if (building == null || building.getLevel() == 0) {
            return;
        }
        // The stock is replaced by the full capacity for the level, not topped up.
        marketStock = building.getCfg().getMarketCapacity(building.getLevel());
    }

    public float getAmplifierBonus() {
        return 1f;
    }

    public bool hasNewReports() {
        return newReports;
    }

    public void resetNewReports() {
        newReports = false;
        // Clears the flag and the combat notification together, so the two stay in step.
        RegionController.instance.setCombatNotification(false);
    }

    public int getAvailableRubits() {
        return resources.getGameResources().rubits;
    }

    #region Actions

    public string getActionString() {
        // Fields are joined in a fixed order with ";", including a literal "?" after the role,
        // medals written twice, and the resources' own string in the middle.
        return userName + ";" + allianceId + ";" + allianceName + ";" + allianceRole + ";?;" + resources.getActionString() + ";" + experienceLevel + ";" + experiencePoints + ";" +
            medals + ";" + medals + ";" + protectionLeft + ";" + protectionCoolDownLeft + ";" + protectionLastPackId;
    }

    public string getBuildingsActionString() {
        string buildingsAction = "";
        foreach (Building building in buildings) {
            // Each entry is prefixed with ";", so an empty list gives "" and a non-empty one
            // starts with a separator, ready to append to another string.
            buildingsAction += ";" + building.getActionString();
        }
        return buildingsAction;
    }

    public string getDefensesActionString() {
        string defenseAction = "";
        foreach (Defense defense in defenses) {
            defenseAction += ";" + defense.getActionString();
        }
        return defenseAction;
    }

    public string getDebrisActionString() {
        string debrisAction = "";
        foreach (Debris _debris in debris) {
            debrisAction += ";" + _debris.getActionString();
        }
        return debrisAction;
    }

    public string getTechnologiesActionString() {
        string technologiesAction = "";
        foreach (int level in technologies) {
            technologiesAction += ";" + level;
        }
        return technologiesAction;
    }

    public string getShipsActionString() {
        string shipsAction = "";
        foreach (int quantity in ships) {
            shipsAction += ";" + quantity;
        }
        return shipsAction;
    }

    public string getCampaignsActionString() {
        string campaignsAction = "";
        foreach (Campaign campaign in campaigns) {
            // Campaigns still at step 1 are left out of the string.
            if (campaign.getCurrentStep() == 1)
                continue;
            campaignsAction += ";" + campaign.getActionString();
        }
        return campaignsAction;
    }

    #endregion
}
