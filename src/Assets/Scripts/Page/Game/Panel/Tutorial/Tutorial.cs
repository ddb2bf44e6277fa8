/*
 * Runs the in-game tutorial. A timed poll reads the region's state to work out which step of which
 * tutorial the player has reached. It then places a pointer arrow on the UI or terrain element to
 * touch next and opens an animated speech dialog that types out the step's localized text.
 * Progress is held as tutorialIndex and step, packed as 20 values per tutorial for the server;
 * setStep loads it, and the new value is sent when a step's text opens and when a tutorial
 * advances. Update alternates between typing text and checking progress. The isActive, isOpening,
 * isClosing and isReviewing flags, set and cleared across animation callbacks, keep check and hide
 * from acting mid-animation. The same dialog also hosts a one-off nickname form and a rating
 * prompt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Page.Game;

public class Tutorial : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, so other code reaches the tutorial through Tutorial.instance; a later
    /// Awake on another copy replaces it.
    /// </summary>
    public static Tutorial instance;

    /// <summary>
    /// Hidden in Awake and shown by init; the height of its parent sizes bigPos and the upward exit
    /// move of the nickname header.
    /// </summary>
    public Transform tPanel;
    public Transform tBuildButton;
    /// <summary>
    /// The arrow; setPointer reparents it under whatever it points at and parks it under this
    /// object while hidden.
    /// </summary>
    public Transform tPointer;
    /// <summary>
    /// Root for the string paths given to setPointer; tTerrain is the root for the building and
    /// defense paths on the map.
    /// </summary>
    public Transform tCanvas;
    public Transform tTerrain;
    public Transform tNickForm;

    /// <summary>
    /// Receives the typed text; txStepInfo shows the "current / total" counter built by
    /// setStepText.
    /// </summary>
    public Text txText;
    public Text txStepInfo;

    public GameObject goSmall;
    public GameObject goBig;
    public GameObject goLeftHand;
    public GameObject goRightHand;
    /// <summary>
    /// Switched on and off by runText while text types; checkUserName swaps it for the nickname
    /// display, and hideNick swaps it back.
    /// </summary>
    public GameObject goDisplayScreen;
    public CanvasGroup gWrapper;
    public CanvasGroup gContent;

    /// <summary>
    /// True while a dialog, the small-button opening or the nickname form owns the screen; check
    /// returns at once while it is set.
    /// </summary>
    public bool isActive;
    /// <summary>
    /// True from checkUserName until hideNick; it blocks onClick, hides the step counter and routes
    /// showBig and hideEnded to the nickname path.
    /// </summary>
    public bool isNickChange;
    /// <summary>
    /// One-shot flag read by resetComponents: when set, the wrapper keeps its alpha and raycast
    /// blocking for that one reset, so a dialog that follows the nickname form opens without the
    /// wrapper fading out and back in.
    /// </summary>
    public bool skipCloud;

    public RectTransform rtSmall;

    /// <summary>
    /// Computed in init; resetComponents places goBig at its negative, and showBig and hide both
    /// animate goBig with it.
    /// </summary>
    private Vector3 bigPos = Vector3.zero;
    /// <summary>
    /// Start poses for the two hands, restored by resetComponents before each opening; showContent
    /// and hide animate away from them.
    /// </summary>
    private Vector3 iniLeftPos = new Vector3(-128, -130);
    private Vector3 iniRightPos = new Vector3(128, -130);
    private Vector3 iniLeftRotation = new Vector3(0, 0, 30);
    private Vector3 iniRightRotation = new Vector3(0, 0, -30);

    public Object reviewPrefab;
    private float lastCall;
    private float lastCheckCall;
    /// <summary>
    /// Full text of the current step (or the nickname title); runText types it, hide can dump it at
    /// once, and onSmallClick shows it in a tooltip.
    /// </summary>
    private string targetText = string.Empty;
    private Region region;

    /// <summary>
    /// The localized pause word with one space on each side; isPauseNeeded compares the tail of the
    /// typed text against it.
    /// </summary>
    private string _pauseWord;

    /// <summary>
    /// True while runText types; Update then skips check, and a click in hide finishes the text
    /// instead of closing.
    /// </summary>
    private bool runTextAnim;
    /// <summary>
    /// isOpening is cleared by showEnded or smallEndMove and isClosing by hideEnded; while either
    /// is set, setText and hide refuse to start another animation.
    /// </summary>
    private bool isOpening;
    private bool isClosing;
    /// <summary>
    /// True while runText is inside a color span and keeps a temporary closing tag at the end of
    /// txText.
    /// </summary>
    private bool _colorOpened;
    /// <summary>
    /// Set when the rating prompt opens at the end of tutorial 2, step 7, so hide refuses to close
    /// the dialog until an answer is given.
    /// </summary>
    private bool isReviewing;

    /// <summary>
    /// Step counts per tutorial, including the last step, which only moves on to the next tutorial;
    /// getMaxSteps(true) subtracts the steps that are left out of the counter shown to the player.
    /// </summary>
    private int maxSteps1 = 13;
    private int maxSteps2 = 7;
    private int maxSteps3 = 4;

    /// <summary>
    /// _key is the index of the next character of targetText that runText types; _keyStatus counts
    /// the remaining pause ticks of 0.03 s before the next character.
    /// </summary>
    private int _key;
    private int _keyStatus;
    private int _pauseWordLength;

    /// <summary>
    /// Which tutorial is running (1 to 3; above 3 means finished) and its 1-based step;
    /// getServerStep packs both into one number.
    /// </summary>
    private int tutorialIndex = 1;
    private int step = 1;

    /// <summary>
    /// _goActive keeps this object's active state from when the nickname form opened, so hideNick
    /// can restore it; _initNeeded records that the form had to call init itself.
    /// </summary>
    private bool _goActive;
    private bool _initNeeded;

    /// <summary>
    /// Static, so it stays cleared for the rest of the process once the first check in the REGION
    /// section clears it; that first check loads the step text even if the step did not change.
    /// </summary>
    private static bool firstRun = true;

    private void Awake() {
        // The panel stays hidden until setStep or checkUserName calls init.
        instance = this;
        tPanel.gameObject.SetActive(false);
    }

    public void setStep(int serverStep) {
        // Unpacks the server value at 20 per tutorial: 25 gives ceil(1.25) = 2 and step 25 - 20 =
        // 5, while 20 gives tutorial 1, step 20.
        tutorialIndex = Mathf.CeilToInt(serverStep / 20f);
        step = serverStep - (20 * (tutorialIndex - 1));
        region = Region.instance;

        if (tutorialIndex <= 3) {
            // A player who is already past this tutorial (HQ above 2 for the first, HQ above 3 for
            // the second, mothership above 5 for the third) skips it; goToNextTutorial also
            // reports the new value to the server.
            if (jumpToNextTutorial()) {
                goToNextTutorial();
            }

            // Tested again because the jump may have moved the index to 4, and then no panel is
            // set up.
            if (tutorialIndex <= 3) {
                init();
            }
        }

        // Runs on every load, so a player without a nickname is asked for one even after all
        // tutorials are finished.
        checkUserName();
    }

    /// <summary>
    /// Only decides whether to skip by one tutorial; the index 0 and values above 3 fall through to
    /// false.
    /// </summary>
    private bool jumpToNextTutorial() {
        switch (tutorialIndex) {
            case 1:
                return region.getHQLevel() > 2;
            case 2:
                return region.getHQLevel() > 3;
            case 3:
                return getBuildingLevel(BuildingEnum.MOTHERSHIP) > 5;
        }
        return false;
    }

    private void init() {

        // Moved to the origin each time, so the panel always opens centered in its parent.
        tPanel.gameObject.SetActive(true);
        tPanel.localPosition = Vector3.zero;
        // Backdated by one second so that the first Update runs check at once instead of waiting
        // 0.1 s.
        lastCall = Time.realtimeSinceStartup - 1;
        lastCheckCall = lastCall;
        // Half the parent height plus 200; for a parent 1080 units tall this is (0, 740), which
        // clears the top edge.
        bigPos = new Vector3(0, tPanel.parent.GetComponent<RectTransform>().sizeDelta.y / 2 + 200);
        resetComponents();
        gContent.transform.Find("Footer").GetComponent<Text>().text = Language.get("tutorial.footer");
        // If the localized word were "so", _pauseWord would be " so " with a length of 4.
        _pauseWord = " " + Language.get("tutorial.pauseWord") + " ";
        _pauseWordLength = _pauseWord.Length;
        Button b = goSmall.GetComponentInChildren<Button>();
        // Tapping the small button shows the current targetText in a tooltip through onSmallClick.
        b.onClick.AddListener(() => {
            onSmallClick();
        });

        // firstRun is already cleared, so check has run before and this is a later setStep: the
        // small button slides back in with the step text ready for its tooltip, except at step 1
        // of tutorials 2 and 3, which have no text.
        if (firstRun == false) {
            if ((tutorialIndex == 2 || tutorialIndex == 3) && step == 1) {
                return;
            }

            setTargetText();
            goSmall.SetActive(true);
            rtSmall.anchoredPosition = new Vector3(0, rtSmall.anchoredPosition.y);
            AnimationManager.addMove(goSmall, 1, 0.3f, new Vector3(-64, 0));
        }
    }

    public int getServerStep() {
        // Inverse of setStep: tutorial 2, step 5 gives 5 + 20 = 25.
        return step + (20 * (tutorialIndex - 1));
    }

    /// <summary>
    /// Uses real time, so timeScale does not slow it down; typing runs every 0.03 s and progress
    /// checks every 0.1 s, and never both in the same frame.
    /// </summary>
    void Update() {
        if (runTextAnim) {
            float dif = Time.realtimeSinceStartup - lastCall;
            if (dif >= 0.03f) {
                lastCall = Time.realtimeSinceStartup;
                runText();
            }
        } else {
            float dif2 = Time.realtimeSinceStartup - lastCheckCall;
            if (dif2 >= 0.1f) {
                lastCheckCall = Time.realtimeSinceStartup;
                check();
            }
        }
    }

    public bool slideToTop(bool isBuildingSide) {
        // Public query; true only at tutorial 2, step 2 when the caller passes false.
        return (!isBuildingSide && (tutorialIndex == 2 && step == 2));
    }

    /// <summary>
    /// Types one character per call, or spends one pause tick instead while _keyStatus is above
    /// zero.
    /// </summary>
    void runText() {
        if (_keyStatus == 0) {
            // End of text: the display screen stays on and typing stops.
            if (_key >= targetText.Length) {
                goDisplayScreen.SetActive(true);
                runTextAnim = false;

                // The last text of tutorial 2 ends with the rating prompt; isReviewing keeps hide
                // from closing the dialog meanwhile.
                if (tutorialIndex == 2 && step == 7) {
                    isReviewing = true;
                    showReview(1);
                }
                return;
            }
            // Post-increment, so _key already points past this character for the checks below.
            string currentLetter = targetText.Substring(_key++, 1);

            // Inside a color span the previous call appended a temporary "</color>" of 8
            // characters. If this character starts the real closing tag, its other 7 characters
            // "/color>" are skipped, the temporary closer stays as the real one, and the next
            // character is typed in the same call; otherwise the temporary closer is cut off
            // before the new character is added.
            if (_colorOpened) {
                if (currentLetter == "<" && isColor(false)) {
                    _colorOpened = false;
                    _key += 7;
                    runText();
                    return;
                } else {
                    txText.text = txText.text.Substring(0, txText.text.Length - 8);
                }
            }

            txText.text += currentLetter;

            // Pause lengths in ticks of 0.03 s: a comma holds 6 ticks (about 0.18 s), a sentence
            // end 20 (about 0.6 s), and the space after the pause word 4.
            if (currentLetter == ",") {
                _keyStatus += 6;
            } else if ((currentLetter == "." || currentLetter == "!" || currentLetter == "?") && isNextLetterDif(currentLetter)) {
                _keyStatus += 20;
            } else if (currentLetter == " " && isPauseNeeded()) {
                _keyStatus += 4;
            } else if (currentLetter == "<" && isColor(true)) {
                _colorOpened = true;
                txText.text += targetText.Substring(_key, 14);
                _key += 14;
            }

            // Closes the open span after every character, so txText is always valid rich text
            // mid-type.
            if (_colorOpened) {
                txText.text += "</color>";
            }

            // While no pause is pending, the display screen goes off when _key is 4, 8, 12 and so
            // on, and back on otherwise, which gives a flicker while typing.
            if ((_key % 4 == 0) && (_keyStatus == 0)) {
                goDisplayScreen.SetActive(false);
            } else {
                goDisplayScreen.SetActive(true);
            }
        } else if (_keyStatus > 0) {
            _keyStatus--;
        }
    }

    private bool isNextLetterDif(string letter) {
        // True when the text has ended or the next character differs from the given one.
        return !(_key < targetText.Length && targetText.Substring(_key, 1) == letter);
    }

    private bool isColor(bool start) {
        // _key already points past the "<", so this compares the six characters that follow it.
        if (start) {
            return targetText.Substring(_key, 6) == "color=";
        } else {
            return targetText.Substring(_key, 6) == "/color";
        }
    }

    private bool isPauseNeeded() {
        // Too few characters typed to hold the pause word.
        if (_pauseWordLength > _key) {
            return false;
        }
        // _key points past the space just typed, so this compares the last _pauseWordLength typed
        // characters: with " so " (length 4) and "go so " typed, _key is 6 and characters 2 to 5
        // are " so ".
        return (targetText.Substring(_key - _pauseWordLength, _pauseWordLength) == _pauseWord);
    }

    private void check() {
        // An open dialog or nickname form halts progress tracking until hideEnded clears isActive.
        if (isActive) {
            return;
        }
        // While the player moves structures, the pointer is hidden.
        if (RegionController.instance.movingMode) {
            setPointer(null);
            return;
        }
        
        // Computed before the nickname check; checkStep may deactivate this object for step 1 of
        // tutorials 2 and 3.
        int newStep = getCurrentStep();
        bool loadText = false;

        if (Game.currentSection == SectionEnum.REGION) {
            // Can open the nickname form, which sets isActive.
            checkUserName();

            if (isActive) {
                return;
            }
        }

        // A change seen outside REGION only hides the pointer and is not stored, so the same
        // change is found again once the player is back in the region.
        if (newStep != step || firstRun) {
            if (Game.currentSection != SectionEnum.REGION) {
                tPointer.gameObject.SetActive(false);
                return;
            }
            firstRun = false;

            step = newStep;
            loadText = true;
        }

        // In tutorial 1 a new step opens its text first; the pointer is placed by a later check
        // after the dialog closes.
        if (tutorialIndex == 1) {
            if (loadText) {
                setText();
                return;
            }

            // Each case places the pointer for the section on screen; cases that do nothing leave
            // it where it was.
            switch (step) {
                case 1:
                    if (inSection(SectionEnum.REGION)) {
                        setPointerOnConstruction();
                    } else if (inSection(SectionEnum.CONSTRUCTION_CARDS)) {
                        setPointerOnBuildingCard(BuildingEnum.MOTHERSHIP);
                    }
                    break;
                case 2:
                    if (inSection(SectionEnum.REGION)) {
                        setPointerOnRingPay(BuildingEnum.MOTHERSHIP);
                    }
                    break;
                case 3:
                    pointerForTrainZone(1);
                    break;
                case 4:
                    if (inSection(SectionEnum.REGION)) {
                        // The second metal and diamond mines; the first of each type is skipped by
                        // getSecondBuilding.
                        Building metalMine = getSecondBuilding(BuildingEnum.MINE_METAL);
                        Building diamondMine = getSecondBuilding(BuildingEnum.MINE_DIAMOND);

                        // Nothing placed yet leads to the build button; a mine placed at level 0
                        // leads to its finish ring, but only while that exact building is
                        // selected; when one mine still has to be placed, the build button is
                        // shown again.
                        if (metalMine == null && diamondMine == null) {
                            setPointerOnConstruction();
                        } else if (metalMine != null && metalMine.getLevel() == 0) {
                            setPointerOnRingPay(metalMine);
                        } else if (diamondMine != null && diamondMine.getLevel() == 0) {
                            setPointerOnRingPay(diamondMine);
                        } else if (metalMine == null || diamondMine == null) {
                            setPointerOnConstruction();
                        }
                    } else if (inSection(SectionEnum.CONSTRUCTION_CARDS)) {
                        // The card list points at whichever of the two second mines is still
                        // missing, metal first.
                        if (getSecondBuilding(BuildingEnum.MINE_METAL) == null) {
                            setPointerOnBuildingCard(BuildingEnum.MINE_METAL);
                        } else if (getSecondBuilding(BuildingEnum.MINE_DIAMOND) == null) {
                            setPointerOnBuildingCard(BuildingEnum.MINE_DIAMOND);
                        }
                    }
                    break;
                case 5:
                    if (inSection(SectionEnum.REGION)) {
                        Building metalStorage = getBuilding(BuildingEnum.STORAGE_METAL);
                        Building diamondStorage = getBuilding(BuildingEnum.STORAGE_DIAMOND);

                        // Same order as the mines, for the first metal and diamond storages.
                        if (metalStorage == null && diamondStorage == null) {
                            setPointerOnConstruction();
                        } else if (metalStorage != null && metalStorage.getLevel() == 0) {
                            setPointerOnRingPay(metalStorage);
                        } else if (diamondStorage != null && diamondStorage.getLevel() == 0) {
                            setPointerOnRingPay(diamondStorage);
                        } else if (metalStorage == null || diamondStorage == null) {
                            setPointerOnConstruction();
                        }
                    } else if (inSection(SectionEnum.CONSTRUCTION_CARDS)) {
                        if (getBuilding(BuildingEnum.STORAGE_METAL) == null) {
                            setPointerOnBuildingCard(BuildingEnum.STORAGE_METAL);
                        } else if (getBuilding(BuildingEnum.STORAGE_DIAMOND) == null) {
                            setPointerOnBuildingCard(BuildingEnum.STORAGE_DIAMOND);
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 6:
                    // Step 6 has two parts: upgrade the mothership to level 2 first, then clear
                    // train zone 2.
                    if (getBuildingLevel(BuildingEnum.MOTHERSHIP) < 2) {
                        if (inSection(SectionEnum.REGION)) {
                            if (isBuildingSelected(BuildingEnum.MOTHERSHIP)) {
                                // A busy mothership gets the finish ring; an idle one gets the
                                // upgrade ring.
                                if (getBuilding(BuildingEnum.MOTHERSHIP).isWorking() || getBuilding(BuildingEnum.MOTHERSHIP).isUpgrading()) {
                                    setPointerOnRingPay();
                                } else {
                                    setPointerOnRingUpgrade();
                                }
                            } else {
                                setPointerOnBuilding(BuildingEnum.MOTHERSHIP);
                            }
                        } else if (inSection(SectionEnum.BUILDING_DETAILS) && !getBuilding(BuildingEnum.MOTHERSHIP).isUpgrading()) {
                            BuildingController c = RegionController.instance.GetComponent<BuildingController>();
                            if (c.getCfgBuilding().getId() == (int)BuildingEnum.MOTHERSHIP) {
                                setPointerOnBuildingUpgrade();
                            }
                        } else {
                            setPointer(null);
                        }
                    } else {
                        pointerForTrainZone(2);
                    }
                    break;
                case 7:
                    if (inSection(SectionEnum.REGION)) {
                        if (isBuildingSelected(BuildingEnum.HEADQUARTERS)) {
                            if (getBuilding(BuildingEnum.HEADQUARTERS).isUpgrading()) {
                                setPointerOnRingPay();
                            } else {
                                setPointerOnRingUpgrade();
                            }
                        } else {
                            setPointerOnBuilding(BuildingEnum.HEADQUARTERS);
                        }
                    } else if (inSection(SectionEnum.BUILDING_DETAILS) && !getBuilding(BuildingEnum.HEADQUARTERS).isUpgrading()) {
                        BuildingController c = RegionController.instance.GetComponent<BuildingController>();
                        if (c.getCfgBuilding().getId() == (int)BuildingEnum.HEADQUARTERS) {
                            setPointerOnBuildingUpgrade();
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 8:
                    if (inSection(SectionEnum.REGION)) {
                        // Step 8 stays current only while checkStep(8) fails, and that needs this
                        // debris to exist, so getDebris does not return null here.
                        Debris debris = getDebris();

                        // Selected debris gets the finish ring while it is being removed, and the
                        // remove ring otherwise.
                        if (isDebrisSelected(debris.getItemId())) {
                            if (debris.isUpgrading()) {
                                setPointerOnRingPay();
                            } else {
                                setPointerOnRingRemove();
                            }
                        } else if (!debris.isUpgrading()) {
                            setPointerOnDebris(debris);
                        } else {
                            setPointer(null);
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 9:
                    if (inSection(SectionEnum.REGION)) {
                        Building unitStorage = getBuilding(BuildingEnum.UNITS_STORAGE);

                        // The units storage comes first, then the hangar; a structure placed at
                        // level 0 gets the finish ring only while it is selected.
                        if (unitStorage == null) {
                            setPointerOnConstruction();
                        } else if (unitStorage.getLevel() == 0) {
                            if (isBuildingSelected(unitStorage)) {
                                setPointerOnRingPay();
                            } else {
                                setPointer(null);
                            }
                        } else {
                            Building hangar = getBuilding(BuildingEnum.HANGAR_1);
                            if (hangar == null) {
                                setPointerOnConstruction();
                            } else if (hangar.getLevel() == 0) {
                                if (isBuildingSelected(hangar)) {
                                    setPointerOnRingPay();
                                } else {
                                    setPointer(null);
                                }
                            } else {
                                setPointer(null);
                            }
                        }
                    } else if (inSection(SectionEnum.CONSTRUCTION_CARDS)) {
                        if (getBuilding(BuildingEnum.UNITS_STORAGE) == null) {
                            setPointerOnBuildingCard(BuildingEnum.UNITS_STORAGE);
                        } else if (getBuilding(BuildingEnum.HANGAR_1) == null) {
                            setPointerOnBuildingCard(BuildingEnum.HANGAR_1);
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 10:
                case 11:
                    // Matches the three hunters that checkStep requires to pass step 11.
                    int requiredHunters = 3;
                    if (region.getShipQuantity((int)ShipEnum.HUNTER) < requiredHunters) {
                        if (inSection(SectionEnum.REGION)) {
                            if (isBuildingSelected(BuildingEnum.HANGAR_1)) {
                                setPointerOnRingEnter();
                            } else {
                                setPointerOnBuilding(BuildingEnum.HANGAR_1);
                            }
                        } else if (inSection(SectionEnum.HANGAR)) {
                            // Counted again here because hunters queued in this hangar also count:
                            // 1 owned plus 2 queued makes 3, and the pointer moves to the button
                            // in the "Doing" area.
                            int huntersQuantity = region.getShipQuantity((int)ShipEnum.HUNTER);
                            if (huntersQuantity < requiredHunters) {
                                HangarController controller = RegionController.instance.GetComponent<HangarController>();
                                Hangar hangar = controller.getHangar();

                                // Only the first hangar's panel gets a pointer; other hangars
                                // leave the pointer as it was.
                                if (hangar != null && hangar.getBuilding().getCfgId() == (int)BuildingEnum.HANGAR_1) {
                                    huntersQuantity += region.getShipsInConstruction((int)ShipEnum.HUNTER, (int)BuildingEnum.HANGAR_1);

                                    if (huntersQuantity >= requiredHunters) {
                                        setPointer("Loaded Panels/HangarPanel/Title/Doing/Button", new Vector3(0, -130), 270);
                                    } else if (hangar.getPendingList().Count > 0) {
                                        setPointer("Loaded Panels/HangarPanel/Bottom", new Vector3(-240, 151), 32);
                                    } else {
                                        setPointer("Loaded Panels/HangarPanel/Hangar/Slot 1", new Vector3(-155, 218), 140);
                                    }
                                }
                            }
                        }
                    } else if (step == 10) {
                        pointerForTrainZone(3);
                    }
                    break;
                case 12:
                    if (inSection(SectionEnum.REGION)) {
                        if (isBuildingSelected(BuildingEnum.ROBOTS_BASE)) {
                            if (getBuilding(BuildingEnum.ROBOTS_BASE).isUpgrading()) {
                                setPointerOnRingPay();
                            } else {
                                setPointerOnRingUpgrade();
                            }
                        } else {
                            setPointerOnBuilding(BuildingEnum.ROBOTS_BASE);
                        }
                    } else if (inSection(SectionEnum.BUILDING_DETAILS) && !getBuilding(BuildingEnum.ROBOTS_BASE).isUpgrading()) {
                        BuildingController c = RegionController.instance.GetComponent<BuildingController>();
                        if (c.getCfgBuilding().getId() == (int)BuildingEnum.ROBOTS_BASE) {
                            setPointerOnBuildingUpgrade();
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 13:
                    // Last step of tutorial 1; goToNextTutorial reports the new value to the
                    // server.
                    goToNextTutorial();
                    setPointer(null);
                    break;
            }
        } else if (tutorialIndex == 2) {
            // Step 1 of tutorial 2 has no text; its check only gates the start.
            if (loadText && step > 1) {
                setText();
                return;
            }

            switch (step) {
                case 1:
                    break;
                case 2:
                    if (inSection(SectionEnum.REGION)) {
                        // On the building side of the map the defense pointer is hidden.
                        if (RegionController.instance.isBuildingSide) {
                            setPointer(null);
                        } else if (isDefenseSelected(DefenseEnum.GENERATOR)) {
                            if (getDefense(DefenseEnum.GENERATOR).isUpgrading()) {
                                setPointerOnRingPay();
                            } else {
                                setPointerOnRingUpgrade();
                            }
                        } else if (!getDefense(DefenseEnum.GENERATOR).isUpgrading()) {
                            setPointerOnDefense(DefenseEnum.GENERATOR);
                        }
                    } else if (inSection(SectionEnum.DEFENSE_DETAILS) && !getDefense(DefenseEnum.GENERATOR).isUpgrading()) {
                        DefenseController c = RegionController.instance.GetComponent<DefenseController>();
                        if (c.getCfgDefense().getId() == (int)DefenseEnum.GENERATOR) {
                            setPointerOnDefenseUpgrade();
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 3:
                    if (inSection(SectionEnum.REGION)) {
                        if (RegionController.instance.isBuildingSide) {
                            setPointer(null);
                        } else if (getDefense(DefenseEnum.NYX) == null) {
                            setPointerOnConstruction();
                        } else if (isDefenseSelected(DefenseEnum.NYX)) {
                            setPointerOnRingPay();
                        } else {
                            setPointer(null);
                        }
                    } else if (inSection(SectionEnum.CONSTRUCTION_CARDS)) {
                        if (getDefense(DefenseEnum.NYX) == null) {
                            setPointerOnDefenseCard(DefenseEnum.NYX);
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 4:
                    if (inSection(SectionEnum.REGION)) {
                        if (RegionController.instance.isBuildingSide) {
                            setPointer(null);
                        } else if (!RegionController.instance.movingMode) {
                            setPointerOnDefense(DefenseEnum.NYX);
                        } else {
                            setPointer(null);
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 5:
                    if (inSection(SectionEnum.REGION)) {
                        if (RegionController.instance.isBuildingSide) {
                            setPointer(null);
                        } else if (isDefenseSelected(DefenseEnum.NYX)) {
                            setPointerOnRingShield();
                        } else {
                            setPointerOnDefense(DefenseEnum.NYX);
                        }
                    } else if (inSection(SectionEnum.DEFENSE_SHIELD_DETAILS)) {
                        // Points at the shield upgrade only while no shield is bought and the
                        // shield panel shows the NYX.
                        if (getDefense(DefenseEnum.NYX).getShieldLevel() == 0 && Game.getController<ShieldController>().getCfgDefense().getId() == (int)DefenseEnum.NYX) {
                            setPointerOnShieldUpgrade();
                        } else {
                            setPointer(null);
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 6:
                    if (inSection(SectionEnum.REGION)) {
                        // Leads through the experience frame, then the profile's campaign entry,
                        // then the campaign panel.
                        setPointer("FrameTop/Experience", new Vector3(130, -125), 315);
                    } else if (inSection(SectionEnum.PROFILE)) {
                        setPointer("Loaded Panels/ProfilePanel/ScrollView/Contents/Header/Wrapper/Right/Top/Campaign", new Vector3(-128, -128), 222);
                    } else if (inSection(SectionEnum.CAMPAIGN)) {
                        setPointer("Loaded Panels/CampaignPanel/ScrollView/Group/crobot/Left", new Vector3(-103, 20), 180);
                    } else {
                        setPointer(null);
                    }
                    break;
                case 7:
                    // Last step of tutorial 2 after the rating prompt; moves on to tutorial 3.
                    goToNextTutorial();
                    break;
            }
        } else if (tutorialIndex == 3) {
            if (loadText) {
                // Tutorial 3 opens text only at step 2, and at step 4 while the laser is still
                // unbought; other step changes update only the pointer.
                if (step == 2 || (step == 4 && getComponentLevel(MotherShipComponentEnum.LASER) == 0)) {
                    setText();
                    return;
                }
            }

            switch (step) {
                case 1:
                    break;
                case 2:
                    if (inSection(SectionEnum.REGION)) {
                        if (isBuildingSelected(BuildingEnum.MOTHERSHIP)) {
                            setPointerOnRingEnter();
                        } else {
                            setPointerOnBuilding(BuildingEnum.MOTHERSHIP);
                        }
                    } else {
                        // Outside the region, step 2 uses step 3's mothership-panel logic.
                        goto case 3;
                    }
                    break;
                case 3:
                    if (inSection(SectionEnum.MOTHERSHIP)) {
                        MotherShipController c = RegionController.instance.GetComponent<MotherShipController>();
                        CfgMotherShipComponent laserCfg = Game.instance.getCfgMsComponent((int)MotherShipComponentEnum.LASER);

                        // Once the laser is the selected component, the pointer moves to its
                        // price, otherwise to the laser's dot on the mothership.
                        if (c.getComponentSelectedId() == laserCfg.getId()) {
                            setPointer("Loaded Panels/MotherShipPanel/Right/Panel/Details/Upgrade/Price", new Vector3(-155, 154), 130);
                            // Moves the local step from 2 to 3 without a text or server message.
                            if (step == 2) step++;
                        } else {
                            setPointer("Loaded Panels/MotherShipPanel/MotherShip/Dots/" + laserCfg.getCode(), new Vector3(-80, -69), 230);
                        }
                    } else {
                        setPointer(null);
                    }
                    break;
                case 4:
                    goToNextTutorial();
                    setPointer(null);
                    break;
            }
        } else {
            // Index above 3 means all tutorials are done: the final value is reported and the
            // object deactivates, which stops Update.
            Server.send(ActionEnum.TUTORIAL, getServerStep());
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Looks for the debris with item id 202 and returns null when the region holds none.
    /// </summary>
    private Debris getDebris() {
        List<Debris> debris = region.getDebris();

        foreach (Debris d in debris) {
            if (d.getItemId() == 202) {
                return d;
            }
        }
        return null;
    }

    public bool showMovingMode() {
        // True once this object is inactive, which happens when all tutorials are done or a step-1
        // gate fails.
        return !this.gameObject.activeSelf;
    }

    private void pointerForTrainZone(int trainId) {
        // In the region a busy mothership is pointed at first (or its finish ring when selected);
        // otherwise the attack button. The fleet and train zone panels get their own buttons.
        if (inSection(SectionEnum.REGION)) {
            if (getBuilding(BuildingEnum.MOTHERSHIP).isWorking() || getBuilding(BuildingEnum.MOTHERSHIP).isUpgrading()) {
                if (isBuildingSelected(BuildingEnum.MOTHERSHIP)) {
                    setPointerOnRingPay();
                } else {
                    setPointerOnBuilding(BuildingEnum.MOTHERSHIP);
                }
            } else {
                setPointer("Frame/RightBottom/AttackButton", new Vector3(-223, 223), 135);
            }
        } else if (inSection(SectionEnum.FLEET)) {
            setPointer("Loaded Panels/FleetPanel/Bottom/Train Zone/Button", new Vector3(-204, 115), 126);
        } else if (inSection(SectionEnum.TRAIN_ZONE)) {
            setPointer(transform.parent.Find("Loaded Panels/TrainZonePanel/Bottom/Selected/Attack Button"), new Vector3(-120, 140), 90);
        }
    }

    /// <summary>
    /// Matches any building of this config type.
    /// </summary>
    private bool isBuildingSelected (BuildingEnum bEnum) {
        Building selected = RegionController.instance.getBuildingSelected();

        if (selected != null && selected.getCfgId() == (int)bEnum) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Matches one building instance by item id, which tells the second mine or storage apart from
    /// the first of the same type.
    /// </summary>
    private bool isBuildingSelected(Building building) {
        Building selected = RegionController.instance.getBuildingSelected();

        if (selected != null && selected.getItemId() == building.getItemId()) {
            return true;
        }
        return false;
    }

    private bool isDebrisSelected(int itemId) {
        Debris selected = RegionController.instance.getDebrisSelected();

        if (selected != null && selected.getItemId() == itemId) {
            return true;
        }
        return false;
    }

    private bool isDefenseSelected(DefenseEnum dEnum) {
        Defense selected = RegionController.instance.getDefenseSelected();

        if (selected != null && selected.getCfgId() == (int)dEnum) {
            return true;
        }
        return false;
    }

    private void setPointerOnBuilding(BuildingEnum bEnum) {
        // The terrain path is built from the config code of the building.
        string path = "Buildings/" + Game.instance.getCfgBuilding((int)bEnum).getCode() + "/AxisAdjustment/Canvas";

        Vector3 position;
        // Each building gets the same 11 degree tilt; only the robots base has its own offset.
        int degrees = 11;
        switch (bEnum) {
            case BuildingEnum.ROBOTS_BASE:
                position = new Vector3(160, -25);
                break;
            default:
                position = new Vector3(174, -5);
                break;
        }

        // Transform.Find gives null when the path is missing, and setPointer then hides the
        // pointer.
        setPointer(tTerrain.Find(path), position, degrees);
    }

    /// <summary>
    /// The generator and the other defenses use different offsets and angles.
    /// </summary>
    private void setPointerOnDefense(DefenseEnum dEnum) {
        string path = "Defenses/" + Game.instance.getCfgDefense((int)dEnum).getCode() + "/AxisAdjustment/Canvas";

        if (dEnum == DefenseEnum.GENERATOR) {
            setPointer(tTerrain.Find(path), new Vector3(169, -56), 0);
        } else {
            setPointer(tTerrain.Find(path), new Vector3(144, 3), 20);
        }
    }

    private void setPointerOnDebris(Debris debris) {
        setPointer(debris.transform.Find("AxisAdjustment/Canvas"), new Vector3(140, -36), 11);
    }

    /// <summary>
    /// When the building is not selected, the pointer is left unchanged, not hidden.
    /// </summary>
    private void setPointerOnRingPay(BuildingEnum bEnum) {
        if (isBuildingSelected(bEnum)) {
            setPointerOnRing("Finish");
        }
    }

    private void setPointerOnRingPay() {
        setPointerOnRing("Finish");
    }

    private void setPointerOnRingEnter() {
        setPointerOnRing("Enter");
    }

    private void setPointerOnRingPay(Building building) {
        if (isBuildingSelected(building)) {
            setPointerOnRing("Finish");
        }
    }

    private void setPointerOnRingUpgrade() {
        setPointerOnRing("Upgrade");
    }

    private void setPointerOnRingRemove() {
        setPointerOnRing("Remove");
    }

    private void setPointerOnRingShield() {
        setPointerOnRing("Shield");
    }

    private void setPointerOnRing(string button) {
        // Every ring button uses the same offset and a 45 degree angle.
        setPointer("BuildingRingPanel/Buttons/" + button, new Vector3(133, 216), 45);
    }

    private void setPointerOnBuildingCard(BuildingEnum bEnum) {
        // The card is found by the config code under the building cards list.
        setPointer("Loaded Panels/BuildingCardsPanel/ScrollView/Contents/" + 
            Game.instance.getCfgBuilding((int)bEnum).getCode(), new Vector3(150, 510), 90);
    }

    private void setPointerOnDefenseCard(DefenseEnum dEnum) {
        setPointer("Loaded Panels/BuildingCardsPanel/ScrollView/Contents/" + 
            Game.instance.getCfgDefense((int)dEnum).getCode(), new Vector3(150, 510), 90);
    }

    private void setPointerOnConstruction() {
        setPointer("Frame/LeftBottom/BuildButton", new Vector3(190, 190), 45);
    }

    private void setPointerOnBuildingUpgrade() {
        setPointerOnDetailsUpgrade("Loaded Panels/BuildingDetailsPanel", new Vector3(-218, 113));
    }

    private void setPointerOnDefenseUpgrade() {
        setPointerOnDetailsUpgrade("Loaded Panels/DefenseDetailsPanel", new Vector3(-218, 125));
    }

    private void setPointerOnShieldUpgrade() {
        setPointerOnDetailsUpgrade("Loaded Panels/ShieldDetailsPanel", new Vector3(-218, 125));
    }

    private void setPointerOnDetailsUpgrade(string panel, Vector3 position) {
        // The three details panels share the layout "Actions/Upgrade" and the same angle.
        setPointer(panel + "/Actions/Upgrade", position, 140);
    }

    private void setPointer(Transform parent) {
        setPointer(parent, Vector3.zero, 0);
    }

    /// <summary>
    /// Shows the arrow under the given parent at a local offset and z rotation; null hides it.
    /// </summary>
    private void setPointer(Transform parent, Vector3 position, int zDegrees) {
        if (parent == null) {
            // Parked under this object while hidden, so it does not stay attached to a target.
            tPointer.gameObject.SetActive(false);
            tPointer.SetParent(this.transform);
            return;
        }

        if (!tPointer.gameObject.activeSelf) {
            tPointer.gameObject.SetActive(true);
        }

        // Reparented only when the parent changes; SetParent keeps world scale by changing
        // localScale, so it is reset to one to scale with the new parent.
        if (tPointer.parent != parent) {
            tPointer.SetParent(parent);
            tPointer.localScale = Vector3.one;
        }
        // Position and angle are set again on each call, so a repeated check keeps the arrow in
        // place.
        tPointer.localPosition = position;
        tPointer.localEulerAngles = new Vector3(0, 0, zDegrees);
    }

    private void setPointer(string path, Vector3 position, int zDegrees) {
        // Paths are relative to tCanvas; a missing path hides the pointer.
        setPointer(tCanvas.Find(path), position, zDegrees);
    }

    private bool inSection(SectionEnum sectionEnum) {
        return Game.currentSection == sectionEnum;
    }

    /// <summary>
    /// Moves to step 1 of the next tutorial and sends the new server value.
    /// </summary>
    private void goToNextTutorial() {
        tutorialIndex++;
        step = 1;

        int cStep = getCurrentStep();
        // When every step of the new tutorial already passes, step jumps to the last one, whose
        // check case advances again: in tutorial 2, with all checks passing, cStep is 7 and step
        // becomes 7.
        if (cStep == getMaxSteps(false)) {
            step = cStep;
        }
        Server.send(ActionEnum.TUTORIAL, getServerStep());
    }

    /// <summary>
    /// Starting at the stored step, moves forward while checkStep passes; checks never go backwards
    /// from the stored step.
    /// </summary>
    private int getCurrentStep() {
        int newStep = step;
        while (checkStep(tutorialIndex, newStep)) {
            newStep++;
        }
        // In tutorial 1, landing on step 2 while step 1 fails (a stored step 2 but no mothership
        // building) falls back to step 1.
        if (tutorialIndex == 1 && newStep == 2 && !checkStep(tutorialIndex, newStep - 1)) {
            return newStep - 1;
        }

        return newStep;
    }

    private int getMaxSteps(bool toPlayer) {
        // The counter hides 3 steps in tutorial 1 (13 shown as 10), 2 in tutorial 2 (7 shown as 5)
        // and 3 in tutorial 3 (4 shown as 1); any other index gives 0.
        if (tutorialIndex == 1) {
            return maxSteps1 - (toPlayer ? 3 : 0);
        }
        else if (tutorialIndex == 2) {
            return maxSteps2 - (toPlayer ? 2 : 0);
        } else if (tutorialIndex == 3) {
            return maxSteps3 - (toPlayer ? 3 : 0);
        }
        return 0;
    }

    /// <summary>
    /// Returns whether a step's goal is already met; steps without a case return false, which stops
    /// getCurrentStep there.
    /// </summary>
    private bool checkStep(int tutorialIndex, int step) {
        if (this.tutorialIndex == 1) {
            switch (step) {
                case 1:
                    // Checks for a building assigned to the mothership.
                    return region.getMotherShip().getBuilding() != null;
                case 2:
                    return region.getBuildingLevel((int)BuildingEnum.MOTHERSHIP) > 0;
                case 3:
                    return region.getCurrentTrainZone() > 0;
                case 4:
                    return getSecondBuildingLevel(BuildingEnum.MINE_METAL) > 0 &&
                        getSecondBuildingLevel(BuildingEnum.MINE_DIAMOND) > 0;
                case 5:
                    return region.getBuildingLevel((int)BuildingEnum.STORAGE_METAL) > 0 &&
                        region.getBuildingLevel((int)BuildingEnum.STORAGE_DIAMOND) > 0;
                case 6:
                    return region.getBuildingLevel((int)BuildingEnum.MOTHERSHIP) > 1 &&
                        region.getCurrentTrainZone() > 1;
                case 7:
                    return region.getBuildingLevel((int)BuildingEnum.HEADQUARTERS) > 1;
                case 8:
                    // Passes when the fixed debris is gone or the units storage already exists.
                    return getDebris() == null || region.getBuildingLevel((int)BuildingEnum.UNITS_STORAGE) > 0;
                case 9:
                    return region.getBuildingLevel((int)BuildingEnum.UNITS_STORAGE) > 0 &&
                        region.getBuildingLevel((int)BuildingEnum.HANGAR_1) > 0;
                case 10:
                    return region.getCurrentTrainZone() > 2;
                case 11:
                    return region.getShipQuantity((int)ShipEnum.HUNTER) >= 3;
                case 12:
                    return region.getBuildingLevel((int)BuildingEnum.ROBOTS_BASE) > 1;
            }
        } else if (this.tutorialIndex == 2) {
            switch (step) {
                case 1:
                    // Gate for tutorial 2: while the HQ is level 2 or lower, the object is
                    // deactivated and Update stops until refresh turns it back on.
                    bool passed = region.getBuildingLevel((int)BuildingEnum.HEADQUARTERS) > 2;
                    if (!passed) {
                        gameObject.SetActive(false);
                    }
                    return passed;
                case 2:
                    return region.getDefenseLevel((int)DefenseEnum.GENERATOR) > 1;
                case 3:
                    return region.getDefenseLevel((int)DefenseEnum.NYX) > 0;
                case 4:
                    // A NYX on tile (0, 0) counts as not yet placed.
                    return region.getDefense((int) DefenseEnum.NYX).getTilePos() != Vector2.zero;
                case 5:
                    // Any NYX with a shield above level 0 passes.
                    foreach (Defense defense in region.getDefenses()) {
                        if (defense.getCfgId() == (int)DefenseEnum.NYX) {
                            if (defense.getShieldLevel() > 0) {
                                return true;
                            }
                        }
                    }
                    return false;
                case 6:
                    // Below robots base level 2 the campaign step passes without a check.
                    return (region.getBuildingLevel((int)BuildingEnum.ROBOTS_BASE) >= 2 ? campaignCollected() : true);
            }
        } else if (this.tutorialIndex == 3) {
            switch (step) {
                case 1:
                    // Gate for tutorial 3: the mothership must be level 5 or higher, or the object
                    // deactivates like the tutorial 2 gate.
                    bool passed = region.getBuildingLevel((int)BuildingEnum.MOTHERSHIP) >= 5;
                    if (!passed) {
                        gameObject.SetActive(false);
                    }

                    if (passed) {
                        MotherShip motherShip = region.getMotherShip();

                        // An available mothership also needs resources for the level 1 laser
                        // price; an unavailable one passes on level alone.
                        if (motherShip.isAvailable()) {
                            CfgMotherShipComponent laser = Game.instance.getCfgMsComponent((int)MotherShipComponentEnum.LASER);
                            passed = region.getResources().contains(laser.getPrice(1));
                        }
                    }
                    return passed;
                case 2:
                    return getComponentLevel(MotherShipComponentEnum.LASER) > 0 ||
                        region.getMotherShip().isWorking();
                case 3:
                    // Step 3 holds only while the mothership panel is open and no laser is bought.
                    return !inSection(SectionEnum.MOTHERSHIP) || getComponentLevel(MotherShipComponentEnum.LASER) > 0;
            }
        }
        return false;
    }

    public void refresh() {
        // Public; reactivates the object at step 1 of tutorials 2 and 3, so the gate in checkStep
        // is tested again.
        if (tutorialIndex == 2 || tutorialIndex == 3) {
            if (step == 1) {
                gameObject.SetActive(true);
            }
        }
    }

    private bool campaignCollected() {
        // True once any campaign has moved past its first step; false for none.
        foreach (Campaign campaign in region.getCampaigns()) {
            if (campaign.getCurrentStep() > 1) {
                return true;
            }
        }
        return false;
    }

    private Building getBuilding(BuildingEnum bEnum) {
        return region.getBuilding((int)bEnum);
    }

    private Defense getDefense(DefenseEnum dEnum) {
        return region.getDefense((int)dEnum);
    }

    private int getBuildingLevel(BuildingEnum bEnum) {
        return region.getBuildingLevel((int)bEnum);
    }

    private int getComponentLevel(MotherShipComponentEnum cEnum) {
        return region.getMotherShip().getComponentLevel((int)cEnum);
    }

    private Building getSecondBuilding(BuildingEnum bEnum) {
        // Returns the second building of the type in list order; null when fewer than two exist.
        bool first = false;
        List<Building> buildings = region.getBuildings();

        foreach (Building building in buildings) {
            if (building.getCfgId() == (int)bEnum) {
                if (first) {
                    return building;
                } else {
                    first = true;
                }
            }
        }
        return null;
    }

    private int getSecondBuildingLevel(BuildingEnum bEnum) {
        // 0 when the second building does not exist yet.
        Building building = getSecondBuilding(bEnum);

        if (building != null) {
            return building.getLevel();
        }
        return 0;
    }

    private void setText() {
        // Guard so that only one opening runs at a time.
        if (isActive || isOpening) {
            return;
        }

        isActive = true;
        isOpening = true;
        // The pointer hides while the dialog is open, and the current server step is reported as
        // the text opens.
        setPointer(null);
        Server.send(ActionEnum.TUTORIAL, getServerStep());
        Tooltip.instance.close();
        setTargetText();

        // Tutorial 1, steps 2 and 3, use the small button with a tooltip instead of the big
        // dialog; smallEndMove opens the tooltip and clears the flags.
        if (tutorialIndex == 1 && (step == 2 || step == 3)) {
            Tooltip.instance.clearPreviousInstance();

            if (goSmall.activeSelf) {
                smallEndMove();
            } else {
                goSmall.SetActive(true);
                rtSmall.anchoredPosition = new Vector3(0, rtSmall.anchoredPosition.y);
                AnimationManager.addMove(goSmall, 1, 0.5f, new Vector3(-64, 0)).setCallBack(smallEndMove);
            }
        } else {
            show();
            setStepText();
        }
    }

    private void showReview(int screen) {
        // Screen 1 is the first question, 2 the "Enjoying" reply, 3 the "Not Enjoying" reply; any
        // other value closes the prompt.
        if (screen == 1) {
            Transform t = initReview();

            Transform q = t.Find("First");
            q.gameObject.SetActive(true);
            Button btYes = q.Find("Actions/Yes").GetComponent<Button>();
            Button btNo = q.Find("Actions/No").GetComponent<Button>();

            // Starts 230 below and slides up by 230.
            q.localPosition = new Vector2(q.localPosition.x, q.localPosition.y - 230);
            // Listeners are added only when the slide ends, so taps during the animation do
            // nothing.
            AnimationManager.addMove(q.gameObject, 0.5f, new Vector3(0, 230)).setCallBack(() => {
                btYes.onClick.AddListener(() => {
                    showReview(2, btYes, btNo);
                });
                btNo.onClick.AddListener(() => {
                    showReview(3, btYes, btNo);
                });
            });
            // The footer stays hidden while the prompt is open; screen 0 shows it again.
            gContent.transform.Find("Footer").gameObject.SetActive(false);
        } else if (screen == 2) {
            Transform r = gContent.transform.Find("Review");

            Transform q = r.Find("Enjoying");
            q.gameObject.SetActive(true);
            Button btYes = q.Find("Actions/Yes").GetComponent<Button>();
            Button btNo = q.Find("Actions/No").GetComponent<Button>();

            q.localPosition = new Vector2(q.localPosition.x, q.localPosition.y - 230);
            AnimationManager.addMove(q.gameObject, 0.3f, new Vector3(0, 230)).setCallBack(() => {
               btYes.onClick.AddListener(() => {
                    // Opens the store page and closes the prompt; the other buttons only close it.
                    Application.OpenURL("market://details?id=com.example.app");
                    showReview(0, btYes, btNo);
                });
                btNo.onClick.AddListener(() => {
                    showReview(0, btYes, btNo);
                });
            });
        } else if (screen == 3) {
            Transform r = gContent.transform.Find("Review");

            Transform q = r.Find("Not Enjoying");
            q.gameObject.SetActive(true);
            Button btYes = q.Find("Actions/Yes").GetComponent<Button>();
            Button btNo = q.Find("Actions/No").GetComponent<Button>();

            q.localPosition = new Vector2(q.localPosition.x, q.localPosition.y - 230);
            AnimationManager.addMove(q.gameObject, 0.3f, new Vector3(0, 230)).setCallBack(() => {
                btYes.onClick.AddListener(() => {
                    Application.OpenURL("http://www.app.example/feedback");
                    showReview(0, btYes, btNo);
                });
                btNo.onClick.AddListener(() => {
                    showReview(0, btYes, btNo);
                });
            });
        } else {
            // Closing: isReviewing is cleared before hide, so hide's guard lets the dialog close.
            gContent.transform.Find("Footer").gameObject.SetActive(true);
            isReviewing = false;
            Destroy(gContent.transform.Find("Review").gameObject);
            hide();
        }
    }

    private Transform initReview() {
        // Built under gContent and named "Review" so the later screens and the close branch can
        // find it.
        GameObject g = Instantiate(reviewPrefab, gContent.transform, false) as GameObject;
        g.name = "Review";
        g.SetActive(true);

        string googlePlay = Language.get("review.googlePlay");

        Transform t = g.transform;
        t.Find("First/Text").GetComponent<Text>().text = Language.get("review.askIfEnjoying.question");
        t.Find("First/Actions/Yes/Text").GetComponent<Text>().text = Language.get("review.askIfEnjoying.yes");
        t.Find("First/Actions/No/Text").GetComponent<Text>().text = Language.get("review.askIfEnjoying.no");

        // The store name from "review.googlePlay" is passed as an argument to the review question.
        t.Find("Enjoying/Text").GetComponent<Text>().text = Language.get("review.askForReview.question", new [] {googlePlay});
        t.Find("Enjoying/Actions/Yes/Text").GetComponent<Text>().text = Language.get("review.askForReview.yes");
        t.Find("Enjoying/Actions/No/Text").GetComponent<Text>().text = Language.get("review.askForReview.no");

        t.Find("Not Enjoying/Text").GetComponent<Text>().text = Language.get("review.askForFeedback.question");
        t.Find("Not Enjoying/Actions/Yes/Text").GetComponent<Text>().text = Language.get("review.askForFeedback.yes");
        t.Find("Not Enjoying/Actions/No/Text").GetComponent<Text>().text = Language.get("review.askForFeedback.no");
        return t;
    }

    // Needed by lambda functions
    private void showReview(int screen, Button btYes, Button btNo) {
        // Both buttons are disabled first, so another tap cannot open a second screen.
        btYes.enabled = false;
        btNo.enabled = false;
        showReview(screen);
    }

    private void setTargetText() {
        // Key such as "tutorial.t1.s4", with three arguments: a newline, an opening color tag and
        // "</color>"; runText depends on this exact tag shape.
        targetText = Language.get("tutorial.t" + tutorialIndex + ".s" + step, 
            new [] { 
                System.Environment.NewLine,
                "<color=#59D5E1>",
                "</color>"
            });
    }

    private void setStepText() {
        // The counter is hidden on a tutorial's final step and during the nickname form.
        if (getCurrentStep() == getMaxSteps(false) || isNickChange) {
            txStepInfo.gameObject.SetActive(false);
        } else {
            int currentStep = step;

            // Tutorial 1 subtracts 2 after step 1, so step 3 shows "1 / 10" and step 12 "10 / 10";
            // tutorials 2 and 3 subtract 1, so tutorial 2, step 2, shows "1 / 5".
            if (tutorialIndex == 1 && currentStep > 1) {
                currentStep -= 2;
            } else if (tutorialIndex == 2 || tutorialIndex == 3) {
                currentStep--;
            }

            txStepInfo.text = currentStep + " / " + getMaxSteps(true);
            txStepInfo.gameObject.SetActive(true);
        }
    }

    private void smallEndMove() {
        // The tooltip opens only in the region; the flags are cleared either way so check resumes.
        if (Game.currentSection == SectionEnum.REGION) {
            onSmallClick();
        }
        isActive = false;
        isOpening = false;
    }

    private void resetComponents() {
        // skipCloud is consumed here, so it applies to one reset only.
        if (skipCloud) {
            skipCloud = false;
        } else {
            gWrapper.alpha = 0;
            gWrapper.blocksRaycasts = false;
        }
        gContent.alpha = 0;
        goBig.transform.localPosition = -bigPos;
        goLeftHand.transform.localPosition = iniLeftPos;
        goLeftHand.transform.localEulerAngles = iniLeftRotation;
        goRightHand.transform.localPosition = iniRightPos;
        goRightHand.transform.localEulerAngles = iniRightRotation;
        // Typing restarts at the first character with no pause or open color span.
        _keyStatus = _key = 0;
        _colorOpened = false;
        txText.text = string.Empty;
    }

    private void show() {
        resetComponents();
        // Blocks input to the game behind the dialog while it shows.
        gWrapper.blocksRaycasts = true;

        // If the small button is out, it slides back first and showBig starts when that move ends.
        if (goSmall.activeSelf) {
            AnimationManager.addMove(goSmall, 0.5f, new Vector3(64, 0)).setCallBack(showBig);

            // The wrapper fades in only when fully transparent, so a wrapper kept by skipCloud is
            // left as it is.
            if (gWrapper.alpha == 0) {
                AnimationManager.addFade(gWrapper.gameObject, 0.8f, 0.2f, true);
            }
        } else {
            if (gWrapper.alpha == 0) {
                AnimationManager.addFade(gWrapper.gameObject, 0.3f, true);
            }
            showBig();
        }
    }

    private void showBig() {
        // Deselects the selected structure before the big dialog appears.
        RegionController.instance.setStructureUnselected();

        // In nickname mode the content fades in and showNick follows; otherwise the big panel
        // moves in before showContent.
        if (isNickChange) {
            AnimationManager.addFade(gContent.gameObject, 1f, 0.4f, true).setCallBack(showNick);
        } else {
            AnimationManager.addMove(goBig, 0.8f, bigPos).setCallBack(showContent);
        }
        goSmall.SetActive(false);
    }

    private void showContent() {
        AnimationManager.addFade(gContent.gameObject, 0.3f, true);
        // Typing starts as the content fades in.
        runTextAnim = true;

        AnimationManager.addMove(goLeftHand, 0.4f, new Vector3(0, 100));
        // The end of the right hand's move calls showEnded, which clears isOpening; hide refuses
        // until then.
        AnimationManager.addMove(goRightHand, 0.4f, new Vector3(0, 100)).setCallBack(showEnded);
        AnimationManager.addRotation(goLeftHand, 0.4f, 0, new Vector3(0, 0, 0));
        AnimationManager.addRotation(goRightHand, 0.4f, 0, new Vector3(0, 0, 360));
    }

    private void showEnded() {
        isOpening = false;
    }

    private void showNick() {
        // The "P@P Nick" header is made opaque and slides up 130, after which showNickForm fades
        // in the form.
        Transform t = gWrapper.transform.Find("P@P Nick");
        t.GetComponent<CanvasGroup>().alpha = 1;
        AnimationManager.addMove(t.gameObject, 0.5f, new Vector3(0, 130)).setCallBack(showNickForm);

        InputField tf = tNickForm.Find("Input").GetComponent<InputField>();
        // Each typed character goes through General.checkName.
        tf.onValidateInput = General.checkName;

        tf.text = string.Empty;
        // Cleared again in onNickChanged.
        RegionController.isKeyboardActive = true;
    }

    private void showNickForm() {
        // The nickname title types while the form fades in.
        runTextAnim = true;
        AnimationManager.addFade(gContent.transform.Find("Box/Nick Form").gameObject, 2f, 1.5f, true);
    }

    public void onClick() {
        // Clicks on the dialog are ignored during the nickname form; that flow closes through
        // onNickChanged.
        if (isNickChange) {
            return;
        }
        hide();
    }

    void onSmallClick() {
        Tooltip.instance.open(null, targetText, goSmall.transform, 3, -13);
    }

    private bool hide() {
        // Returns false without change while nothing is open, or while an opening, closing or
        // rating prompt is running.
        if (!isActive || isClosing || isOpening || isReviewing) {
            return false;
        }

        // A first click while text types shows the full text at once and keeps the dialog open; a
        // second click closes it.
        if (runTextAnim) {
            txText.text = targetText;
            goDisplayScreen.SetActive(true);
            runTextAnim = false;

            // Same end-of-text rating prompt as in runText, for when typing is cut short.
            if (tutorialIndex == 2 && step == 7) {
                isReviewing = true;
                showReview(1);
            }
            return false;
        }

        // isClosing stays set until hideEnded; the rotation callback runs hideWrapper.
        isClosing = true;
        runTextAnim = false;
        goDisplayScreen.SetActive(true);
        AnimationManager.addFade(gContent.gameObject, 0.2f, false);
        AnimationManager.addMove(goBig, 0.8f, bigPos);
        AnimationManager.addMove(goLeftHand, 0.3f, new Vector3(0, -150));
        AnimationManager.addMove(goRightHand, 0.3f, new Vector3(0, -150));
        goRightHand.transform.localEulerAngles = Vector3.zero;
        AnimationManager.addRotation(goLeftHand, 0.3f, 0.1f, new Vector3(0, 0, 30));
        AnimationManager.addRotation(goRightHand, 0.3f, 0.1f, new Vector3(0, 0, -30)).setCallBack(hideWrapper);
        return true;
    }

    private void hideWrapper() {
        // The hands move only for step dialogs; the nickname layout skips them.
        if (!isNickChange) {
            AnimationManager.addMove(goLeftHand, 0.4f, new Vector3(0, 100));
            AnimationManager.addMove(goRightHand, 0.4f, new Vector3(0, 100));
        }
        gWrapper.blocksRaycasts = false;

        // On a tutorial's final step the wrapper just fades; otherwise the small button slides in
        // again with the text for its tooltip.
        if (getCurrentStep() == getMaxSteps(false)) {
            AnimationManager.addFade(gWrapper.gameObject, 0.4f, 0.1f, false).setCallBack(hideEnded);
        } else {
            AnimationManager.addFade(gWrapper.gameObject, 0.4f, 0.1f, false);
            goSmall.SetActive(true);
            // The x position is reset to 0 before the (-64, 0) move, so the slide starts from the
            // same place each time.
            rtSmall.anchoredPosition = new Vector3(0, rtSmall.anchoredPosition.y);
            AnimationManager.addMove(goSmall, 1, 0.5f, new Vector3(-64, 0)).setCallBack(hideEnded);
        }
    }

    private void hideEnded() {
        // Nickname mode ends through hideNick, which clears isNickChange and calls back here to
        // clear the flags.
        if (isNickChange) {
            hideNick();
        } else {
            isActive = false;
            isClosing = false;
        }
    }

    private void checkUserName() {
        // Does nothing for players who already have a nickname, or whose HQ is level 1 or lower.
        if (region.hasUserName()) {
            return;
        }

        if (region.getHQLevel() > 1) {
            isActive = true;
            isNickChange = true;
            // Kept because a gate may have deactivated this object; hideNick restores this state.
            _goActive = this.gameObject.activeSelf;

            // When no tutorial panel is up, init builds it first; _initNeeded makes onNickChanged
            // take the skipCloud path later.
            if (!tPanel.gameObject.activeSelf) {
                _initNeeded = true;
                init();
            }
            // The nickname form uses its own display screen, restored by hideNick.
            goDisplayScreen = gWrapper.transform.Find("P@P Nick/Display").gameObject;
            txStepInfo.gameObject.SetActive(false);
            // Content shifts down 80 for the form; hideNick moves it back up by 80.
            gContent.transform.localPosition += new Vector3(0, -80);
            gContent.transform.Find("Footer").gameObject.SetActive(false);
            targetText = Language.get("settings.setNick.title");
            tNickForm.Find("Button/Text").GetComponent<Text>().text = Language.get("settings.setNick.button");
            tNickForm.gameObject.SetActive(true);
            setPointer(null);
            show();
        }
    }

    /// <summary>
    /// Handler for the nickname submit button.
    /// </summary>
    public void onNickChanged() {
        InputField t = tNickForm.Find("Input").GetComponent<InputField>();
        t.text = t.text.Trim();

        // Names shorter than 2 characters after trimming show an info text and keep the form open.
        if (t.text.Length < 2) {
            tNickForm.Find("Info").GetComponent<Text>().text = Language.get("settings.setNick.info");
            tNickForm.Find("Info").gameObject.SetActive(true);
            return;
        }
        // Guards against a second submit while the header is already moving away.
        if (isClosing) {
            return;
        }
        isClosing = true;
        string newNick = t.text;
        // Longer names are cut to 12 characters before being stored and sent.
        if (newNick.Length > 12) {
            newNick = newNick.Substring(0, 12);
        }
        Region.instance.setUserName(newNick);
        Server.send(ActionEnum.CHANGE_NICK, newNick);
        RegionController.isKeyboardActive = false;

        int newStep = getCurrentStep();
        Transform t2 = gWrapper.transform.Find("P@P Nick");
        Vector3 position = new Vector3(0, tPanel.parent.GetComponent<RectTransform>().sizeDelta.y / 2);
        // If init was forced for the form or the step changed meanwhile, skipCloud keeps the
        // wrapper for the next dialog and hideNick runs directly; otherwise the normal close runs
        // through hideWrapper, and hideEnded then calls hideNick.
        if (_initNeeded || newStep != step) {
            skipCloud = true;
            AnimationManager.addMove(t2.gameObject, 0.4f, position).setCallBack(hideNick);
        } else {
            AnimationManager.addMove(t2.gameObject, 0.4f, position).setCallBack(hideWrapper);
        }
    }

    private void hideNick() {
        // Restores the step dialog's layout and display screen.
        goDisplayScreen = tPanel.Find("P@P/Display").gameObject;
        gContent.transform.localPosition += new Vector3(0, 80);
        gContent.transform.Find("Footer").gameObject.SetActive(true);
        tNickForm.gameObject.SetActive(false);
        gWrapper.transform.Find("P@P Nick").gameObject.SetActive(false);
        // Returns this object to the active state saved in checkUserName.
        this.gameObject.SetActive(_goActive);
        isNickChange = false;
        // isNickChange is already false, so hideEnded clears isActive and isClosing instead of
        // calling back here.
        hideEnded();

        // After the forced path, check runs at once, so the next step's dialog can open with the
        // wrapper still showing.
        if (skipCloud) {
            check();
        }
    }
}
