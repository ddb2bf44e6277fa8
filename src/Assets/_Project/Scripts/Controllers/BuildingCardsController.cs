/*
 * Builds a scrollable modal of construction cards for the current region, either buildings or
 * defenses, and reuses card objects through a pool transform. open() resets the scroll and stored
 * id, moves every existing card into the pool, then fills the list through setCards and closes at
 * once if nothing was added. Each card shows an image, name and count, plus either time and price
 * with a build click, or grayed requirement text. Clicking build asks the region to add the
 * structure and closes the modal on success. A static helper separately decides whether an outside
 * build button shows and whether it is grayed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildingCardsController : LazyModalBaseController
{
	private int _cfgId = 0; //Used on Error

	private Object prefabCard = null;

	private Transform tList = null;
	private Transform tPool = null;

    /// <summary>
    /// Set on every open from the region side, and read later by setStructureImage, onClick and
    /// onInfoClick, so those follow the choice made at the last open.
    /// </summary>
    private bool withBuildings = true;

	public BuildingCardsController() : base() {}

    public override void open()
    {
        base.open();

        if(!canOpen)
            return;

		_cfgId = 0;

		// Scrolls back to the start, then reparents every card into the pool, walking backwards
		// because each move removes a child from tList.
		tPanel.Find("ScrollView").GetComponent<ScrollRect>().horizontalNormalizedPosition = 0f;

        //Clean & Pool
        for (int i = tList.childCount-1; i >= 0; --i)
			releaseCard(tList.GetChild(i));

		GameResources regionResources = Region.instance.getResources();

        withBuildings = RegionController.instance.isBuildingSide;

        if (withBuildings)
            setCards< CfgBuilding >(Game.instance.getCfgBuildings(), regionResources);
        else
            setCards< CfgDefense >(Game.instance.getCfgDefenses(), regionResources);

		// When every structure is at its maximum, no card is created, so the modal closes itself.
		if (tList.childCount == 0)
			close(true);
    }

    private void setCards<T>(List<T> list, GameResources regionResources) where T : CfgBaseStructure
    {
        // Two passes put buildable cards first: for [A met, B unmet, C met] the order is A, C, B.
        // Structures at their maximum are skipped here and again in createCard, so they never
        // appear.
        List<int> addedIds = new List<int>();
        foreach (T cfgStructure in list)
        {
            int actualQuantity = Region.instance.countCfgStructure(cfgStructure);

            if (actualQuantity                      >= cfgStructure.getMaxQuantity())   continue;   // Max built
            if (!cfgStructure.isFulfilled(actualQuantity + 1))                          continue;   // Pre-Requisite

            createCard(cfgStructure, regionResources);
            addedIds.Add(cfgStructure.getId());
        }

        foreach (T cfgStructure in list)
        {
            if (addedIds.Contains(cfgStructure.getId()))    continue;

            createCard(cfgStructure, regionResources);
        }
    }

	private bool createCard(CfgBaseStructure cfgStructure, GameResources regionResources)
	{
        int level = 1;
        int cfgId = cfgStructure.getId();

        int actualQuantity  = Region.instance.countCfgStructure(cfgStructure);
        int maxQuantity     = cfgStructure.getMaxQuantity();

        if (actualQuantity >= maxQuantity) return false;

        string cfgReq = cfgStructure.getRequirementsToString(actualQuantity + 1, level);
		// A null requirement string means the next unit, at level 1, can be built now.
		bool available = (cfgReq == null);

        CfgLevelInfo levelInfo = cfgStructure.getLevelInfo(level);

		//Get From Pool
		GameObject go = getCard();
		Transform tCard = go.transform;
		tCard.SetParent(tList);
        tCard.localScale = Vector3.one;
        tCard.name = cfgStructure.getCode();

        //Click Event
        Button btn = tCard.GetComponent< Button >();
		// Pooled cards keep listeners from their last use, so without clearing them a reused card
		// would also fire an old id.
		btn.onClick.RemoveAllListeners();
		if (available)
		{
			go.GetComponent< Image >().material = null;
			// Captures the local cfgId, so each card's listener keeps its own id.
			btn.onClick.AddListener(() => { onClick(cfgId); });
		}
		else
        {
			go.GetComponent< Image >().material = General.grayScale;
        }

        //Info Click
        tCard.Find("Info").gameObject.SetActive(cfgReq == null || Language.get("requirement.comingSoon") != cfgReq);
        // The info button is hidden only when the requirement text equals the localized
        // coming-soon string; its listener is rebuilt for the same reason as the main button.
        btn = tCard.Find("Info").GetComponent<Button>();
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener(() => { onInfoClick(cfgId); });

        //Card content
        setStructureImage(tCard, cfgStructure);
        tCard.Find("Name").GetComponent<Text>().text = cfgStructure.getName().ToUpper();
        // Shows built over allowed, e.g. 2 of 5 gives "2/5".
        tCard.Find("Quantity").GetComponent<Text>().text = actualQuantity + "/" + maxQuantity;

		if (available)
		{
			tCard.Find("Requirements").gameObject.SetActive(false);
			Transform tAvail = tCard.Find("Available");
			tAvail.gameObject.SetActive(true);
            tAvail.Find("Time").GetComponent<Text>().text = NumberUtils.secondsToTime(levelInfo.getConstructionSeconds());
            new PriceUtils(levelInfo.getPrice()).setPrice(tAvail.Find("Price"), regionResources);
		}
		else
        {
            tCard.Find("Available").gameObject.SetActive(false);
			tCard.Find("Requirements").gameObject.SetActive(true);
            tCard.Find("Requirements").GetComponent<Text>().text = cfgReq;
		}

		return true;
	}

    private void setStructureImage(Transform tCard, CfgBaseStructure cfgStructure)
    {
        Image img = tCard.Find("Image").GetComponent<Image>();
        Vector2 position;

        if (withBuildings)
        {
            // The mother ship uses its own sprite at full scale; other buildings use the atlas at
            // 0.45 with an x offset from the shadow adjustment, and defenses use 0.55. The y
            // position is always 208.
            if (cfgStructure.getId() == CfgBuilding.FK_BUILDING_MOTHER)
            {
                img.sprite = (Sprite)Resources.Load("MotherShip/ms-card", typeof(Sprite));
                img.transform.localScale = Vector3.one;
                position = new Vector3(0, 208);
            }
            else
            {
                img.sprite = General.getSprite(RegionController.getBuildingAtlas(), cfgStructure.getCode() );
                img.transform.localScale = new Vector3(0.45f, 0.45f, 1f);
                position = new Vector3(((CfgBuilding)cfgStructure).getShadowAdjustment(0.45f), 208);
            }
        }
        else {
            img.sprite = General.getSprite(DefenseBaseController.getAtlas(), cfgStructure.getCode());
            img.transform.localScale = new Vector3(0.55f, 0.55f, 1f);
            position = new Vector3(0, 208);
        }

        // Sizes the rect to the sprite; the local scale set above then shrinks it on screen.
        img.SetNativeSize();

        RectTransform rImg = img.GetComponent<RectTransform>();
        rImg.anchoredPosition = position;
    }

	/// <summary>
	/// Must run before open(), which needs tList, tPool and the prefab loaded here.
	/// </summary>
	protected override bool init()
	{
        section = SectionEnum.CONSTRUCTION_CARDS;
        setCloseEvent(string.Empty);

        prefabCard = Resources.Load("Prefabs/ConstructionCard");

		tList = tPanel.Find("ScrollView/Contents");
		tPool = tPanel.Find("Pool");

        return true;
	}

    public void onClick()
    {
        onClick(_cfgId);
    }

	public void onClick(int cfgId)
	{
		Response response = Region.instance.addStructure(cfgId, withBuildings);
		if (response.result)
        {
            close(true);
        }
		else
		{
			// Stores the id before the response is parsed, so the parameterless onClick overload
			// can resend the same structure.
			_cfgId = cfgId;
			response.parse(onClick);
		}
	}

    public void onInfoClick(int cfgId)
    {
        close(false);

		if (withBuildings)
            GetComponent<BuildingController>().openNewOnDetails(cfgId);
        else
            GetComponent<DefenseController>().openDetails(cfgId);
	}
    
    protected override void updateResourcesPosition(bool active)
    {
    }

	public static void updateBuildButton(bool isBuildingSide, GameObject goBuildButton)
	{
		if (isBuildingSide)
			updateBuildButton< CfgBuilding >(Game.instance.getCfgBuildings(), goBuildButton);
		else
			updateBuildButton< CfgDefense >(Game.instance.getCfgDefenses(), goBuildButton);
	}

	private static void updateBuildButton< T >(List<T> list, GameObject goBuildButton) where T : CfgBaseStructure
	{
		// canBuild turns true for any structure below its maximum; the loop stops at the first one
		// that also meets its prerequisites. Without a break, isFulfilled ends false, so the icon
		// shows gray and dark.
		bool canBuild = false;
		bool isFulfilled = false;

		foreach(T cfgStructure in list)
		{
			int actualQuantity = Region.instance.countCfgStructure(cfgStructure);
			if(actualQuantity >= cfgStructure.getMaxQuantity()) continue;

			canBuild = true;
			isFulfilled = cfgStructure.isFulfilled(actualQuantity + 1);
			if(canBuild && isFulfilled) break;
		}

		if(canBuild)
		{
			goBuildButton.SetActive(true);
            Image icon = goBuildButton.transform.Find("Icon").GetComponent< Image >();
            icon.material = (isFulfilled) ? null : General.grayScale;
            icon.color = (isFulfilled) ? UIColor.WHITE : UIColor.DARK_GREY;
        }
        else
			goBuildButton.SetActive(false);
	}

    private GameObject getCard()
    {
        // Returns the first pooled card while it is still under the pool; createCard moves it into
        // tList, so the next call gets a different child. A new card is instantiated only when the
        // pool is empty.
        if (tPool.childCount > 0)
            return tPool.GetChild(0).gameObject;

        return (GameObject)GameObject.Instantiate(prefabCard, Vector3.zero, Quaternion.identity);
    }

    private void releaseCard(Transform t)
	{
		// Only reparents the card and leaves it active; open() relies on this to empty tList
		// before it refills it.
		t.SetParent(tPool);
	}
}
