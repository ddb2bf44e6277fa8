/*
 * Runs the loading screen. Start clears leftover game state, scales the background to cover the
 * canvas and starts the LoadNewScene coroutine. That coroutine waits in turn for the server
 * connection, terms acceptance for new users, file downloads, authentication and game data, then
 * loads the next scene asynchronously. Progress builds up in loadingPercentage and is drawn
 * through setLoadingBar; RetrieveFiles borrows the bar for download progress and then restores it.
 * Failures replace the bar with a red status message and a retry or update button, and a
 * multi-account reply opens a toggle list whose save button re-sends authentication.
 */
using Zendalix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingController : MonoBehaviour {
    /// <summary>
    /// Static, so the log handler is attached only once per application run, even though each
    /// reload of this scene creates a new controller.
    /// </summary>
    private static Boolean firstTime = true;
    /// <summary>
    /// Non-null from the moment LoadSceneAsync starts; isSceneLoading reports this and restart
    /// clears it.
    /// </summary>
    private AsyncOperation async = null;

    /// <summary>
    /// Unix seconds at which the terms were accepted, 0 while not yet accepted. Being static, an
    /// acceptance carries over to later restarts, so the popup is not shown again in the same run.
    /// </summary>
    public static Int64 acceptSeconds = 0;
    public int minBarWidth = 20;
    public GameObject goAccountsWrapper;
    public GameObject goAccountDetails;
    public GameObject goTermsWrapper;
    public RectTransform rtBar;
    public RectTransform rtCanvas;
    public RectTransform rtBackground;
    public Text txHint;
    public Text txStatus;
    public Text txButton;
    private Transform tAccountsWrapper;
    private Transform tTermsWrapper;

    private Single flexibleWidth;
    private Single barHeight;

    private Single loadingPercentage = 0;
    /// <summary>
    /// langId of the hint currently loaded, -1 while none has been loaded.
    /// </summary>
    private Int32 lastHintLanguage = -1;
    
    private AccountDetails account;
    private Server server;
    private Coroutine loadCoroutine;
    private Coroutine downloadCoroutine;
    
    private void Start() {
        if (firstTime) {
            Application.logMessageReceived += ExceptionHandler.handleLog;
            firstTime = false;
        }

        if (Game.instance != null)
            Game.instance.forceDestroy();

        Game.restarting = false;
        AppNotificationManager.cancelAll();

        // Only the width above minBarWidth scales with progress. Example: parent width 420 and
        // minBarWidth 20 give 400, so 50% draws 20 + 0.5 * 400 = 220.
        flexibleWidth = rtBar.parent.GetComponent<RectTransform>().sizeDelta.x - minBarWidth;
        barHeight = rtBar.sizeDelta.y;

        GameObject exception = GameObject.Find("Common Scripts/Canvas/Exception");
        if (exception != null)
            exception.SetActive(false);
        
        Vector2 dimension = rtCanvas.sizeDelta;
        Vector2 dimensionBackground = rtBackground.sizeDelta;
        // Takes the larger of the two ratios so the background covers the whole canvas. Example:
        // canvas 1280x720 over background 1024x768 gives 1.25 and 0.9375, so 1.25 is used before
        // ceil(3) is applied.
        Single zoom = Mathf.Max(dimension.x / dimensionBackground.x, dimension.y / dimensionBackground.y).ceil(3);

        rtBackground.localScale = new Vector3(zoom, zoom);
        txHint.gameObject.SetActive(false);

        server = Server.instance;
        Language.load(server.config.getLanguageCode());
        
        loadCoroutine = StartCoroutine(LoadNewScene());
    }

    /// <summary>
    /// Puts the status text back to its loading style and hides the button, undoing showStatus,
    /// before starting a fresh load.
    /// </summary>
    public void restart() {
        stop();
        
        txStatus.fontSize = 28;
        txStatus.color = UIColor.WHITE;
        rtBar.parent.gameObject.SetActive(true);
        txButton.transform.parent.gameObject.SetActive(false);

        // Cleared so isSceneLoading reports false until the new load reaches LoadSceneAsync.
        async = null;
        loadCoroutine = StartCoroutine(LoadNewScene());
    }

    public Boolean isSceneLoading() {
        return async != null;
    }

    private void stop() {
        if (loadCoroutine != null) {
            StopCoroutine(loadCoroutine);
            loadCoroutine = null;
        }
        
        if (downloadCoroutine != null) {
            StopCoroutine(downloadCoroutine);
            downloadCoroutine = null;
        }

        if (tAccountsWrapper != null) {
            account = null;
            Destroy(tAccountsWrapper.gameObject);
        }
    }
    
    /// <summary>
    /// Stops loading and looks up text by the lower-cased status name, so VERSION_ERROR reads key
    /// loadingScreen.status.version_error, falling back to the "other" key. Only VERSION_ERROR gets
    /// the update button.
    /// </summary>
    public void showServerStatus() {
        stop();

        Server.STATUS status = server.getStatus();

        if (tAccountsWrapper != null) {
            account = null;
            Destroy(tAccountsWrapper.gameObject);
        }

        String languageString = Language.getWithNull("loadingScreen.status." + status.ToString().ToLower());
        if (languageString == null)
            languageString = Language.get("loadingScreen.status.other");
        
        showStatus(languageString, status == Server.STATUS.VERSION_ERROR);
    }

    /// <summary>
    /// Used by the loader's own failures in RetrieveFiles. It does not stop the coroutines, and it
    /// always shows the retry button.
    /// </summary>
    public void showStatus(Server.STATUS status) {
        String languageString = Language.getWithNull("loadingScreen.status." + status.ToString().ToLower());
        if (languageString == null)
            languageString = Language.get("loadingScreen.status.other");

        showStatus(languageString, false);
    }

    private void showStatus(String text, Boolean showUpdateButton) {
        txStatus.gameObject.SetActive(true);

        rtBar.parent.gameObject.SetActive(false);

        txStatus.fontSize = 20;
        txStatus.color = UIColor.FULL_RED;

        txButton.transform.parent.gameObject.SetActive(true);
        if (showUpdateButton)
            txButton.text = Language.get("loadingScreen.update.button");
        else
            txButton.text = Language.get("loadingScreen.retry.button");

        txStatus.text = text;
    }

    /// <summary>
    /// For a version error, opens the store or download page that matches the platform. Any other
    /// status restarts the game.
    /// </summary>
    public void onButtonClick() {
        if (server.getStatus() == Server.STATUS.VERSION_ERROR) {
            if (Application.platform == RuntimePlatform.Android) {
                if (ExceptionHandler.isFromStore()) {
                    Application.OpenURL("market://details?id=com.example.game");
                } else {
                    Application.OpenURL("http://www.game.example/apk");
                }
            } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_ID");
            } else {
                Application.OpenURL("http://www.game.example");
            }

            return;
        }

        Game.restart(3);
    }

    /// <summary>
    /// Resets the accumulated progress, so every load starts counting from zero.
    /// </summary>
    private void setIniStatus() {
        loadingPercentage = 0;
        txStatus.text = Language.getWithNull("loadingScreen.status.initial");
        txStatus.gameObject.SetActive(true);
    }

    private void setHint() {
        // A hint already loaded for the current language is only shown again, not fetched again.
        if (lastHintLanguage >= 0 && lastHintLanguage == server.config.langId) {
            txHint.gameObject.SetActive(true);
            return;
        }

        String hint = CfgHintDao.getForLoading(server.config.hqLevel);

        // When no hint is returned, the hint stays hidden and lastHintLanguage is left unchanged,
        // so the next call tries again.
        if (hint != null) {
            txHint.text = hint;
            txHint.gameObject.SetActive(true);
            lastHintLanguage = server.config.langId;
        }
    }

    /// <summary>
    /// percentage is a fraction from 0 to 1.
    /// </summary>
    private void setLoadingBar(Single percentage) {
        rtBar.sizeDelta = new Vector2(minBarWidth + percentage * flexibleWidth, barHeight);
    }

    private void addLoadingBar(Single percentageToAdd) {
        loadingPercentage += percentageToAdd;
        setLoadingBar(loadingPercentage);
    }

    private void showTerms() {
        // Prevents a second terms popup while one is already open.
        if (tTermsWrapper != null && tTermsWrapper.gameObject != null && tTermsWrapper.gameObject.activeSelf)
            return;

        tTermsWrapper = Instantiate(goTermsWrapper, rtCanvas, false).transform;

        Transform tBox = tTermsWrapper.Find("Box");

        tBox.Find("Title").GetComponent<Text>().text = Language.get("loadingScreen.disclaimer.title");
        tBox.Find("Actions/Button/Text").GetComponent<Text>().text = Language.get("loadingScreen.disclaimer.acceptButton");
        tBox.Find("Actions/Read More").GetComponent<Text>().text = Language.get("loadingScreen.disclaimer.termsLink");
        tBox.Find("Text").GetComponent<Text>().text = Language.get("loadingScreen.disclaimer.description");

        Button bt = tBox.Find("Actions/Button").GetComponent<Button>();
        bt.onClick.RemoveAllListeners();
        bt.onClick.AddListener(onAcceptClick);

        bt = tBox.Find("Actions/Read More").GetComponent<Button>();
        bt.onClick.RemoveAllListeners();
        bt.onClick.AddListener(onTermsClick);
    }

    private void onAcceptClick() {
        // Setting this ends the wait loop in LoadNewScene.
        acceptSeconds = NumberUtils.getUnixSeconds();

        Destroy(tTermsWrapper.gameObject);
        tTermsWrapper = null;
    }

    private void onTermsClick() {
        SettingsController.onTermsClick();
    }

    #region Multiple Accounts

    /// <summary>
    /// Each entry from index onward is one '@'-separated account, so the array is sized to the
    /// entries that remain. Example: 5 entries with index 2 give 3 accounts.
    /// </summary>
    public void showAccounts(String[] message, Int32 index) {
        AccountDetails[] details = new AccountDetails[message.Length - index];
        Int32 i = 0;

        for (; index < message.Length; index++) {
            details[i] = new AccountDetails(message[index].Split('@'));
            i++;
        }

        tAccountsWrapper = Instantiate(goAccountsWrapper, rtCanvas, false).transform;

        Transform tContents = tAccountsWrapper.Find("Box/ScrollView/Contents");
        ToggleGroup tg = tContents.parent.GetComponent<ToggleGroup>();

        // Removes placeholder children in reverse, so the indexes of the remaining children do not
        // shift while deleting.
        for (Int32 j = tContents.childCount - 1; j >= 0; j--) {
            Destroy(tContents.GetChild(j).gameObject);
        }

        tAccountsWrapper.Find("Box/Title").GetComponent<Text>().text = Language.get("loadingScreen.accounts.title");
        tAccountsWrapper.Find("Box/Text").GetComponent<Text>().text = Language.get("loadingScreen.accounts.text");
        tAccountsWrapper.Find("Box/Actions/Button/Text").GetComponent<Text>().text = Language.get("loadingScreen.accounts.save");

        Transform t;
        foreach (AccountDetails ac in details) {
            t = getAccountDetailsObject(tContents, tg, ac);
            t.Find("Name Wrapper/Name").GetComponent<Text>().text = ac.name == null ? "-" : ac.name;

            Transform tAlliance = t.Find("Name Wrapper/Alliance");
            if (ac.allianceName != null) {
                tAlliance.GetComponent<Text>().text = ac.allianceName;
                tAlliance.gameObject.SetActive(true);
            } else {
                tAlliance.gameObject.SetActive(false);
            }

            t.Find("HQ/Value").GetComponent<Text>().text = NumberUtils.format(ac.hqLevel);
            t.Find("XP/Value").GetComponent<Text>().text = NumberUtils.format(ac.xpLevel);
            t.Find("Medals/Value").GetComponent<Text>().text = NumberUtils.format(ac.medals);
        }

        // The extra row passes null details, so choosing it leaves account null and saving keeps
        // the current user.
        t = getAccountDetailsObject(tContents, tg, null);
        t.Find("Name Wrapper/Name").GetComponent<Text>().text = "NOVA CONTA";
        t.Find("Name Wrapper/Alliance").gameObject.SetActive(false);
        t.Find("HQ").gameObject.SetActive(false);
        t.Find("XP").gameObject.SetActive(false);
        t.Find("Medals").gameObject.SetActive(false);

        // Save stays disabled until a toggle is switched on.
        setAccountButtonStatus(false);
    }

    private Transform getAccountDetailsObject(Transform parent, ToggleGroup toggleGroup, AccountDetails details) {
        Transform t = Instantiate(goAccountDetails, parent, false).transform;
        Toggle tg = t.Find("Toggle").GetComponent<Toggle>();
        tg.group = toggleGroup;

        tg.onValueChanged.RemoveAllListeners();
        tg.onValueChanged.AddListener(delegate (Boolean value) {
            // Only reacts to a toggle turning on, because switching toggles in the group also
            // raises false for the one turned off.
            if (value)
                onAccountClick(details);
        });
        
        return t;
    }

    private void setAccountButtonStatus(Boolean active) {
        Transform tButton = tAccountsWrapper.Find("Box/Actions/Button");
        tButton.GetComponent<Button>().enabled = active;
        // The disabled button is drawn with a grayscale material.
        tButton.GetComponent<Image>().material = (active) ? null : Resources.Load<Material>("Utils/GrayScaleMaterial");

        if (active) {
            Button bt = tButton.GetComponent<Button>();
            // Clearing first keeps listeners from stacking when the selection changes more than
            // once.
            bt.onClick.RemoveAllListeners();
            bt.onClick.AddListener(() => { onAccountSaveClick(); });
        }
    }

    private void onAccountClick(AccountDetails details) {
        account = details;
        setAccountButtonStatus(true);
    }

    private void onAccountSaveClick() {
        // A null account (the extra row) keeps the stored user id. Otherwise the chosen id
        // replaces it and the existing hash is kept.
        if (account != null) {
            Config config = server.config;
            config.setUser(account.id, config.hash);
        }
        
        server.sendAuthentication();
        Destroy(tAccountsWrapper.gameObject);
        tAccountsWrapper = null;
    }

    #endregion

    #region Retrieve Files

    private void OnApplicationPause(Boolean pause) {
        // On resume, adds a retry when at most one is left: 0 becomes 1, 1 becomes 2, and 2 stays
        // 2.
        if (!pause && Server.retriesLeft <= 1) {
            Server.retriesLeft++;
        }
    }

    /// <summary>
    /// Shows download progress on the bar, then restores the previous text and the bar at
    /// loadingPercentage. On error it shows a status and stops early, and callers check
    /// CSVUtils.withError to stop as well.
    /// </summary>
    private IEnumerator RetrieveFiles() {
        String prevText = txStatus.text;
        setLoadingBar(0);

        txStatus.text = Language.get("loadingScreen.downloading");

        CSVUtils.init();

        downloadCoroutine = StartCoroutine(CSVUtils.download());
        
        // The loop ends only when percentage is exactly 1, or when an error is reported.
        while (CSVUtils.percentage != 1) {
            if (CSVUtils.withError) {
                if (CSVUtils.exception != null && ExceptionHandler.isDiskFull(CSVUtils.exception)) {
                    showStatus(Server.STATUS.DISK_FULL);
                } else {
                    showStatus(Server.STATUS.CONNECTION_ERROR);
                }

                yield break;
            }

            setLoadingBar(CSVUtils.percentage);
            yield return null;
        }

        txStatus.text = prevText;
        setLoadingBar(loadingPercentage);
    }
    #endregion

    #region Load Game

    private IEnumerator LoadNewScene() {
        Config config = server.config;

        setIniStatus();
        addLoadingBar(0.04f);
        
        while (!server.isConnected) { yield return null; }

        // A new user must accept the terms before social authentication starts.
        if (config.isNewUser()) {
            if (acceptSeconds == 0) {
                showTerms();

                while (acceptSeconds == 0) { yield return null; }
            }

            SocialManager.socialAuthentication(true);
        }

        // filesVersion is checked before authentication and again after it, and files are
        // downloaded at whichever point it is 0.
        if (config.filesVersion == 0) {
            yield return StartCoroutine(RetrieveFiles());

            if (CSVUtils.withError)
                yield break;
        }

        addLoadingBar(0.02f);
        setHint();
        addLoadingBar(0.02f);

        // The connection is checked again, since terms or downloads may have taken a while.
        while (!server.isConnected) { yield return null; }

        if (config.isNewUser()) {
            int seconds = 0;

            // A new user waits for storeData in one-second steps, for at most 45 of them, and then
            // authenticates with this controller passed in.
            while (Server.storeData == null && seconds < 45) {
                yield return new WaitForSeconds(1);

                seconds++;
            }

            server.sendAuthentication(this);
        } else {
            server.sendAuthentication();
        }

        addLoadingBar(0.07f);
        while (!Server.isAuthenticated) { yield return null; }

        addLoadingBar(0.05f);

        if (config.filesVersion == 0) {
            yield return StartCoroutine(RetrieveFiles());

            if (CSVUtils.withError)
                yield break;
        }

        // Scene 1 is the normal target. If UnderAttack.secondsLeft turns non-zero before the game
        // has loaded, the wait ends early and scene 3 is loaded instead.
        Int32 sceneId = 1;
        server.loadGame(false);

        while (!Server.isGameLoaded) {
            if (UnderAttack.secondsLeft != 0) {
                sceneId = 3;
                break;
            }

            yield return null;
        }

        addLoadingBar(0.3f);

        async = SceneManager.LoadSceneAsync(sceneId);
        // Without downloads the steps add up to 0.5, leaving 0.5 to fill. Unity holds
        // async.progress at 0.9 until activation, so adding 0.1 reaches 1. Example: progress 0.4
        // draws 0.5 + 0.5 * 0.5 = 0.75, and Mathf.Min caps the result at 1.
        Single remainingPercentage = 1 - loadingPercentage;

        while (!async.isDone) {
            setLoadingBar(Mathf.Min(1, loadingPercentage + remainingPercentage * (0.1f + async.progress)));
            yield return null;
        }
    }

    #endregion

    /// <summary>
    /// Parses id@name@alliance@hq@xp@medals. Int32.Parse throws on a non-numeric field, and fewer
    /// than six fields throw an index error. An empty name or alliance stays null, so the list
    /// shows "-" or hides the alliance.
    /// </summary>
    private class AccountDetails {
        public Int32 id;
        public String name;
        public String allianceName;
        public Int32 hqLevel;
        public Int32 xpLevel;
        public Int32 medals;

        public AccountDetails(String[] args) {
            Int32 i = 0;

            this.id = Int32.Parse(args[i++]);

            String name = args[i++];
            String allianceName = args[i++];

            this.hqLevel = Int32.Parse(args[i++]);
            this.xpLevel = Int32.Parse(args[i++]);
            this.medals = Int32.Parse(args[i++]);

            if (name != String.Empty)
                this.name = name;

            if (allianceName != String.Empty)
                this.allianceName = allianceName;
        }
    }
}
