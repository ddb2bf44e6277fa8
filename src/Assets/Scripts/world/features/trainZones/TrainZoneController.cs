/*
 * Drives the training zone modal: a horizontally scrolling map of numbered targets, a panel for
 * the selected target, a sliding PAP hint and a daily target box. init builds the targets once and
 * shows a loading state. The first open asks the server for status, and load then fills each
 * target's life and resources, unlocks targets in order and selects the last unlocked one. Later
 * opens reuse the loaded data. targetSelectedIndex and lastUnlockedIndex gate the attack button
 * and the hint, and run keeps the daily countdown ticking while that target has damage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class TrainZoneController : LazyModalBaseController {

    /// <summary>
    /// tTargets and trainZoneStatus are parallel lists: index i is zone i + 1.
    /// </summary>
    private List<Transform> tTargets = new List<Transform>();
    private List<TrainZoneStatus> trainZoneStatus = new List<TrainZoneStatus>();
    private Button bAttack;
    private GameObject goPAP;
    private Sprite sTarget, sTargetSelected;

    /// <summary>
    /// Highest target index that can be attacked; updateProgress sets it.
    /// </summary>
    private int lastUnlockedIndex;
    private int targetSelectedIndex = -1;
    /// <summary>
    /// Tracks whether the PAP hint is moved off to the side. refreshPAP and resetPAP keep this flag
    /// in step with its position.
    /// </summary>
    private bool isTipHidden = true;
    private bool isDailyTargetChanging;
    private bool loaded;

    private Transform tDailyTarget, tSelected;
    private UIAnimation selectedAnim, tipAnim;

    public override void open() {

        base.open();

        if(!canOpen) {
            return;
        }

        // Moves the hint back without animation, so refreshPAP starts from the hidden state.
        resetPAP();

        // Status is requested only once; later opens just reselect the last unlocked target.
        if(loaded) {
            onSelect(lastUnlockedIndex);
        } else {
            Server.send(ActionEnum.TRAIN_ZONE_STATUS);
        }
        updateTopWrapper();
        updateCurrentStatus();
        setFrameTopStatus(false);
    }

    override protected bool init () {

        section = SectionEnum.TRAIN_ZONE;
        setTitle("trainZone.title");

        tSelected = tPanel.Find("Bottom/Selected");
        tSelected.gameObject.SetActive(false);

        tSelected.Find("Resources/Title").GetComponent<Text>().text = Language.get("trainZone.target.availableResources");
        bAttack = tSelected.Find("Attack Button").GetComponent<Button>();
        bAttack.transform.Find("Text").GetComponent<Text>().text = Language.get("trainZone.button.attack");

        tPanel.Find("Bottom/General/Label").GetComponent<Text>().text = Language.get("trainZone.status.done");

        sTarget = Resources.Load<Sprite>("TrainZone/target");
        sTargetSelected = Resources.Load<Sprite>("TrainZone/target-selected");

        tDailyTarget = tPanel.Find("Top Wrapper/Daily Target");
        tDailyTarget.Find("Text Wrapper/Title").GetComponent<Text>().text = Language.get("trainZone.dailyTarget.title");
        Transform tOwnRegion = tPanel.Find("Top Wrapper/Own Region");
        tOwnRegion.Find("Title").GetComponent<Text>().text = Language.get("trainZone.ownRegionTarget.title", new string[] { Environment.NewLine });

        // PAP ------------------------------------------------------------------------------------
        goPAP = tPanel.Find("P@P").gameObject;
        goPAP.SetActive(true);

        // Slot positions for one 1280-wide page. Target i uses slot i % 8 on page i / 8.
        Vector2[] positions = new Vector2[] {
            new Vector2(123f, -160f),
            new Vector2(294f, -25f),
            new Vector2(541f, 6f),
            new Vector2(792f, 183f),
            new Vector2(848f, 5f),
            new Vector2(608f, -163f),
            new Vector2(1033f, -170f),
            new Vector2(1191f, -106f)
        };

        setLoadingStatus(true);

        Transform tList = tPanel.Find("ScrollView/List");

        GameObject prefab = Resources.Load("Prefabs/ZoneTarget") as GameObject;

        int positionsLength = positions.Length;
        int trainZoneCount = Game.instance.getTrainZoneCount();
        RectTransform rectList = tList.GetComponent<RectTransform>();
        // The width covers one page more than the number of full pages. For example, 20 zones give
        // 20 / 8 = 2, so 3 pages or 3840 units, and target 10 lands in slot 2 shifted by 1280, at
        // (1821, 6).
        rectList.sizeDelta = new Vector2((trainZoneCount / positionsLength + 1) * 1280, rectList.sizeDelta.y);
        for(int i = 0; i < trainZoneCount; i++) {
            GameObject item = Instantiate(prefab, tList);

            Transform tItem = item.transform;

            Vector2 position = (positions[i % positionsLength]) + new Vector2(1280 * (i / positionsLength), 0);
			tItem.name = "Target " + (i + 1);
            tItem.localPosition = position;
            tItem.localScale = Vector3.one;

            tTargets.Add(tItem);

            // Copied for the closure so each listener keeps its own index.
            int targetIndex = i;
            // Every target starts greyed out; updateProgress clears this for unlocked ones.
            tItem.Find("Button").GetComponent<Image>().material = General.grayScale;
            setListener(tItem.Find("Button"), delegate {
                onSelect(targetIndex);
            });
        }

        float multiplier = tPanel.parent.parent.GetComponent<RectTransform>().sizeDelta.y / 720;
        tPanel.Find("ScrollView/List/Background").localScale = new Vector3(1, multiplier, 1);

        setListener(bAttack.transform, onAttack);
        setListener(tDailyTarget.Find("Button"), onDailyAttack);
        setListener(tOwnRegion.Find("Button"), onOwnRegionAttack);
        setListener(goPAP.transform.Find("Head"), onPAPClick);

        return true;
    }

    /// <summary>
    /// Entries from index 2 on are one zone each, in the form "life@a@b@c@d" with four resource
    /// counts. The loaded guard stops a second reply from appending duplicates.
    /// </summary>
    public void load(string[] elements) {

        if(loaded) {
            return;
        }

        for(int i = 2; i < elements.Length; i++) {

            int index = 0;
            string[] elementsEntry = elements[i].Split('@');
            float life = float.Parse(elementsEntry[index++], CultureInfo.InvariantCulture);

            GameResources availableResources = new GameResources(int.Parse(elementsEntry[index++]), int.Parse(elementsEntry[index++]), int.Parse(elementsEntry[index++]), int.Parse(elementsEntry[index++]));
            trainZoneStatus.Add(new TrainZoneStatus(life, availableResources));
        }
        // Must come after the list is filled, since updateProgress indexes trainZoneStatus by
        // zone.
        updateProgress();
        setLoadingStatus(false);
    }

    /// <summary>
    /// Passing true shows the loading indicator and marks the data as not loaded.
    /// </summary>
    private void setLoadingStatus(bool status) {
        loaded = !status;
        tPanel.Find("ScrollView").gameObject.SetActive(loaded);
        tPanel.Find("Loading").gameObject.SetActive(status);
    }

    /// <summary>
    /// Each frame, refreshes the daily countdown only while updateDailyTarget last reported damage
    /// above zero.
    /// </summary>
    public override void run() {
        if(isDailyTargetChanging) {
            updateDailyTarget();
        }
    }

    #region common

    private void updateCurrentStatus() {
        setBar(tPanel.Find("Bottom/General/Text").GetComponent<Text>(), tPanel.Find("Bottom/General/Bar"));
    }

    /// <summary>
    /// Unlocks targets in order and stops at the first one whose damage is below 0.5, which becomes
    /// lastUnlockedIndex. So a target opens once the one before it reaches 50%. Example: damages
    /// 1.0, 0.6, 0.2, 0 light up targets 0 to 2 and select 2. If every target reaches 0.5, the last
    /// one is selected.
    /// </summary>
    private void updateProgress() {

        for(int i = 0; i < Game.instance.getTrainZoneCount(); i++) {

            TrainZoneStatus status =  trainZoneStatus[i];
            lastUnlockedIndex = i;
            Transform tItem = tTargets[i];

            Image image = tItem.Find("Button").GetComponent<Image>();
            image.material = null;

            float percentage = status == null ? 0f : status.getDamage();
            if(percentage > 0) {
                Transform tStatus = tItem.Find("Status");
                tStatus.GetComponent<Text>().text = (Mathf.RoundToInt(percentage * 100)) + "%";
                tStatus.gameObject.SetActive(true);
            }

            if(status.getDamage() < 0.5f) {
                break;
            }
        }
        onSelect(lastUnlockedIndex);
        updateIniScroll();
    }

    /// <summary>
    /// Scrolls the list so the last unlocked target sits at 60% of the panel width. It leaves the
    /// scroll alone when that would move past the start, and clamps so the list end never pulls in
    /// from the right. Example: width 1280 and target x 1821 give -1821 + 768 = -1053, which is
    /// inside the minimum of -(3840 - 1280) = -2560.
    /// </summary>
    private void updateIniScroll() {

        Transform tList = tPanel.Find("ScrollView/List");
        Transform tTarget = tTargets[lastUnlockedIndex];

        float width = tPanel.GetComponent<RectTransform>().rect.width;

        Vector3 endingPosition = tList.GetComponent<RectTransform>().anchoredPosition;
        endingPosition.x = -tTarget.localPosition.x + (width * 0.6f);

        if(endingPosition.x > 0) {
            return;
        }

        float minPosition = -(tList.GetComponent<RectTransform>().rect.width - width);
        if(endingPosition.x < minPosition) {
            endingPosition.x = minPosition;
        }
        tList.GetComponent<RectTransform>().anchoredPosition = endingPosition;
    }

    public override void close(bool closeToRegion) {

        if(tipAnim != null
            && tipAnim.isActive()) {
            tipAnim.finish(false);
        }

        setFrameTopStatus(true);
        base.close(closeToRegion);
    }

    #endregion

    #region statics

    /// <summary>
    /// Shows current / total. The fill width grows from 30 to 224 with that ratio, so 5 of 20 gives
    /// 30 + 194 × 0.25 = 78.5, and the fill is hidden when current is 0.
    /// </summary>
    public static void setBar(Text txTitle, Transform tBar) {

        int current = Region.instance.getCurrentTrainZone();
        int total = Game.instance.getTrainZoneCount();
        txTitle.text = current + " / " + total;

        if(current > 0) {
            float percentage = (float)current / total;
            tBar.Find("Fill").gameObject.SetActive(true);
            tBar.Find("Fill").GetComponent<RectTransform>().sizeDelta= new Vector2(30 + (194 * percentage), 18f);
        } else {
            tBar.Find("Fill").gameObject.SetActive(false);
        }
    }

    #endregion

    #region events

    /// <summary>
    /// Restores the previous target's plain sprite before marking the new one.
    /// </summary>
    private void onSelect(int targetIndex) {

        Transform tTarget = tTargets[targetIndex];
        if(targetSelectedIndex != -1) {
            setUnselected(tTargets[targetSelectedIndex]);
        }
        targetSelectedIndex = targetIndex;
        setSelected(tTarget);
    }

    private void setSelected(Transform tItem) {

        Image image = tItem.Find("Button").GetComponent<Image>();
        image.sprite = sTargetSelected;
        image.SetNativeSize();

        // Ends any running pulse so only the selected target animates.
        if(selectedAnim != null) {
            selectedAnim.finish();
        }
        selectedAnim = AnimationManager.addScaleUpDown(image.gameObject, 2f, 50, 0.75f);

        // Locked targets still show their resources, but hide the attack button and the hint.
        bool unlocked = targetSelectedIndex <= lastUnlockedIndex;

        TrainZoneStatus status = trainZoneStatus[targetSelectedIndex];
        tSelected.gameObject.SetActive(true);
        Transform tResources = tSelected.Find("Resources/Values");
        GameResources availableResources = status.getAvailableResources();
        tResources.Find("Metal").GetComponent<Text>().text = NumberUtils.format(availableResources.metal);
        tResources.Find("Diamond").GetComponent<Text>().text = NumberUtils.format(availableResources.diamond);
        tResources.Find("Zion").GetComponent<Text>().text = NumberUtils.format(availableResources.zion);
        tResources.Find("Zion").gameObject.SetActive(Region.instance.hasZion());

        refreshPAP(unlocked);
        bAttack.gameObject.SetActive(unlocked);
    }

    /// <summary>
    /// Handles three cases. If the hint is hidden and an unlocked target has a tip, it starts a
    /// move of -64 on x and opens the tooltip when the move ends. If the hint is shown and a tip
    /// exists, it reopens the tooltip for the new target unless the move is still running. If the
    /// hint is shown and there is nothing to show, it closes the tooltip and moves the hint back by
    /// 64.
    /// </summary>
    private void refreshPAP(bool unlocked) {

        bool showPAP = unlocked && getTip() != null;
        if(isTipHidden) {
            if(!showPAP) {
                return;
            }
            if(tipAnim != null
                && tipAnim.isActive()) {
                tipAnim.finish(false);
            }
            isTipHidden = false;
            tipAnim = AnimationManager.addMove(goPAP, 0.5f, new Vector2(-64f, 0f));
            tipAnim.setCallBack(onPAPClick);
        } else {
            if(showPAP) {
                if(tipAnim == null
                    || !tipAnim.isActive()) {
                    Tooltip.instance.clearPreviousInstance();
                    onPAPClick();
                }
                return;
            }
            Tooltip.instance.close();
            if(tipAnim != null
                && tipAnim.isActive()) {
                tipAnim.finish(false);
            }
            isTipHidden = true;
            tipAnim = AnimationManager.addMove(goPAP, 0.3f, new Vector2(64f, 0f));
        }
    }

    private void resetPAP() {
        if(isTipHidden) {
            return;
        }
        goPAP.transform.localPosition += new Vector3(64f, 0f);
        isTipHidden = true;
    }

    private void onPAPClick() {

        string tip = getTip();
        if(tip == null) {
            return;
        }
        // "{#0}" in the text marks a line break.
        Tooltip.instance.open(null, tip.Replace("{#0}", "\n"), goPAP.transform);
    }

    /// <summary>
    /// Keys are numbered by zone from 1, so index 0 reads "trainZone.z1.tip". A null result means
    /// there is no hint.
    /// </summary>
    private string getTip() {
        return Language.getWithNull("trainZone.z" + (targetSelectedIndex + 1) + ".tip");
    }

    private void setUnselected(Transform tItem) {

        Image image = tItem.Find("Button").GetComponent<Image>();
        image.sprite = sTarget;
        image.SetNativeSize();
    }

    private void onAttack() {

        // Blocks locked targets; the zone number passed on is 1-based.
        if(targetSelectedIndex > lastUnlockedIndex) {
            return;
        }
        Game.instance.changeToTrainZone(targetSelectedIndex + 1);
    }

    public void onDailyAttack() {

        // A fully damaged daily target can't be attacked.
        if(Region.instance.getDailyTargetDamage() < 1f) {
            Game.instance.changeToDailyTarget();
        }
    }

    private void onOwnRegionAttack() {
        Game.instance.changeToCombatOwnRegion();
    }

    #endregion

    #region daily

    private void updateTopWrapper() {

        // The top area, daily target included, appears only when the region can attack.
        bool show = Region.instance.canAttack();

        tPanel.Find("Top Wrapper").gameObject.SetActive(show);
        if(show) {
            updateDailyTarget();
        }
    }

    private void updateDailyTarget() {
        isDailyTargetChanging = updateDailyTarget(tDailyTarget);
    }

    /// <summary>
    /// Time left is the stored deadline minus the seconds since startup. Once it passes, 1440 × 60
    /// = 86400 seconds are added and damage counts as 0, so a deadline of 100 at time 130 gives
    /// -30, shown as 86370. The countdown shows only when there is damage, and the percent only
    /// between 0 and 1. At full damage the button is disabled and greyed. Returns whether damage is
    /// above zero, which run uses to keep updating.
    /// </summary>
    public static bool updateDailyTarget(Transform tDailyTarget) {

        Transform button = tDailyTarget.Find("Button");
        float percentage = Region.instance.getDailyTargetDamage();
        int timeLeft = Region.instance.getDailyTargetLeft() - (int)Time.realtimeSinceStartup;

        if(timeLeft <= 0) {
            timeLeft += 1440 * 60;
            percentage = 0f;
        }

        Transform txTime = tDailyTarget.Find("Text Wrapper/Time");
        if(percentage == 0f) {
            txTime.gameObject.SetActive(false);
        } else {
            txTime.gameObject.SetActive(true);
            txTime.GetComponent<Text>().text = NumberUtils.secondsToTime(timeLeft);
        }

        Transform damage = button.Find("Damage");
        if(percentage != 0f && percentage != 1f) {
            damage.gameObject.SetActive(true);
            damage.GetComponent<Text>().text = (Mathf.RoundToInt(percentage * 100)) + "%";
        } else {
            damage.gameObject.SetActive(false);
        }

        if(percentage < 1f) {
            button.GetComponent<Button>().enabled = true;
            General.setMaterialInChildren(button, null);
        } else {
            button.GetComponent<Button>().enabled = false;
            General.setMaterialInChildren(button, General.grayScale);
        }

        return percentage > 0f;
    }

    #endregion
}
