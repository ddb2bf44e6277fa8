/*
 * Acts as the one persistent game object: it loads the configuration tables, runs the active
 * section controller on a timer, moves the player into combat and handles the first unhandled
 * exception. Awake loads every config list through its DAO. A second Game created later finds
 * `instance` already set and marks itself as not the main object. In Start, that copy tells the
 * existing instance to reload and reset its section, then destroys itself. Update drains server
 * responses every frame and runs `_controller` no more often than `_runInterval`. Most
 * `getCfgX(id)` getters read position id-1, so config ids are 1-based.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Game : MonoBehaviour {
    /// <summary>
    /// Set by the first Game to reach Awake; any later Game sees it non-null and takes the
    /// duplicate path.
    /// </summary>
    public static Game instance;
    public static SectionEnum currentSection;
    public static float VERSION = 1.2f;
    public static float MAX_HQ_LEVEL;
    public static bool restarting;
    public const int ID_HEADQUARTER = 1, ID_ROBOTICS = 2, ID_MOTHER_SHIP = 3, ID_METAL_MINE = 4, ID_DIAMOND_MINE = 5, ID_ZION_EXTRACTOR = 6,
        ID_METAL_BUNKER = 7, ID_DIAMOND_BUNKER = 8, ID_ZION_TANK = 9, ID_LABORATORY = 10, ID_MARKET = 12, ID_SPACE = 13,
        ID_HANGAR_METAL = 14, ID_HANGAR_DIAMOND = 15, ID_HANGAR_ZION = 16;

    [NonSerialized]
    public int fileSeconds;
    [NonSerialized]
    public int userId;
    [NonSerialized]
    public int socialStatus;
    [NonSerialized]
    public bool withException;
    [NonSerialized]
    public int maintenanceLeft;
    [NonSerialized]
    public CombatLoadingData combatData;
    [NonSerialized]
    public ServerResponseManager serverResponseManager;
    [NonSerialized]
    public bool onPause;

    private List<CfgBuilding> cfgBuildings;
    private List<CfgDefense> cfgDefenses;
    private List<CfgDebris> cfgDebris;
    private List<CfgTechnology> cfgTechnologies;
    private List<CfgShip> cfgShips;
    private List<CfgBoost> cfgBoosts;
    private List<CfgLeague> cfgLeagues;
    private List<CfgThruster> cfgThruster;
    private List<CfgFirePoint> cfgShipFirePoint;
    private List<CfgFirePoint> cfgDefenseFirePoint;
    private List<int> cfgExperienceLevels;
    private List<CfgCampaign> cfgCampaigns;
    private List<CfgMotherShipLevel> cfgMsLevels;
    private List<CfgMotherShipComponent> cfgMsComponents;
    private List<CfgMotherShipAbility> cfgMsAbilities;
    private CfgShield cfgShield;
    private IAPManager iapManager;

    private Dictionary<string, string> cfgProperties;
    private GameResourcesRacio resourcesRacio;

    /// <summary>
    /// The section controller that Update runs every `_runInterval` seconds of real time. While it
    /// is null, only server responses are processed.
    /// </summary>
    private IRun _controller;
    private float _runInterval = 1f;
    private float lastCall = -1f;
    private CombatLoadingController combatLoader;
    private SectionEnum _newSection;
    private double baseServerSeconds;
    private int trainZonesCount;
    /// <summary>
    /// Only the first reported exception is acted on; later ones return at once.
    /// </summary>
    private bool firstException = true;
    /// <summary>
    /// False for a duplicate Game. Its Start then reloads the existing instance instead of
    /// initialising itself.
    /// </summary>
    private bool mainThread = true;
    private AudioClip defaultAudioClip;

    private void Awake() {
        if (instance != null) {
            mainThread = false;
            combatData = null;
            return;
        }

        // Screen.sleepTimeout is in seconds, so the device may dim after two idle minutes.
        Screen.sleepTimeout = 120;
        // Keeps this object alive across scene loads, so config lists and server state outlive a
        // reload of the scene.
        DontDestroyOnLoad(this);
        instance = this;

        // Configs
        cfgProperties = CfgPropertiesDao.get();
        cfgBuildings = CfgBuildingDao.get();
        cfgDefenses = CfgDefenseDao.get();
        cfgDebris = CfgDebrisDao.get();
        cfgTechnologies = CfgTechnologyDao.get();
        cfgLeagues = CfgLeagueDao.get();
        // Ships and boosts are built from the technology list, so cfgTechnologies must be loaded
        // before these two calls.
        cfgShips = CfgShipDao.get(cfgTechnologies);
        cfgBoosts = CfgBoostDao.get(cfgTechnologies);
        cfgExperienceLevels = CfgExperienceLevelDao.get();
        // Only the first shield row is kept.
        cfgShield = CfgShieldDao.get()[0];
        cfgCampaigns = CfgCampaignDao.get();
        cfgMsLevels = CfgMotherShipLevelDao.get();
        cfgMsComponents = CfgMotherShipComponentDao.get();
        cfgMsAbilities = CfgMotherShipAbilityDao.get();

        serverResponseManager = new ServerResponseManager();

        General.init();

        // Without a Server, userId stays 0, which turns load, save and serverSave into no-ops.
        if (Server.instance == null) {
            return;
        }

        setBaseServerSeconds();
        userId = Server.instance.getUserId();
        trainZonesCount = Server.instance.loadingData.trainZonesCount;
        combatLoader = transform.Find("Canvas/Loading").GetComponent<CombatLoadingController>();
    }

    private void Start() {
        // Duplicate path: Awake left this copy unconfigured, so the surviving instance reloads
        // from fresh server data and drops back to the region with no controller.
        if (!mainThread) {
            instance.load();
            instance.resetSection();

            DestroyImmediate(gameObject);

            return;
        }
        
        _newSection = SectionEnum.REGION;
        currentSection = _newSection;
        resourcesRacio = new GameResourcesRacio(1f, 1.8f, 50f);

        load();

        defaultAudioClip = GetComponent<AudioSource>().clip;
        playMusic();
    }

    public int getIntProperty(PropertyEnum propEnum) {
        // Throws if the property is missing or not a plain integer.
        return int.Parse(cfgProperties[propEnum.ToString()]);
    }

    private void Update() {
        serverResponseManager.run();

        if (_controller == null) {
            return;
        }

        // Throttle, for example with interval 1 and lastCall 10.0: at 10.4 nothing runs. At 11.2
        // elapsed is 1.2, lastCall becomes 11.2 and the controller runs.
        float elapsed = Time.realtimeSinceStartup - lastCall;
        if (elapsed < _runInterval) {
            return;
        }

        lastCall += elapsed;
        _controller.run();
    }

    public void forceDestroy() {
        DestroyImmediate(gameObject);
    }

    public void setSection(SectionEnum section) {
        setSection(section, null, 1f);
    }

    public void setSection(SectionEnum section, IRun controller, float runInterval) {
        // Leaving the region goes through RegionController.click(null) rather than closing a
        // controller. Any other section closes its own controller.
        if (_newSection == SectionEnum.REGION && RegionController.instance != null) {
            RegionController.instance.click(null);
        }
        else if (_controller != null) {
            _controller.close(false);
        }

        _controller = controller;
        _runInterval = runInterval;
        _newSection = section;
        // Backdating by one second lets the new controller run on the next frame when its interval
        // is one second or less.
        lastCall = Time.realtimeSinceStartup - 1;

        if (_newSection == SectionEnum.REGION) {
            NotificationManager.instance.refresh();
        }
    }
    
    public void setRunInterval(float runInterval) {
        _runInterval = runInterval;
        // Unlike setSection, this restarts the wait, so the next run comes a full interval from
        // now.
        lastCall = Time.realtimeSinceStartup;
    }

    public void resetSection() {
        this._controller = null;
        this._newSection = SectionEnum.REGION;

        NotificationManager.instance.refresh();
    }

    public void handleException(string exceptionString, string stackTrace) {
        if (!firstException) {
            return;
        }

        firstException = false;

        try {
            // If the app was paused, restarting the scene replaces showing an error screen.
            if (onPause) {
                restart(1);
            }
            else {
                parseException(exceptionString, stackTrace);
            }
        }
        catch (Exception e) {
            Debug.Log(e);
        }
    }

    private void parseException(string exceptionString, string stackTrace) {
        // Network, other-device and full-disk errors only change the shown message. Only the final
        // branch reports the exception to the server.
        if (exceptionString.IndexOf("SOCKET_ERROR") >= 0 || 
            exceptionString.IndexOf("Timeout") >= 0 || 
            Application.internetReachability == NetworkReachability.NotReachable) {
            exceptionString = Language.get("exception.internet");
        }
        else if (exceptionString.IndexOf("OTHER_DEVICE_CONNECTED") >= 0) {
            exceptionString = Language.get("loadingScreen.status.other_device_connected");
        }
        else if (ExceptionHandler.isDiskFull(exceptionString)) {
            exceptionString = Language.get("loadingScreen.status.disk_full");
        }
        else {
            Server.instance.sendException(exceptionString, stackTrace);
            exceptionString = Language.get("exception.message");
        }

        showExceptionScreen(exceptionString);

        // Passing true also disables this Game, which stops Update and the controller loop.
        stopMonoBehaviours(true);
    }

    private void stopMonoBehaviours(bool withGame) {
        if (withGame && instance != null) {
            instance.enabled = false;
        }
        if (Region.instance != null) {
            Region.instance.enabled = false;
        }
        if (RegionController.instance != null) {
            RegionController.instance.enabled = false;
        }
        if (CombatController.instance != null) {
            CombatController.instance.enabled = false;
        }
    }

    private void showExceptionScreen(string exceptionString) {
        withException = true;

        try {
            var exceptionChild = transform.Find("Canvas/Exception");

            exceptionChild.Find("Box/Text").GetComponent<Text>().text = exceptionString;
            exceptionChild.Find("Box/Button/Text").GetComponent<Text>().text = Language.get("exception.button");

            exceptionChild.gameObject.SetActive(true);
        }
        catch (Exception) {
            restart(0);
        }
    }

    private void OnApplicationPause(bool pause) {
        // On pause, a server save runs when authenticated. A local save follows only after five
        // seconds of play, then notifications are scheduled. onPause makes a later exception
        // restart the game.
        if (pause) {
            if (Server.isAuthenticated) {
                serverSave(true);
            }

            if (Time.time > 5) {
                save();
            }

            AppNotificationManager.set();

            onPause = true;
        }
        else {
            // On resume, scheduled notifications are cleared and the loading overlay shows while a
            // connection check is sent.
            AppNotificationManager.cancelAll();
            setLoadingStatus(true);
            Server.send(ActionEnum.CHECK_CONNECTION);
        }
    }

    public void setLoadingStatus(bool status) {
        // Does nothing when no Canvas/Shadow object exists in the current scene.
        GameObject shadow = GameObject.Find("Canvas/Shadow");
        if (shadow != null) {
            shadow.transform.Find("Loading").gameObject.SetActive(status);
            shadow.GetComponent<Image>().enabled = status;
        }
    }

    private void OnApplicationQuit() {
        serverSave(false);
        save();
    }

    private void OnDisable() {
        save();
    }

    public void onRetry() {
        restart(3);
    }

    public static void restart(int newRetries) {
        // A static guard so that overlapping calls load the scene only once.
        if (restarting) {
            return;
        }

        restarting = true;

        try {
            if (instance != null) {
                instance.setLoadingStatus(true);
                instance.stopMonoBehaviours(false);
                instance.forceDestroy();
            }
            if (Server.instance != null) {
                Server.instance.forceDestroy();
            }

            // The retry count maps as follows: 2 or more resets Server.retriesLeft to 3, 1 raises
            // it to at least 1, and 0 leaves it unchanged.
            if (newRetries > 1) {
                Server.retriesLeft = 3;
            }
            else if (newRetries > 0 && Server.retriesLeft < 1) {
                Server.retriesLeft = 1;
            }
        }
        catch (Exception e) {
            Debug.Log("Game :: restart - " + e);
        }

        // Runs even if the teardown above threw, so the first scene is always reloaded.
        SceneManager.LoadScene(0);
    }

    public List<CfgBuilding> getCfgBuildings() {
        return cfgBuildings;
    }

    public CfgBuilding getCfgBuilding(int cfgId) {
        return cfgBuildings[cfgId - 1];
    }

    public List<CfgDefense> getCfgDefenses() {
        return cfgDefenses;
    }

    public CfgDefense getCfgDefense(int cfgId) {
        return cfgDefenses[cfgId - 1];
    }

    public CfgBaseStructure getCfgStructure(int cfgId, bool isBuilding) {
        return isBuilding
            ? (CfgBaseStructure) getCfgBuilding(cfgId)
            : (CfgBaseStructure) getCfgDefense(cfgId);
    }

    public CfgDebris getCfgDebris(int cfgId) {
        return cfgDebris[cfgId - 1];
    }

    public List<CfgTechnology> getCfgTechnologies() {
        return cfgTechnologies;
    }

    public CfgTechnology getCfgTechnology(int cfgId) {
        return cfgTechnologies[cfgId - 1];
    }

    public List<CfgShip> getCfgShips() {
        return cfgShips;
    }

    public CfgShip getCfgShip(int cfgId) {
        return cfgShips[cfgId - 1];
    }

    public List<CfgBoost> getCfgBoosts() {
        return cfgBoosts;
    }

    public CfgBoost getCfgBoost(int cfgId) {
        return cfgBoosts[cfgId - 1];
    }

    public List<CfgLeague> getCfgLeagues() {
        return cfgLeagues;
    }

    public CfgLeague getCfgLeague(int cfgId) {
        return cfgLeagues[cfgId - 1];
    }

    public CfgLeague getCfgLeagueFromMedals(int medals) {
        // Walks leagues in list order and keeps the last one whose requirement is at most
        // `medals`. For example, with requirements 0, 100 and 300 and 150 medals, it returns id 2.
        // If even the first requirement is above `medals`, id 1 is returned.
        int leagueId = 1;
        foreach (var cfg in cfgLeagues) {
            if (cfg.getMedalsRequired() > medals) {
                break;
            }

            leagueId = cfg.getId();
        }

        return getCfgLeague(leagueId);
    }

    public int getCfgExperienceLevel(int level) {
        return cfgExperienceLevels[level - 1];
    }

    public CfgShield getCfgShield() {
        return cfgShield;
    }

    public GameResourcesRacio getResourcesRacio() {
        return resourcesRacio;
    }
    
    public string getCfgProperty(PropertyEnum prop) {
        return cfgProperties[prop.ToString()];
    }

    public CfgThruster getCfgThruster(int index) {
        // Indexed from 0 and null until loadCombatCfgs has run.
        return cfgThruster[index];
    }

    public CfgFirePoint getCfgFirePoint(int index, bool isShip) {
        // Ship fire points are indexed from 0, but defense fire points from 1.
        return isShip ? cfgShipFirePoint[index] : cfgDefenseFirePoint[index - 1];
    }

    public CfgCampaign getCfgCampaign(int cfgId) {
        return cfgCampaigns[cfgId - 1];
    }

    public List<CfgCampaign> getCfgCampaigns() {
        return cfgCampaigns;
    }

    public CfgMotherShipLevel getCfgMsLevel(int level) {
        return cfgMsLevels[level - 1];
    }

    public List<CfgMotherShipAbility> getCfgMsAbilities() {
        return cfgMsAbilities;
    }

    public CfgMotherShipAbility getCfgMsAbility(int cfgId) {
        return cfgMsAbilities[cfgId - 1];
    }

    public List<CfgMotherShipComponent> getCfgMsComponents() {
        return cfgMsComponents;
    }

    public CfgMotherShipComponent getCfgMsComponent(int cfgId) {
        return cfgMsComponents[cfgId - 1];
    }

    public int getTrainZoneCount() {
        return trainZonesCount;
    }

    public void updateSection() {
        // Copies the pending section into the static currentSection. Chat is enabled only while in
        // the region.
        if (_newSection == currentSection) {
            return;
        }

        currentSection = _newSection;
    
        ChatController.instance.setChatStatus(currentSection == SectionEnum.REGION);
    }

    public void setBaseServerSeconds() {
        // Converts the server base time from milliseconds to seconds.
        baseServerSeconds = Server.instance.loadingData.baseServerMillis / 1000.0;
    }

    private void load() {
        if (userId == 0) {
            return;
        }

        setBaseServerSeconds();

        maintenanceLeft = Server.instance.loadingData.maintenanceLeft;
        socialStatus = Server.instance.loadingData.socialStatus;

        Region.instance.load();
        RegionController.instance.afterLoad();
        ChatController.instance.load(false);
        // loadingData is cleared here, so anything reading it, such as setBaseServerSeconds, must
        // run earlier in this method.
        Server.instance.loadingData = null;

        if (Server.instance.config.rubitsAccessed) {
            getIAPManager();
        }

        // A social status of 2 opens a warning instead of processing pending social actions.
        if (socialStatus == 2) {
            MiniModal.instance.openSocialWarning();
        }
        else {
            SocialManager.processPending();
        }
    }

    private void serverSave(bool onPause) {
        if (userId == 0) {
            return;
        }

        // A combat save happens only on quit, not on pause.
        if (!onPause && CombatManager.instance != null) {
            CombatManager.instance.save();
        }

        Server.send(ActionEnum.SAVE);
    }

    private void save() {
        if (userId == 0) {
            return;
        }

        Config config = Server.instance.config;
        // The config is written only when the chat controller reports a change.
        if (ChatController.instance.updateConfig(config)) {
            config.save();
        }
    }

    public static string getServerSeconds() {
        // Adds the time since startup to the base server time, truncates it to whole seconds and
        // returns it as a string.
        return "" + (long) (instance.baseServerSeconds + Time.realtimeSinceStartup);
    }

    public static string getServerSeconds(float secondsFromStart) {
        return "" + (long) (instance.baseServerSeconds + secondsFromStart);
    }

    public static bool isSmallScreen() {
        // A dpi of 0 means unknown and counts as not small. Otherwise the diagonal is in inches.
        // For example, 1080x1920 at 440 dpi is about 5.0, which is small.
        if (Screen.dpi == 0) {
            return false;
        }
        float screenSize = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;

        return screenSize < 6;
    }

    public static T getController<T>() {
        // Returns default(T), null for reference types, when no RegionController exists.
        return RegionController.instance == null ? default(T) : RegionController.instance.GetComponent<T>();
    }

    public void changeToRegion() {
        if (!combatLoader.isAvailable()) {
            return;
        }

        combatLoader.toRegion();
    }

    public void changeToCombat() {
        // The canAttack check comes first because initChangeToCombat saves, snapshots Region and
        // resets the section.
        if (Region.instance.canAttack() && initChangeToCombat()) {
            combatLoader.toCombat();
        }
    }

    public void changeToCombat(int reportId, int userId) {
        if (Region.instance.canAttack() && initChangeToCombat()) {
            combatLoader.toCombat(reportId, userId);
        }
    }

    public void changeToTrainZone(int trainZoneId) {
        // Train zones check maintenance but not Region.canAttack.
        if (!canAttackWithMaintenance(true)) {
            return;
        }

        if (initChangeToCombat()) {
            combatLoader.toTrainZone(trainZoneId);
        }
    }

    public void changeToDailyTarget() {
        if (!canAttackWithMaintenance(true)) {
            return;
        }

        if (Region.instance.canAttack() && initChangeToCombat()) {
            combatLoader.toDailyTarget();
        }
    }

    public void changeToCombatOwnRegion() {
        if (!canAttackWithMaintenance(true)) {
            return;
        }

        if (Region.instance.canAttack() && initChangeToCombat()) {
            combatLoader.toCombatOwnRegion();
        }
    }

    private bool initChangeToCombat() {
        // Nothing changes while the loader is busy. Otherwise it saves, loads combat configs once,
        // captures Region into combatData and clears the controller before the loader switches
        // scenes.
        if (!combatLoader.isAvailable()) {
            return false;
        }

        save();
        loadCombatCfgs();
        combatData = new CombatLoadingData(Region.instance);
        resetSection();
        return true;
    }

    public void searchNextTarget() {
        if (!combatLoader.isAvailable()) {
            return;
        }

        combatLoader.nextTarget();
    }

    public static float prop(PropertyEnum pEnum) {
        // InvariantCulture makes property values parse with a dot decimal separator on every
        // device locale.
        return float.Parse(instance.getCfgProperty(pEnum), CultureInfo.InvariantCulture);
    }

    public void loadCombatCfgs() {
        // A non-null cfgThruster marks the combat tables as loaded, so all three are read only
        // once.
        if (cfgThruster != null) {
            return;
        }

        cfgThruster = CfgThrusterDao.get();
        cfgShipFirePoint = CfgFirePointDao.getShips();
        cfgDefenseFirePoint = CfgFirePointDao.getDefenses();
    }

    public void setMaintenanceLeft(int secondsLeft) {
        maintenanceLeft = secondsLeft;
        if (RegionController.instance != null) {
            RegionController.instance.setMaintenanceStatus();
        }
    }

    public bool canAttackWithMaintenance(bool toRegion) {
        // Attacks are blocked while maintenance is 0 to 300 seconds away, and 300 seconds is the
        // five minutes named in the message. Negative values allow attacks.
        if (instance.maintenanceLeft >= 0 && instance.maintenanceLeft <= 300) {
            if (toRegion) {
                setSection(SectionEnum.REGION);
                NotificationManager.addError(Language.get("maintenance.attacks.disabled", "5"));
            }

            return false;
        }

        return true;
    }
    
    public SectionEnum getNewSection() {
        return _newSection;
    }

    public IAPManager getIAPManager() {
        // Created on first request, either from load when rubits are accessed or from any caller.
        if (iapManager == null) {
            iapManager = new IAPManager();
        }

        return iapManager;
    }

    public void stopMusic() {
        GetComponent<AudioSource>().Stop();
    }

    public void playMusic() {
        playMusic(defaultAudioClip);
    }
    
    public void playMusic(AudioClip audioClip) {
        if (Server.instance == null) {
            return;
        }

        if (Server.instance.config == null) {
            Debug.LogWarning("Game :: playMusic :: Server instance config is null");
            return;
        }

        if (audioClip == null) {
            Debug.LogWarning("Game :: playMusic :: audioClip provided is null");
            return;
        }

        if (!Server.instance.config.isMusicOn()) {
            return;
        }

        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource == null) {
            Debug.LogWarning("Game :: playMusic :: audioSource not found");
            return;
        }

        // If it's the same clip just ignore it
        if (audioSource.clip.name == audioClip.name) {
            if (!audioSource.isPlaying) {
                audioSource.Play();
            }

            return;
        }

        if (audioSource.isPlaying) {
            audioSource.Stop();
        }

        audioSource.clip = audioClip;
        
        audioSource.Play();
    }
}
