/*
 * Shows a loading overlay that fades in and out while the game switches between the region scene
 * and the combat scene, driven frame by frame from Update through a small status machine. Each
 * public entry point resets the state, sends its server request and activates the overlay. Update
 * then fades the overlay in, starts the LoadNewScene coroutine and waits for it to report
 * AFTER_LOADING. For combat loads it also waits for the server to supply a defender, and for the
 * searching icon to finish its current pulse, before fading out. The four corner images act as the
 * progress bar.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CombatLoadingController : MonoBehaviour
{
    /// <summary>
    /// The states run in declaration order; cancelToRegion jumps back from AFTER_LOADING to
    /// LOADING_STARTED.
    /// </summary>
    private enum LOADING_STATUS
    {
        STARTED, LOADING_STARTED, LOADING, AFTER_LOADING, FINISHED
    }

    /// <summary>
    /// Starting at FINISHED makes isAvailable true, and makes the first Update deactivate the
    /// overlay until an entry point is called.
    /// </summary>
    private LOADING_STATUS status = LOADING_STATUS.FINISHED;

    private AsyncOperation async;

    public Text txInfo;
    public Text txHint;
    public Image iTopLeft;
    public Image iTopRight;
    public Image iBottomLeft;
    public Image iBottomRight;
    public Image iSearching;

    public Sprite sEmpty;
    public Sprite sFull;

    /// <summary>
    /// This one frame counter is shared by the fade-in and the fade-out. It is reset only in start,
    /// so the fade-out continues from about 32, where the fade-in stopped.
    /// </summary>
    private int index;
    /// <summary>
    /// Starting at -1 means it matches no level, so the first setProgress call always assigns the
    /// sprites.
    /// </summary>
    private float _prevPercLevel = -1;
    private bool _toRegion = false;
    private bool _withSearch = false;

    private UIAnimation searchingAnim;
    /// <summary>
    /// An even value means the next searchAnim call shows the icon. An odd value means the icon is
    /// being shown or is visible.
    /// </summary>
    private int _searchingStep;

    private bool _startedUsedForDebug;

    private void Start()
    {
        // scale background
        Transform tBackground = transform.Find("Background");

        Vector2 parentSizeDelta = transform.parent.GetComponent<RectTransform>().sizeDelta;
        Vector2 bgSizeDelta = tBackground.GetComponent<RectTransform>().sizeDelta;

        // The larger ratio makes the background cover both axes. For example, a 1920x1080 parent
        // and a 1600x1200 background give 1.2 and 0.9, so the scale is 1.2.
        float multiplier = Mathf.Max(parentSizeDelta.x / bgSizeDelta.x, parentSizeDelta.y / bgSizeDelta.y);
        multiplier = NumberUtils.ceil(multiplier, 3);
        tBackground.localScale = new Vector3(multiplier, multiplier);

        _startedUsedForDebug = true;
    }

    private void Update()
    {
        switch(status)
        {
            case LOADING_STATUS.STARTED:
                runBefore();
                break;

            case LOADING_STATUS.LOADING_STARTED:
                // The status changes in the same frame, so the coroutine starts only once.
                // Clearing searchingAnim lets runSearching start a new animation chain after
                // loading.
                StartCoroutine(LoadNewScene());
                searchingAnim = null;
                status = LOADING_STATUS.LOADING;
                break;

            case LOADING_STATUS.LOADING:
                break;

            case LOADING_STATUS.AFTER_LOADING:

                if (_toRegion)
                {
                    runAfter();
                }
                else
                {
                    // If the revenge target is online, the combat is dropped and the overlay loads
                    // the region instead.
                    if (Game.instance.combatData.revengeTargetOnline)
                    {
                        cancelToRegion();
                    }
                    else
                    {
                        if (_withSearch)
                        {
                            runSearching();
                        }

                        // The fade-out starts only after a defender exists and the icon is not
                        // mid-show. With no search, waitForSearch is false, so only the defender
                        // is awaited.
                        if (Game.instance.combatData.defender != null && !waitForSearch())
                        {
                            if (!CombatController.instance.isTargetLoaded())
                            {
                                CombatController.instance.setTarget();
                            }

                            runAfter();
                        }
                    }
                }
                break;

            default:
                // The FINISHED branch: it stops the search pulse, reports a revenge target that
                // was online, and hides the overlay.
                if (searchingAnim != null)
                {
                    searchingAnim.finish(false);
                }

                if (Game.instance.combatData.revengeTargetOnline)
                {
                    NotificationManager.addError(Language.get("attack.revenge.error"), 6);
                    Game.instance.combatData.revengeTargetOnline = false;
                }

                // Deactivating the object stops Update from running until start activates it
                // again.
                gameObject.SetActive(false);
                break;
        }
    }

    private void cancelToRegion()
    {
        setTexts("loadingCombat.return");

        _toRegion = true;
        // Re-entering LOADING_STARTED makes the coroutine load the region. index is not reset, so
        // the later fade-out continues from its current count.
        status = LOADING_STATUS.LOADING_STARTED;
    }

    private bool waitForSearch()
    {
        // For example, step 3 means the third pulse's show animation was launched last, so fading
        // out waits. Step 4 means the icon is hidden.
        return _withSearch && _searchingStep > 0 && _searchingStep % 2 != 0;
    }

    private void runBefore()
    {
        // The check reads the value before the increment. Old values 0 to 30 set alpha to 1/30
        // through 31/30. The next frame leaves index at 32 and moves to loading.
        if (index++ <= 30)
        {
            float alpha = index / 30f;
            GetComponent<CanvasGroup>().alpha = alpha;
        }
        else
        {
            status = LOADING_STATUS.LOADING_STARTED;
        }
    }

    private void runAfter()
    {
        if (index++ <= 60)
        {
            // Starting from 32, index 33 gives alpha 0.1 and opacity 0.9. Opacity reaches about
            // zero at index 60 or 61, and one frame later the status becomes FINISHED.
            float alpha = (index - 30f) / 30f;
            GetComponent<CanvasGroup>().alpha = (1f - alpha);
        }
        else
        {
            status = LOADING_STATUS.FINISHED;
        }
    }

    private void runSearching()
    {
        // A non-null searchingAnim means a chain already ran or is running, so it is not restarted
        // each frame.
        if (searchingAnim != null)
        {
            return;
        }

        iSearching.gameObject.SetActive(true);
        iSearching.transform.localScale = Vector3.zero;

        searchAnim();
    }

    private void searchAnim()
    {
        bool show = (_searchingStep % 2 == 0);
        try
        {
            if (show)
            {
                if (Game.instance.combatData.defender != null)
                {
                    // Once the defender has arrived at a show step, the chain stops here. The step
                    // stays even, so waitForSearch no longer blocks.
                    return;
                }

                // The even steps 0 to 10 cycle through six positions. Step 0 keeps the default
                // position.
                int step = _searchingStep % 12;
                Vector3 pos = new Vector3(-305, -60);

                if (step == 2)
                {
                    pos = new Vector3(311, 30);
                }
                else if (step == 4)
                {
                    pos = new Vector3(-260, 195);
                }
                else if (step == 6)
                {
                    pos = new Vector3(141, 216);
                }
                else if (step == 8)
                {
                    pos = new Vector3(237, -137);
                }
                else if (step == 10)
                {
                    pos = new Vector3(-10, 253);
                }

                iSearching.transform.localPosition = pos;
            }

            AnimationManager.addScale(iSearching.gameObject, 0.65f, 0.4f, show ? 1 : 0);
            searchingAnim = AnimationManager.addFade(iSearching.gameObject, 0.65f, 0.4f, show);

            // The step is advanced after the animation is launched, so while the show runs the
            // step is odd.
            _searchingStep++;
            // Each fade calls searchAnim again when it ends, which alternates show and hide.
            searchingAnim.setCallBack(searchAnim);
        }
        catch (System.Exception e)
        {
            // These checks only log which reference was missing, and the exception is then
            // rethrown.
            if (iSearching == null)
            {
                Debug.LogWarning("CombatLoadingController :: searchAnim :: iSearching is null - started: " + _startedUsedForDebug);
            }

            if (show)
            {
                if (Game.instance == null)
                {
                    Debug.LogWarning("CombatLoadingController :: searchAnim :: Game instance is null");
                }
                else if (Game.instance.combatData == null)
                {
                    Debug.LogWarning("CombatLoadingController :: searchAnim :: Combat data is null");
                }
            }

            throw e;
        }

    }
    //PUBLICS

    public bool isAvailable()
    {
        // A new load may start only when the previous one has fully finished and a server instance
        // exists.
        return status == LOADING_STATUS.FINISHED && Server.instance != null;
    }

    public void toCombat()
    {
        initCombat();

        setTexts("loadingCombat.searching", getTip());
        _withSearch = true;

        // The request goes out before start clears the defender; the same order is used by the
        // other combat entry points.
        Server.send(ActionEnum.COMBAT_TARGET);
        start();
    }

    public void toCombat(int reportId, int userId)
    {
        initCombat();

        setTexts("loadingCombat.loadingTarget", getTip());
        Server.send(ActionEnum.COMBAT_REVENGE, reportId, userId);
        start();
    }

    public void toTrainZone(int trainZoneId)
    {
        initCombat();

        setTexts("loadingCombat.loadingTarget", getTip());
        Server.send(ActionEnum.COMBAT_TRAIN_TARGET, trainZoneId);

        start();
    }

    public void toCombatOwnRegion()
    {
        initCombat();

        setTexts("loadingCombat.loading");
        Server.send(ActionEnum.COMBAT_OWN_REGION);

        start();
    }

    public void toDailyTarget()
    {
        initCombat();

        setTexts("loadingCombat.loadingTarget", getTip());
        Server.send(ActionEnum.COMBAT_DAILY_TARGET);

        start();
    }

    private void initCombat()
    {
        init();

        // The combat singletons are cleared before the new scene loads.
        CombatManager.instance = null;
        CombatController.instance = null;
        ObjectPool.instance = null;
    }

    public void toRegion()
    {
        init();

        setTexts("loadingCombat.return");
        _toRegion = true;

        start();
    }

    public void nextTarget()
    {
        init();

        _withSearch = true;

        start();
        Server.send(ActionEnum.COMBAT_TARGET);
    }

    private void init()
    {
        status = LOADING_STATUS.STARTED;
        _withSearch = false;
        _toRegion = false;
    }

    private void start()
    {
        index = 0;

        setLoadingBar(0);

        iSearching.gameObject.SetActive(false);

        GetComponent<CanvasGroup>().alpha = 0;
        gameObject.SetActive(true);

        // Clearing the defender makes AFTER_LOADING wait until the server supplies a new one.
        Game.instance.combatData.defender = null;
    }

    private void setTexts(string textKey)
    {
        setTexts(textKey, null);
    }
    private void setTexts(string textKey, string hint)
    {
        txInfo.text = Language.get(textKey);

        // A null hint hides the hint text entirely.
        if (hint == null)
        {
            txHint.gameObject.SetActive(false);
        }
        else
        {
            txHint.gameObject.SetActive(true);
            txHint.text = hint;
        }
    }

    private string getTip()
    {
        CombatLoadingData.Attacker attacker = Game.instance.combatData.attacker;
        return CfgHintDao.getForCombat(attacker.hqLevel, attacker.msLevel);
    }

    private void setLoadingBar(float perc)
    {
        // change images of progress bar 4 images
        if (perc > 0.85f)
        {
            setProgress(4);
        }
        else if (perc >= 0.6f)
        {
            setProgress(3);
        }
        else if (perc >= 0.4f)
        {
            setProgress(2);
        }
        else if (perc >= 0.2f)
        {
            setProgress(1);
        }
        else
        {
            setProgress(0);
        }
    }

    private void setProgress(int level)
    {
        // Sprites are reassigned only when the level changes.
        if (_prevPercLevel == level)
        {
            return;
        }
        _prevPercLevel = level;

        if (_toRegion)
        {            
            // Toward the region, the corners start full and empty in the order bottom-right,
            // top-right, top-left, bottom-left.
            iBottomRight.sprite = level >= 1 ? sEmpty : sFull;
            iTopRight.sprite = level >= 2 ? sEmpty : sFull;
            iTopLeft.sprite = level >= 3 ? sEmpty : sFull;
            iBottomLeft.sprite = level >= 4 ? sEmpty : sFull;            
        }
        else
        {
            // Toward combat, the corners fill in the reverse order: bottom-left, top-left,
            // top-right, bottom-right.
            iBottomRight.sprite = level >= 4 ? sFull : sEmpty;
            iTopRight.sprite = level >= 3 ? sFull : sEmpty;
            iTopLeft.sprite = level >= 2 ? sFull : sEmpty;
            iBottomLeft.sprite = level >= 1 ? sFull : sEmpty;
        }
    }

    private IEnumerator LoadNewScene()
    {
        float perc = 0;

        if (_toRegion)
        {
            // Before the region scene loads, the game data must be loaded through the server. That
            // wait counts as the first 25 percent of the bar.
            Server.instance.loadGame(true);

            while(!Server.isGameLoaded)
            {
                yield return null;
            }

            perc += .25f;
        }

        // Build index 1 is used for the region and 2 for combat.
        async = SceneManager.LoadSceneAsync(_toRegion ? 1 : 2);

        float remainingPercentage = 1f - perc;

        while (!async.isDone)
        {
            // The scene progress is scaled into the remaining share of the bar. For example,
            // region progress of 0.5 gives 0.25 + 0.5 × 0.75 = 0.625, which is level 3.
            setLoadingBar(perc + (async.progress * remainingPercentage));
            yield return null;
        }

        // Update picks up this status on the next frame.
        status = LOADING_STATUS.AFTER_LOADING;
    }
}
