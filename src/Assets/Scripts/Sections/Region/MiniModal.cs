/*
 * Drives one shared modal panel that either offers to pay rubits for whatever blocks an action or
 * asks to confirm a cancellation. Each public open method fills a Properties object and usually
 * stores a pay action in onPayMethod, and the private open(Properties) shows and hides the panel
 * sections from it. onPay runs the stored action once; payMethod settles each blocking cause and
 * then runs the caller's continuation. Timed openings close themselves through waitToClose, which
 * ignores timers from earlier openings by comparing the _id counter.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MiniModal : MonoBehaviour {

    /// <summary>
    /// Set in Awake so other scripts can reach it before Start has looked up the child objects.
    /// </summary>
    public static MiniModal instance;

    public delegate void MiniModalDelegate();
    public GameObject goPanel;
    /// <summary>
    /// Pay action for the modal currently shown; onPay runs it and then clears it.
    /// </summary>
    public MiniModalDelegate onPayMethod;

    private Region region;
    private Transform tPrice;
    private GameObject goCancel,
                        goStore,
                        goPaySection,
                        goMainImage,
                        goPayActions;
    private Text txTitle,
                    txText,
                    txWarning,
                    txPayButton;
    private Button  bCancel,
                    bPay,
                    bGeneric;
    /// <summary>
    /// Incremented by each open, which lets waitToClose tell whether the modal it was started for
    /// is still the one shown.
    /// </summary>
    private int _id = 0;

    void Awake() {

        instance = this;
    }

    /// <summary>
    /// Child lookups use fixed paths under Box; if a path is missing, Find returns null and the
    /// following GetComponent call throws.
    /// </summary>
    void Start() {

        goPanel.SetActive(false);
        goPanel.transform.localPosition = Vector3.zero;

        region = Region.instance;

        Transform tBox = goPanel.transform.Find("Box");
        Transform tCancel = tBox.Find("CancelSection");
        Transform tPay = tBox.Find("PaySection");
        Transform tAction = tPay.Find("Actions");

        tPrice = tBox.Find("Price");
        txTitle = tBox.Find("Title").GetComponent<Text>();
        txText = tBox.Find("Text").GetComponent<Text>();

        goCancel = tCancel.gameObject;
        bCancel = tCancel.Find("Actions/Yes").GetComponent<Button>();

        goPaySection = tPay.gameObject;
        goMainImage = tPay.Find("MainImage").gameObject;
        txWarning = tPay.Find("WarningMessage").GetComponent<Text>();
        goPayActions = tAction.gameObject;
        goStore = tAction.Find("StoreButton").gameObject;
        bPay = tAction.Find("PayButton").GetComponent<Button>();
        txPayButton = tAction.Find("PayButton/Price").GetComponent<Text>();
        bGeneric = tAction.Find("Button").GetComponent<Button>();

        Text txTemp = tCancel.Find("Actions/Yes/Text").GetComponent<Text>();
        txTemp.text = Language.get("miniModal.button.yes");
        txTemp = tCancel.Find("Actions/No/Text").GetComponent<Text>();
        txTemp.text = Language.get("miniModal.button.no");
        txTemp = tAction.Find("StoreButton/Text").GetComponent<Text>();
        txTemp.text = Language.get("miniModal.button.store");
    }

    /// <summary>
    /// Returns false without showing anything when the response can't be settled with rubits. Each
    /// blocking cause appends to the localization key and adds its cost, in the order resources,
    /// robots, working, upgrading; a missing price while working gives
    /// "miniModal.pay.resources.working". When free storage can't hold the bought resources, a
    /// warning replaces the pay button, the price is zeroed and no new pay action is set.
    /// </summary>
    public bool open(Response response, MiniModalDelegate delegateMethod) {

        if (!response.isSolvedByRubits()) {
            return false;
        }

        string key = "miniModal.pay";
        bool isStorageFull = false;

        Properties prop = new Properties();

        if (response.price != null) {

            key += ".resources";
            prop.resources = getRemaining(response.price);

            if (region.getFreeStorage().contains(prop.resources)) {
                prop.rubitsPrice += Rubits.getPrice(prop.resources);
            } else {

                isStorageFull = true;
                prop.warningMessage = Language.get("miniModal.warning.noStorage");
                prop.withPayButton = false;
            }
        }

        if (response.robotsMissing) {

            key += ".robots";
            // The robots cost is the finish price of the next structure to finish.
            prop.rubitsPrice += region.getNextStructureToFinish().getFinishPrice();
        }

        if (response.isWorking) {

            key += ".working";
            prop.rubitsPrice += ((Building)response.structure).working.getFinishPrice();
        }

        if (response.isUpgrading) {

            key += ".upgrading";
            prop.rubitsPrice += response.structure.getFinishPrice();
        }

        if (isStorageFull) {
            prop.rubitsPrice = 0;
        } else {

            onPayMethod = delegate {
                payMethod(response, delegateMethod);
            };
        }

        prop.setKey(key);
        open(prop);
        return true;
    }

    /// <summary>
    /// The resource shortfall is recomputed here because stock can change while the modal is open,
    /// and it is bought only when it costs more than 0 rubits and canBuy allows it. Robots are
    /// freed by finishing the next structure only when none are available now. The structure is
    /// reselected when its level is not 0, and the modal closes before the continuation runs.
    /// </summary>
    public void payMethod(Response response, MiniModalDelegate delegateMethod) {
        
        if (response.price != null) {

            GameResources remaining = getRemaining(response.price);
            int rubits = Rubits.getPrice(remaining);
            string text = rubits + " on " + region.getAvailableRubits();

            if (rubits > 0 && region.canBuy(new GameResources(rubits), true)) {
                Server.send(ActionEnum.BUY_PRICE, remaining.metal, remaining.diamond, remaining.zion, text);
                region.addResources(remaining, true);
            }
        }

        if (response.robotsMissing && region.getAvailableRobots() == 0) {
            region.buyFinish(region.getNextStructureToFinish());
        }

        if (response.isWorking) {
            region.buyFinish(response.structure);
        }

        if (response.isUpgrading) {
            region.buyFinish(response.structure);
        }

        if (response.structure != null && response.structure.getLevel() != 0) {
            RegionController.instance.setStructureSelected(response.structure, true);
        }

        close();

        if (delegateMethod != null) {
            delegateMethod();
        }
    }

    /// <summary>
    /// Offers to finish the selected structure's upgrade, or the running work when the structure is
    /// exactly a Building; otherwise nothing opens. Upgrading takes precedence over working, and
    /// the modal closes itself after the time left, capped at 60 seconds.
    /// </summary>
    public void openFinish() {

        BaseStructure structure = RegionController.instance.getStructureSelected();

        Response response = new Response(structure);
        Properties prop = new Properties();

        IFinishable finishable;

        if (structure.isUpgrading()) {

            finishable = structure;
            response.isUpgrading = true;

        } else if (structure.GetType() == typeof(Building)
                    && ((Building)structure).isWorking()) {

            finishable = ((Building)structure).working;
            response.isWorking = true;

        } else {
            return;
        }

        prop.rubitsPrice = finishable.getFinishPrice();
        prop.setKey("miniModal.finish." + finishable.getMiniModalKey());

        onPayMethod = delegate {
            payMethod(response, null);
        };

        int seconds = Mathf.Min(60, finishable.getUpgradeLeft());

        open(prop);
        Game.instance.setSection(SectionEnum.MINI_MODAL);

        StartCoroutine(waitToClose(seconds));
    }

    /// <summary>
    /// Takes its price and time from the caller; no pay action is assigned here.
    /// </summary>
    public void openFleetFinish(int rubitsPrice, int timeLeft) {

        Properties prop = new Properties();
        prop.rubitsPrice = rubitsPrice;
        prop.setKey("miniModal.finish.fleet");

        open(prop);
        Game.instance.setSection(SectionEnum.MINI_MODAL);

        int seconds = Mathf.Min(60, timeLeft);

        StartCoroutine(waitToClose(seconds));
    }

    /// <summary>
    /// The text depends on whether the refund from getCancelResources(0) sums to zero, and the
    /// percentage is shown multiplied by 100, so 0.5 appears as "50".
    /// </summary>
    public void openCancel(ICancelable element) {

        Properties prop = new Properties();
        prop.paySection = false;
        prop.title = Language.get("miniModal.cancel." + element.getMiniModalKey() + ".title");

        GameResources resources = element.getCancelResources(0);

        if (resources.sum() == 0) {

            prop.text = Language.get("miniModal.cancel." + element.getMiniModalKey() + ".zeroText",
                                                element.getCfgName());

        } else {

            string percentage = (element.getCancelPercentage(0) * 100).ToString();

            prop.text = Language.get("miniModal.cancel." + element.getMiniModalKey() + ".text",
                                                element.getCfgName(),
                                                percentage);
            prop.resources = resources;
        }

        // Listeners are cleared first so that earlier cancel targets do not fire as well.
        bCancel.onClick.RemoveAllListeners();
        bCancel.onClick.AddListener(() => {

            // The time is read before closing and passed on to cancelUpgrade.
            float time = Time.realtimeSinceStartup;
            close();

            if (element.getStructure().getLevel() > 0) {
                RegionController.instance.setStructureSelected(element.getStructure(), true);
            }

            Game.instance.setSection(SectionEnum.REGION);

            element.cancelUpgrade(resources, time);
        });

        // Auto-closes 1 second before the upgrade would end, capped at 40 seconds.
        int seconds = Mathf.Min(40, element.getUpgradeLeft() - 1);

        open(prop);
        StartCoroutine(waitToClose(seconds));
    }

    /// <summary>
    /// Pay buys the shortfall and then runs buyPending. The generic button, labelled ignore, closes
    /// the modal, reselects the structure and runs clearPending, which is called without a null
    /// check.
    /// </summary>
    public void openHangarPending(Response response, MiniModalDelegate buyPending, MiniModalDelegate clearPending) {

        Properties prop = new Properties();
        prop.withGenericButton = true;
        prop.title = Language.get("miniModal.hangarPending.title");
        prop.text = Language.get("miniModal.hangarPending.text");
        prop.resources = getRemaining(response.price);
        prop.rubitsPrice = Rubits.getPrice(prop.resources);

        onPayMethod = delegate {
            payMethod(response, buyPending);
        };

        bGeneric.GetComponentInChildren<Text>().text = Language.get("miniModal.button.ignore");
        bGeneric.onClick.RemoveAllListeners();
        bGeneric.onClick.AddListener(() => {
            close();
            if (response.structure != null) {
                RegionController.instance.setStructureSelected(response.structure, true);
            }
            clearPending();
        });

        open(prop);
    }

    /// <summary>
    /// Only the generic connect button is shown; it starts social authentication and then closes
    /// the modal. The orange colour tags are passed into the localized text as format arguments.
    /// </summary>
    public void openSocialWarning() {

        Properties prop = new Properties();
        string platform = Language.get("social.GooglePlay");
        string os = Language.get("social.Android");

        prop.title = Language.get("miniModal.social.title", platform);
        prop.text = Language.get("miniModal.social.text", platform, os,
                                    "<color=#"+ColorUtility.ToHtmlStringRGB(UIColor.ORANGE)+">",
                                    "</color>");
        prop.withPayButton = false;
        prop.withStoreButton = false;
        prop.withGenericButton = true;

        bGeneric.GetComponentInChildren<Text>().text = Language.get("miniModal.social.button.connect");
        bGeneric.onClick.RemoveAllListeners();
        bGeneric.onClick.AddListener(() => {
            SocialManager.socialAuthentication(false);
            close();
        });

        open(prop);
    }

    /// <summary>
    /// Shows the main image and the store button but no pay button.
    /// </summary>
    public void openShop() {

        Properties prop = new Properties();
        prop.withMainImage = true;
        prop.setKey("miniModal.shop");
        prop.withPayButton = false;
        prop.withStoreButton = true;

        open(prop);
    }

    /// <summary>
    /// Negative rubits count as 0 before remaining is computed against the price.
    /// </summary>
    private GameResources getRemaining(GameResources price) {

        GameResources current = region.getResources();

        if (current.rubits < 0) {
            current.rubits = 0;
        }

        return current.remaining(price);
    }

    /// <summary>
    /// Captures _id at start, so if another open happens during the delay the ids differ and the
    /// newer modal stays open. Example: open sets id 1 and a timer starts, then a second open sets
    /// id 2; the first timer wakes, sees 2 and does nothing.
    /// </summary>
    private IEnumerator waitToClose(float delay) {

        int id = _id;
        yield return new WaitForSeconds(delay);

        if (_id == id && goPanel.activeSelf) {
            close();
        }
    }

    /// <summary>
    /// Resets the section only while MINI_MODAL is current, so closing from another section leaves
    /// that section alone.
    /// </summary>
    public void close() {

        goPanel.SetActive(false);

        if (Game.currentSection == SectionEnum.MINI_MODAL) {
            Game.instance.resetSection();
        }
    }

    /// <summary>
    /// Cleared after running, so a second press does nothing until another open sets a new action.
    /// </summary>
    public void onPay() {

        if (onPayMethod == null) {
            return;
        }

        onPayMethod();
        onPayMethod = null;
    }

    /// <summary>
    /// The pay button is refreshed only for a price above 0. The actions row is hidden when none of
    /// its buttons are shown, and non-pay mode shows the cancel section instead.
    /// </summary>
    private void open(Properties prop) {

        _id++;

        txTitle.text = prop.title;
        txText.text = prop.text;

        if (prop.resources == null) {
            tPrice.gameObject.SetActive(false);
        } else {

            PriceUtils pUtils = new PriceUtils(prop.resources);
            pUtils.setPrice(tPrice);
            tPrice.gameObject.SetActive(true);
        }

        if (prop.paySection) {

            if (prop.rubitsPrice > 0) {
                setPayButton(prop);
            }

            goPaySection.SetActive(true);
            goCancel.SetActive(false);

            if (prop.warningMessage != null) {

                txWarning.text = prop.warningMessage;
                txWarning.gameObject.SetActive(true);

            } else {
                txWarning.gameObject.SetActive(false);
            }

            goMainImage.SetActive(prop.withMainImage);
            bPay.transform.gameObject.SetActive(prop.withPayButton);
            goStore.SetActive(prop.withStoreButton);
            bGeneric.gameObject.SetActive(prop.withGenericButton);
            goPayActions.SetActive(prop.withPayButton || prop.withStoreButton || prop.withGenericButton);

        } else {

            goPaySection.SetActive(false);
            goCancel.SetActive(true);
        }

        goPanel.SetActive(true);
    }

    /// <summary>
    /// Shows the formatted price. When the player holds fewer rubits than the price, the button is
    /// greyed and disabled, a small no-rubits warning is added and the store button is shown.
    /// Returns the same object it changed.
    /// </summary>
    private Properties setPayButton(Properties prop) {

        txPayButton.text = NumberUtils.format(prop.rubitsPrice);

        prop.withPayButton = true;

        if (hasRubits(prop.rubitsPrice)) {

            bPay.GetComponent<Image>().material = null;
            bPay.enabled = true;

        } else {

            bPay.GetComponent<Image>().material = General.grayScale;
            bPay.enabled = false;

            prop.warningMessage = "<size=14>" +
                                    Language.get("miniModal.warning.noRubits") +
                                    "</size>";
            prop.withStoreButton = true;
        }

        return prop;
    }

    /// <summary>
    /// Closes this modal before opening the rubits screen.
    /// </summary>
    public void openRubitsSection() {
        close();
        RubitsController.instance.open();
    }

    private bool hasRubits(int rubits) {
        return region.getResources().rubits >= rubits;
    }

    /// <summary>
    /// Settings for one opening; by default the pay section and pay button are shown and the other
    /// extras are hidden.
    /// </summary>
    private class Properties {

        public string title;
        public string text;
        public GameResources resources;
        public string warningMessage;
        public int rubitsPrice;
        public bool paySection = true;
        public bool withPayButton = true;
        public bool withMainImage = false;
        public bool withStoreButton = false;
        public bool withGenericButton = false;

        public Properties() { }

        /// <summary>
        /// Loads the title and text from the key plus ".title" and ".text".
        /// </summary>
        public void setKey(string key) {

            title = Language.get(key + ".title");
            text = Language.get(key + ".text");
        }
    }
}
