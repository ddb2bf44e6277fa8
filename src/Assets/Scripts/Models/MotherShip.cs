/*
 * Models the mothership that belongs to a Building. Component levels and ability quantities live
 * in lists indexed by config id minus one. The building supplies the level, the running work and
 * the upgrade state. Purchases and upgrades check Region affordability, notify Server and queue
 * work on the building, while combat stats come from level and component configs and are packed
 * into CombatMotherShipInfo. Time-based abilities share one purchase timestamp, boughtSeconds,
 * which getAbilityQuantity expires lazily; getActionString serializes the state and the loading
 * constructor turns stored elapsed seconds back into a timestamp.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class MotherShip : IShip, IBaseMotherShip {

    /// <summary>
    /// Returned by getComponentStatus, whose checks run in the order HIDDEN, DISABLED, then
    /// UPGRADING or AVAILABLE, falling back to REGULAR.
    /// </summary>
    public enum COMPONENT_STATUS {
        HIDDEN,
        DISABLED,
        REGULAR,
        AVAILABLE,
        UPGRADING
    }

    private Building building;
    /// <summary>
    /// Unix time at which the current time-based ability period began; 0 means no period is
    /// running. One value serves every time-based ability.
    /// </summary>
    private long boughtSeconds;
    private int experienceLevel = 0;
    private int experiencePoints = 0;
    private int trainingCount = 0;
    /// <summary>
    /// Entry cfgId - 1 belongs to config id cfgId, so ids are expected to start at 1 with no gaps.
    /// For time-based abilities the entry in abilities holds the period length in seconds rather
    /// than a count.
    /// </summary>
    private List<int> components = new List<int>();
    private List<int> abilities = new List<int>();
    private string name = "MotherShip";

    public MotherShip(Building building) {

        this.building = building;

        // One zeroed entry per configured component and ability, so every config id has a slot
        // before any lookup.
        List<CfgMotherShipComponent> cfg = Game.instance.getCfgMsComponents();

        for (int j = 0; j < cfg.Count; j++) {
            components.Add(0);
        }

        List<CfgMotherShipAbility> cfgA = Game.instance.getCfgMsAbilities();

        for (int j = 0; j < cfgA.Count; j++) {
            abilities.Add(0);
        }
    }
    public MotherShip(Building building, LoadingData.MotherShip loadShip) {

        this.building = building;
        this.name = loadShip.name;
        this.components = loadShip.components;
        this.abilities = loadShip.abilities;

        // The save holds seconds elapsed since purchase, the form getActionString writes.
        // Subtracting it from now rebuilds the timestamp, with 3 more seconds taken off. A
        // difference of 0 means no period was running.
        if (loadShip.boughtSecondsDif > 0) {
            boughtSeconds = NumberUtils.getUnixSeconds() - loadShip.boughtSecondsDif - 3;
        } else {
            boughtSeconds = 0;
        }

        this.experienceLevel = loadShip.experienceLevel;
        this.experiencePoints = loadShip.experiencePoints;
        this.trainingCount = loadShip.trainingCount;
    }

    public CombatMotherShipInfo getCombatInfo() {

        CombatMotherShipInfo info = new CombatMotherShipInfo(isAvailable(),
                                                                getArmor(),
                                                                getFireInfos(),
                                                                getSpeed(),
                                                                getRange(),
                                                                getScale(),
                                                                getBonus());

        // The raw ability list is passed, so time-based entries are the stored period lengths, not
        // the seconds remaining.
        info.setAbilitiesAvailable(abilities);

        return info;
    }

    /// <summary>
    /// Level 0 stands for a missing building; getRange, getSpeed, getValue and isAvailable all
    /// treat level 0 as an inactive ship.
    /// </summary>
    public virtual int getLevel() {

        if (building == null) {
            return 0;
        }

        return building.getLevel();
    }

    public Building getBuilding() {
        return this.building;
    }

    public int getComponentLevel(int cfgId) {
        return components[cfgId - 1];
    }

    /// <summary>
    /// For time-based abilities the remaining seconds are the stored duration minus the time since
    /// boughtSeconds. Example: 3600 stored, bought 600 s ago, returns 3000. Once the elapsed time
    /// reaches the duration, the entry and the shared timestamp are reset to 0, so this getter can
    /// change state.
    /// </summary>
    public int getAbilityQuantity(int cfgId) {

        int quantity = abilities[cfgId - 1];

        if (quantity > 0 && Game.instance.getCfgMsAbility(cfgId).isTimePeriodBased()) {

            int dif = (int)(NumberUtils.getUnixSeconds() - boughtSeconds);

            if (dif < quantity) {
                quantity -= dif;
            } else {
                quantity = 0;
                boughtSeconds = 0;
                abilities[cfgId - 1] = 0;
            }
        }

        return quantity;
    }

    void setAbilityQuantity(int cfgId, int quantity) {
        abilities[cfgId - 1] = quantity;
    }

    public bool buyAbility(int abilityId, int packageId) {

        CfgMotherShipAbility cfg = Game.instance.getCfgMsAbility(abilityId);

        if (!cfg.isFulfilled()) {
            return false;
        }

        // The price text is built before canBuy runs and is sent to Server with the purchase.
        string priceTxt = cfg.getRubitsPrice(packageId) + " on " + Region.instance.getAvailableRubits();

        if (Region.instance.canBuy(new GameResources(cfg.getRubitsPrice(packageId)), true)) {

            if (cfg.isTimePeriodBased()) {

                // Calling getAbilityQuantity first expires a finished period, which clears
                // boughtSeconds so a new period starts now. If a period is still running, the
                // bought seconds extend it and the old timestamp is kept.
                getAbilityQuantity(cfg.getCfgId());

                if (boughtSeconds == 0) {
                    boughtSeconds = NumberUtils.getUnixSeconds();
                }
            }

            abilities[abilityId - 1] += cfg.getBuyQuantity(packageId);

            Server.send(ActionEnum.MS_BUY_ABILITY, abilityId, packageId, priceTxt);
            return true;
        }

        return false;
    }

    public int getTrainingCount() {
        return trainingCount;
    }

    /// <summary>
    /// A building level below the component's requirement hides it, and max level or unmet
    /// next-level requirements disable it. While the building upgrades, the result is REGULAR.
    /// Otherwise running work yields UPGRADING only when that work's config id matches this
    /// component and REGULAR for other work. An idle ship gives AVAILABLE when the next-level price
    /// is affordable, else REGULAR.
    /// </summary>
    public COMPONENT_STATUS getComponentStatus(CfgMotherShipComponent cfg) {

        int nextLevel = getComponentLevel(cfg.getId()) + 1;

        if (getLevel() < cfg.getBuildingRequired()) {
            return COMPONENT_STATUS.HIDDEN;
        }

        if (nextLevel > cfg.getMaxLevel() || !cfg.isFulfilled(nextLevel)) {
            return COMPONENT_STATUS.DISABLED;
        }

        if (!isUpgrading()) {

            if (isWorking()) {
                if (building.working.getCfgId() == cfg.getId()) {
                    return COMPONENT_STATUS.UPGRADING;
                }
            } else if (Region.instance.canBuy(cfg.getPrice(nextLevel), false)) {
                return COMPONENT_STATUS.AVAILABLE;
            }
        }

        return COMPONENT_STATUS.REGULAR;
    }

    /// <summary>
    /// A REGULAR status fills the response with the busy flags and any unaffordable price, which
    /// MiniModal.open turns into a rubit payment offer. AVAILABLE plus a successful canBuy queues a
    /// WorkingMotherShip for the next level. Any other status returns the response with result at
    /// its default.
    /// </summary>
    public Response startUpgrade(int cfgId) {

        Response response = new Response(building);

        CfgMotherShipComponent cfg = Game.instance.getCfgMsComponent(cfgId);
        int nextLevel = getComponentLevel(cfgId) + 1;
        GameResources price = cfg.getPrice(nextLevel);
        COMPONENT_STATUS status = getComponentStatus(cfg);

        if (status == COMPONENT_STATUS.REGULAR) {

            response.isWorking = isWorking();
            response.isUpgrading = isUpgrading();

            if (!Region.instance.canBuy(price, false)) {
                response.price = price;
            }

        } else if (status == COMPONENT_STATUS.AVAILABLE && Region.instance.canBuy(price, true)) {

            getBuilding().collectIfVisible();
            Server.send(ActionEnum.MS_COMPONENT_UPGRADE, cfgId);

            this.building.addWork(new WorkingMotherShip(cfgId, getComponentLevel(cfgId) + 1));

            response.result = true;
        }

        return response;
    }

    /// <summary>
    /// Returns an empty response when there is no building or the level config disallows training.
    /// A busy ship reports its work and upgrade flags, and an idle one that cannot pay reports the
    /// price; MiniModal.open can offer rubits for either.
    /// </summary>
    public Response startTraining() {

        Response response = new Response(building);

        if (this.building == null || !canTrain()) {
            return response;
        }

        if (isAvailable()) {
            CfgMotherShipLevel cfg = getCfgLevel();
            GameResources price = cfg.getTrainingPrice();

            if (Region.instance.canBuy(price, true)) {

                getBuilding().collectIfVisible();
                Server.send(ActionEnum.MOTHER_TRAINING);

                this.building.addWork(new WorkingMotherShipTraining(cfg.getTrainingSeconds()));
                response.result = true;

            } else {
                response.price = price;
            }

        } else {
            response.isWorking = isWorking();
            response.isUpgrading = isUpgrading();
        }

        return response;
    }

    public void setComponentLevel(int cfgId, int level) {
        components[cfgId - 1] = level;
    }

    public WorkingBase getWorking() {
        return building.working;
    }

    public bool isUpgrading() {
        return building.isUpgrading();
    }

    public bool isWorking() {
        return building.isWorking();
    }

    public int getComponentUpgrading() {
        return getWorking().cfgId;
    }

    public int getUpgradeLeft() {
        return getWorking().upgradeLeft;
    }

    public float getUpgradePerc() {
        return getWorking().getUpgradePerc();
    }

    /// <summary>
    /// Adds the mothership level's base value to the component's per-level value; only armor
    /// (config id 2) and laser have a base, so plasma starts at 0. Example: base laser 50 with a
    /// laser level worth 20 gives 70, a component at level 0 gives just 50, and mothership level 0
    /// gives 0.
    /// </summary>
    public static int getValue(int motherLevel, CfgMotherShipComponent cfgComp, int componentLevel){

        if (motherLevel == 0) {
            return 0;
        }

        CfgMotherShipLevel cfgML = Game.instance.getCfgMsLevel(motherLevel);

        int baseValue = 0;
        switch (cfgComp.getId()) {

            case 2:
                baseValue = cfgML.getBaseArmor();
                break;
            case (int)MotherShipComponentEnum.LASER:
                baseValue = cfgML.getBaseLaser();
                break;
        }

        return baseValue + (componentLevel == 0 ? 0 : cfgComp.getLevelInfo(componentLevel).getValue());
    }

    private int getValue(MotherShipComponentEnum cEnum, int level) {
        return getValue(getLevel(), Game.instance.getCfgMsComponent((int)cEnum), level);
    }

    public int getArmor(int level) {
        // Armor is looked up by config id 2, the id getValue's switch maps to the base armor.
        return getValue(getLevel(), Game.instance.getCfgMsComponent(2), level);
    }

    public int getArmor() {
        return getArmor(getComponentLevel(2));
    }

    public int getUIPower(bool laser) {
        int cfgId = laser ? (int)MotherShipComponentEnum.LASER : (int)MotherShipComponentEnum.PLASMA;
        return getUIPower(laser, getComponentLevel(cfgId));
    }

    public int getUIPower(bool laser, int level) {
        CombatFireInfo info = getFireInfo(laser, level, false);
        // Damage per firing cycle: a burst of shotQuantity shots has shotQuantity - 1 gaps, then
        // the rest time. Example: power 10, 3 shots, 0.5 s gap and 2 s rest give 30 / 3 = 10.
        return Mathf.FloorToInt(info.shotPower * info.shotQuantity / (info.shotGapSeconds * (info.shotQuantity - 1) + info.unitRestSeconds));
    }

    /// <summary>
    /// The laser is always listed, while plasma is listed only when its shot power is above 0;
    /// plasma at level 0 has no base in getValue and is dropped.
    /// </summary>
    private List<CombatFireInfo> getFireInfos() {

        List<CombatFireInfo> array = new List<CombatFireInfo>();

        array.Add(getFireInfo(true));

        CombatFireInfo info = getFireInfo(false);

        if (info.shotPower > 0) {
            array.Add(info);
        }

        return array;
    }

    private CombatFireInfo getFireInfo(bool laser) {
        return getFireInfo(laser, getComponentLevel(laser ? (int)MotherShipComponentEnum.LASER : (int)MotherShipComponentEnum.PLASMA), true);
    }

    /// <summary>
    /// For combat, the laser fire points from config 0 are copied and scaled by getScale times
    /// 1.26. UI calls pass forCombat false and get no adjustment, and plasma never gets one.
    /// </summary>
    public CombatFireInfo getFireInfo(bool laser, int level, bool forCombat) {

        if (laser) {

            CfgFirePoint cfgFireAdjust = null;

            if (forCombat) {
                float scale = getScale();
                scale *= 1.26f;

                List<Vector2>[] adjustmentOriginal = Game.instance.getCfgFirePoint(0, true).getAdjustment();
                // Every direction list is copied using the point count of the first list, and the
                // 9-slot array is filled up to the config array's length.
                int quantity = adjustmentOriginal[0].Count;
                cfgFireAdjust = new CfgFirePoint();
                List<Vector2>[] adjustment = new List<Vector2>[9];
                cfgFireAdjust.setAdjustment(adjustment);

                for (int i = 0; i < adjustmentOriginal.Length; i++) {

                    adjustment[i] = new List<Vector2>();

                    for (int j = 0; j < quantity; j++) {
                       adjustment[i].Add(new Vector2(adjustmentOriginal[i][j].x * scale, adjustmentOriginal[i][j].y * scale));
                    }
                }
            }

            return new CombatFireInfo(ShotEnum.LASER_RAY,
                                        getValue(MotherShipComponentEnum.LASER, level),
                                        PropertyEnum.MS_LASER_SHOT_QUANTITY,
                                        PropertyEnum.MS_LASER_SHOT_GAP_SECONDS,
                                        PropertyEnum.MS_LASER_UNIT_REST_SECONDS,
                                        cfgFireAdjust);

        } else {

            return new CombatFireInfo(ShotEnum.PLASMA_DISK,
                                        getValue(MotherShipComponentEnum.PLASMA, level),
                                        PropertyEnum.MS_PLASMA_SHOT_QUANTITY,
                                        PropertyEnum.MS_PLASMA_SHOT_GAP_SECONDS,
                                        PropertyEnum.MS_PLASMA_UNIT_REST_SECONDS,
                                        null);
        }
    }

    public int getXPLevel() {
        return experienceLevel;
    }

    /// <summary>
    /// Progress within the current XP level, between 0 and 1 while the points stay below the
    /// threshold.
    /// </summary>
    public float getXPPercentage() {
        return ((float)experiencePoints)/((float)getNextXPLevelPoints());
    }

    public int getXPPoints() {
        return experiencePoints;
    }

    public int getNextXPLevelPoints() {
        return getNextExperienceLevelPoints(experienceLevel + 1);
    }

    /// <summary>
    /// The threshold grows by a factor of 1.4 per level starting from 30. Level 1 needs 30, level 2
    /// needs 42 and level 3 about 59, each before NumberUtils.userRound; levels 0 and below need 0.
    /// </summary>
    static int getNextExperienceLevelPoints(int experienceLevel) {
        if (experienceLevel <= 0) {
            return 0;
        }
        return NumberUtils.userRound(Mathf.RoundToInt(Mathf.Pow(1.4f, experienceLevel - 1) * 30));
    }

    public float getBonus() {
        // One plus the configured bonus per XP level, parsed with the invariant culture so a value
        // such as "0.05" reads the same in any locale. Example: 0.05 at XP level 4 gives 1.2.
        return 1f + experienceLevel * float.Parse(Game.instance.getCfgProperty(PropertyEnum.MS_XP_BONUS), CultureInfo.InvariantCulture);
    }

    public bool isRepairing() {
        // These are exact type checks, so subclasses of these work types do not match.
        return isWorking() && building.working.GetType() == typeof(WorkingMotherShipRepair);
    }

    public bool isTraining() {
        return isWorking() && building.working.GetType() == typeof(WorkingMotherShipTraining);
    }

    public bool isRegularWorking() {
        return isWorking() && building.working.GetType() == typeof(WorkingMotherShip);
    }

    public bool hasTimeAbility() {
        return boughtSeconds > 0;
    }

    public string getName() {
        return name;
    }

    public CfgMotherShipLevel getCfgLevel() {
        return Game.instance.getCfgMsLevel(getLevel());
    }

    public CfgMotherShipLevel getNextCfgLevel() {
        return Game.instance.getCfgMsLevel(getLevel()+1);
    }

    public float getRange() {
        return getLevel() == 0 ? 0 : getCfgLevel().getRange();
    }

    public bool canTrain() {
        return getCfgLevel().canTrain();
    }

    public float getSpeed() {
        return getLevel() == 0 ? 0 : getCfgLevel().getSpeed();
    }

    /// <summary>
    /// Levels up to 3 share 0.24, and each level above adds 0.036, so level 5 gives 0.312.
    /// </summary>
    public float getScale() {

        int level = getLevel();

        if (level <= 3) {
            return 0.24f;
        } else {
            return 0.24f + 0.036f*(getLevel()-3);
        }
    }

    public virtual bool isAvailable() {
        return getLevel() > 0 && !isWorking() && !isUpgrading();
    }

    /// <summary>
    /// Called after a building level-up. Each non-time-based ability required at exactly the new
    /// level gets the offer quantity when none is currently held.
    /// </summary>
    public void upgraded() {

        int level = getLevel();

        foreach (CfgMotherShipAbility cfg in Game.instance.getCfgMsAbilities()) {

            if (cfg.isTimePeriodBased()) {
                continue;
            }

            if (cfg.getLevelRequired() == level && getAbilityQuantity(cfg.getCfgId()) == 0) {
                setAbilityQuantity(cfg.getCfgId(), (int)Game.prop(PropertyEnum.MS_ABILITY_OFFER));
            }
        }
    }

    /// <summary>
    /// Fields are separated by semicolons and list entries by "@", ending with "~" and the seconds
    /// since boughtSeconds. Example: name "MotherShip", XP level 1, 10 points, components [2,0],
    /// abilities [0,3] and no period give "MotherShip;1;10;2@0;0@3;~0".
    /// </summary>
    public string getActionString() {

        string chain = name + ";" + experienceLevel + ";" + experiencePoints + ";";

        bool firstLap = true;

        foreach (int qty in components) {

            if (firstLap) {
                firstLap = false;
            } else {
                chain += "@";
            }

            chain += qty;
        }

        chain += ";";

        firstLap = true;

        foreach (int qty in abilities) {

            if (firstLap) {
                firstLap = false;
            } else {
                chain += "@";
            }

            chain += qty;
        }

        chain += ";~" + (boughtSeconds > 0 ? NumberUtils.getUnixSeconds() - boughtSeconds : 0);

        return chain;
    }

    public void addTrainingExperience(int xpPoints) {

        // Non-positive gains are ignored and do not count as a training.
        if (xpPoints <= 0) {
            return;
        }

        trainingCount++;

        experiencePoints += xpPoints;
        int nextXP = getNextXPLevelPoints();

        // At most one level is gained per call, with the surplus carried over. Example: 25 points
        // plus 10 against a threshold of 30 raise the level by one and leave 5 points.
        if (nextXP <= experiencePoints) {
            experiencePoints -= nextXP;
            experienceLevel++;
        }

        // Campaign checks run only after the XP change is applied.
        RegionController.instance.checkCampaigns(new CampaignTypeEnum[1]{CampaignTypeEnum.MOTHERSHIP_XP});
        RegionController.instance.checkCampaigns(new CampaignTypeEnum[1]{CampaignTypeEnum.MOTHERSHIP_TRAIN});
    }

    public int getTrainingSeconds() {
        return getCfgLevel().getTrainingSeconds();
    }

    public int getTrainingXP() {
        return getCfgLevel().getTrainingXP();
    }
}
