/*
 * Shows the end-of-combat result screen. The panel prefab is instantiated once, then each open
 * fills it with loot, medals, ships used and mothership XP read from CombatManager. prepare moves
 * the parts of the screen to start positions and alphas, and runAnim schedules timed animations
 * that bring them back. Victory and defeat use separate header subtrees and timings. The league
 * bonus shows only on victory. After the wing animation, activateUpdate turns on run, which pulses
 * the fire image on each call until the close button leaves the screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResultController : MonoBehaviour, IRun
{

	public Object prefab;
	public Object shipPrefab;

	private Transform tPanel;
	private Transform tMiddle;
	private Transform tBottom;
	private Transform tCenterLeft;
	private Transform tCenterRight;
	private Transform tCenter;
	private Transform tTop;
	private Transform tLeftWing;
	private Transform tRightWing;
	private Transform tFire;
	private Transform tFeathers;
	private Transform tLoot;
	private Vector2 wSize;
	private Vector3 iniTopPosition;
	private GameResources finalLoot;
	private bool attackerWon;
	private bool hasLeagueBonus;
	private bool runUpdate;
	private bool initCalled;
	private int totalDamage;
	private int step = 1;

	public void open()
	{
		// initCalled makes the prefab instantiate once; later opens reuse the same panel.
		if (!initCalled)
			init();

		Game.instance.setSection(SectionEnum.COMBAT_RESULT, this, 1f);

		tPanel.gameObject.SetActive(true);

		// The panel size is read after activation and gives the off-screen offsets used by prepare
		// and runAnim.
		wSize = tPanel.GetComponent<RectTransform>().rect.size;
		tLoot = tMiddle.Find("Loot");
		tBottom.Find("Elements/Text").GetComponent<Text>().text = Language.get("combat.shipsUsed");

		CombatManager mng = CombatManager.instance;

		hasLeagueBonus = mng.isRegularTarget(false);
		// hasLeagueBonus can be true on a defeat. runAnim also checks attackerWon before animating
		// the bonus, and finalLoot is set only here.
		if (hasLeagueBonus && mng.isVictory())
			setLeagueBonus(mng.getFinalLoot(), mng.getAttackerLeague());

		setResult();
		runAnim();
	}

	private void init()
	{
		Transform loadedPanels = GameObject.Find("/Canvas/Loaded Panels").transform;
		GameObject goResult = Instantiate(prefab, Vector3.zero, Quaternion.identity, loadedPanels) as GameObject;
		goResult.name = prefab.name;
		tPanel = goResult.transform;
		tPanel.localPosition = Vector3.zero;

		tMiddle = tPanel.Find("Middle");
		tBottom = tPanel.Find("Bottom");
		Transform tShips = tBottom.Find("Elements/Ships");
		// Removes the placeholder ships the prefab comes with.
		for (int i = tShips.childCount - 1; i >= 0; i--)
			Destroy(tShips.GetChild(i).gameObject);

		tPanel.Find("Close").GetComponent<Button>().onClick.AddListener(onClose);

		initCalled = true;
	}

	private void setResult()
	{
		CombatManager mng = CombatManager.instance;
		attackerWon = mng.isVictory();
		// The damage fraction becomes a whole percent; for example 0.734 gives 73.
		totalDamage = Mathf.RoundToInt(mng.getDamage() * 100);

		setLoot(mng.getLoot(), mng.hasZion());

		setMedals(mng.getMedalsDif());

		Transform tShips = tBottom.Find("Elements/Ships");
		foreach (CfgShip cShip in Game.instance.getCfgShips())
		{
			int amount = mng.getShipUsed(cShip.getId());
			// Ship types that were not used in the combat get no entry.
			if (amount == 0)
				continue;

			GameObject goShip = Instantiate(shipPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			Transform tShip = goShip.transform;
			tShip.name = cShip.getCode();
			tShip.SetParent(tShips);
			tShip.localScale = Vector3.one;

			int shipLevel = mng.getShipLevel(cShip.getId());
			Image image = tShip.Find("Mask/Image").GetComponent<Image>();
			image.sprite = cShip.getSprite(shipLevel);
			image.transform.localScale = cShip.getScale(.22f);
			image.SetNativeSize();
			tShip.Find("Quantity/Text").GetComponent<Text>().text = amount.ToString();
		}

		setMotherShip(mng.wasMotherUsed(), mng.getMotherXpEarned());

		// prepare relies on attackerWon and totalDamage, which this method has just set.
		prepare();
	}

	private void setLeagueBonus(GameResources finalLoot, CfgLeague league)
	{
		this.finalLoot = finalLoot;
		tLoot.Find("League/Image").GetComponent<Image>().sprite = league.getSprite();
		// The bonus fraction becomes a percent with a smaller plus sign; for example 0.15 shows
		// "+15%".
		tLoot.Find("League/Text").GetComponent<Text>().text = "<size=18>+</size>" + Mathf.RoundToInt(league.getStealBonus() * 100) + "%";
	}

	private void setLoot(GameResources stolen, bool hasZion)
	{
		Transform tValues = tLoot.Find("Wrapper/Values");

		tValues.Find("Metal").GetComponent<Text>().text = NumberUtils.format(stolen.metal);
		tValues.Find("Diamond").GetComponent<Text>().text = NumberUtils.format(stolen.diamond);
		tValues.Find("Zion").GetComponent<Text>().text = NumberUtils.format(stolen.zion);
		// Zion is hidden when the combat had no Zion.
		tLoot.Find("Wrapper/Values/Zion").gameObject.SetActive(hasZion);
	}

	private void setMedals(int medalsDif)
	{
		// A zero medal change hides the medals block entirely.
		if (medalsDif == 0)
		{
			tMiddle.Find("Medals").gameObject.SetActive(false);
			return;
		}

		// Only the sign is chosen here, and the magnitude comes from Mathf.Abs. For example, -5
		// gives "-5" and 3 gives "+3" with a smaller plus.
		string sign = (medalsDif < 0 ? "-" : "<size=16>+</size>");
		tMiddle.Find("Medals").gameObject.SetActive(true);
		tMiddle.Find("Medals/Value").GetComponent<Text>().text = sign + Mathf.Abs(medalsDif);
	}

	private void setMotherShip(bool wasUsed, int xpEarned)
	{
		if (wasUsed)
			tBottom.Find("Elements/MotherShip/Value").GetComponent<Text>().text = (xpEarned > 0 ? "<size=16>+</size>" : string.Empty) + xpEarned;

		tBottom.Find("Elements/MotherShip").gameObject.SetActive(wasUsed);
	}

	private void prepare()
	{
		Transform tVictory = tPanel.Find("Header/Victory");
		tVictory.gameObject.SetActive(false);
		Transform tDefeat = tPanel.Find("Header/Defeat");
		tDefeat.gameObject.SetActive(false);

		Transform tBase = (attackerWon ? tVictory : tDefeat);
		tBase.gameObject.SetActive(true);
		tTop = tBase.Find("Top");
		tCenter = tBase.Find("Center");
		tLeftWing = tBase.Find("Left Wing/Image");
		tRightWing = tBase.Find("Right Wing/Wrapper/Image");
		tFire = tBase.Find("Fire");
		tFeathers = tBase.Find("Feathers");

		tPanel.GetComponent<CanvasGroup>().alpha = 0;

		// The top block starts higher by half the panel height minus 189; with a height of 800
		// that is 211. runAnim moves it back by iniTopPosition minus its current position.
		float diffH = wSize.y / 2 - 189;
		iniTopPosition = tTop.localPosition;
		tTop.localPosition += new Vector3(0, diffH);

		tCenter.GetComponent<CanvasGroup>().alpha = 0;
		tCenter.localScale = Vector3.zero;
		tCenter.Find("Light").localScale = Vector3.zero;

		// Wings start turned 40 degrees, at half scale and offset by (-118, -150). runAnim later
		// turns them back to 0, moves them by (118, 150) and scales them to 1.
		tLeftWing.localEulerAngles = new Vector3(0, 0, 40);
		tLeftWing.localScale = new Vector3(0.5f, 0.5f, 1);
		tLeftWing.localPosition += new Vector3(-118, -150, 1);
		tRightWing.localEulerAngles = new Vector3(0, 0, 40);
		tRightWing.localScale = new Vector3(0.5f, 0.5f, 1);
		tRightWing.localPosition += new Vector3(-118, -150, 1);

		tFire.localScale = Vector3.zero;
		tFeathers.GetComponent<CanvasGroup>().alpha = 0;

		tMiddle.Find("Medals").GetComponent<CanvasGroup>().alpha = 0;

		tLoot.Find("Wrapper").GetComponent<CanvasGroup>().alpha = 0;
		// The loot lines start one panel width off opposite sides, and runAnim moves them back by
		// the same width.
		tLoot.Find("Top Line").transform.localPosition += new Vector3(wSize.x, 0);
		tLoot.Find("Bottom Line").transform.localPosition -= new Vector3(wSize.x, 0);
		tLoot.Find("League").GetComponent<CanvasGroup>().alpha = 0;

		// Bottom starts at world y 0 and is later moved up by 118.
		tBottom.position = new Vector3(tBottom.position.x, 0);
		tBottom.Find("Elements").GetComponent<CanvasGroup>().alpha = 0;
		tBottom.Find("Shadow").localPosition += new Vector3(wSize.x, 0);

		if (attackerWon)
			prepareVictory(tBase);
		else
			prepareDefeat(tBase);

		tTop.Find("Damage").GetComponent<Text>().text = totalDamage + "%";
	}

	private void prepareVictory(Transform tBase)
	{
		RectTransform rect = tLoot.Find("Bottom Line").GetComponent<RectTransform>();

		if (hasLeagueBonus)
		{
			// The league text starts transparent and at 2.5 times its size. runAnim fades it in
			// and scales it to 1.
			tLoot.Find("League/Text").GetComponent<Text>().color = UIColor.getAlpha(0);
			tLoot.Find("League/Text").transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);

			// With a league bonus the bottom line is 460 wide instead of 580.
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 460);
		}
		else
		{
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 580);
		}

		tTop.Find("Result").GetComponent<Text>().text = Language.get("combat.victory");

		tCenter.Find("Light").localEulerAngles = new Vector3(0, 0, 50);

		tCenterLeft = tBase.Find("Center Left");
		tCenterLeft.localEulerAngles = Vector3.zero;
		// The two center halves start half a panel width plus 5 outside their places, and
		// runVictory moves them back by that amount.
		tCenterLeft.localPosition += new Vector3((wSize.x / 2) + 5, 0);
		tCenterRight = tBase.Find("Center Right");
		tCenterRight.localEulerAngles = Vector3.zero;
		tCenterRight.localPosition -= new Vector3((wSize.x / 2) + 5, 0);
	}

	private void prepareDefeat(Transform tBase)
	{
		tTop.Find("Result").GetComponent<Text>().text = Language.get("combat.defeat");

		RectTransform rect = tLoot.Find("Bottom Line").GetComponent<RectTransform>();
		rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 580);
	}

	private void runAnim()
	{
		// Later timings chain from here. On victory topBase is 0.6, resBase is 2.25, middleBase is
		// 2.45 and bottomBase is 2.85. On defeat topBase becomes 0.1, which gives resBase 2.05 and
		// middleBase 2.25.
		float timeFirstAnim = 0.6f;

		AnimationManager.addFade(tPanel.gameObject, timeFirstAnim, true);

		float topBase = timeFirstAnim;

		AnimationManager.addFade(tCenter.gameObject, .5f + topBase, topBase, true);
		AnimationManager.addScale(tCenter.gameObject, .5f + topBase, topBase, 1);
		AnimationManager.addMove(tTop.gameObject, 1.10f + topBase, .60f + topBase, iniTopPosition - tTop.localPosition);

		float resBase = 0;

		if (attackerWon)
			resBase = runVictory(topBase);
		else
		{
			// Lowering topBase also moves the wing timings below, which add topBase again.
			topBase -= 0.5f;
			resBase = runDefeat(topBase);
		}

		AnimationManager.addRotation(tLeftWing.gameObject, resBase, 1.30f + topBase, new Vector3(0, 0, 0));
		AnimationManager.addMove(tLeftWing.gameObject, resBase, 1.10f + topBase, new Vector3(118, 150, 0));
		AnimationManager.addScale(tLeftWing.gameObject, resBase, 1.10f + topBase, 1);
		AnimationManager.addRotation(tRightWing.gameObject, resBase, 1.30f + topBase, new Vector3(0, 0, 0));
		AnimationManager.addMove(tRightWing.gameObject, resBase, 1.10f + topBase, new Vector3(118, 150, 0));
		AnimationManager.addScale(tRightWing.gameObject, resBase, 1.10f + topBase, 1);

		// The fire and feathers timings begin 0.4 before resBase.
		AnimationManager.addScale(tFire.gameObject, resBase + .5f, resBase - .4f, 1.3f);
		AnimationManager.addFade(tFeathers.gameObject, resBase + .5f, resBase - .4f, true);

		float middleBase = resBase + .2f;
		AnimationManager.addMove(tLoot.Find("Top Line").gameObject, .3f + middleBase, middleBase, new Vector3(-wSize.x, 0));
		AnimationManager.addMove(tLoot.Find("Bottom Line").gameObject, .3f + middleBase, middleBase, new Vector3(wSize.x, 0));
		AnimationManager.addFade(tLoot.Find("Wrapper").gameObject, .7f + middleBase, .3f + middleBase, true);

		AnimationManager.addFade(tMiddle.Find("Medals").gameObject, 1.10f + middleBase, .5f + middleBase, true);

		if (attackerWon && hasLeagueBonus)
		{
			AnimationManager.addFade(tLoot.Find("League").gameObject, .7f + middleBase, .1f + middleBase, true);
			AnimationManager.addFade(tLoot.Find("League/Text").gameObject, 1.9f + middleBase, 1.0f + middleBase, true);
			AnimationManager.addScale(tLoot.Find("League/Text").gameObject, 1.9f + middleBase, 1.0f + middleBase, 1);
		}

		float bottomBase = middleBase + .4f;
		AnimationManager.addMove(tBottom.gameObject, .5f + bottomBase, bottomBase, new Vector3(0, 118));
		AnimationManager.addMove(tBottom.Find("Shadow").gameObject, .8f + bottomBase, .4f + bottomBase, new Vector3(-wSize.x, 0));
		AnimationManager.addFade(tBottom.Find("Elements").gameObject, 1.5f + bottomBase, .7f + bottomBase, true);

		if (attackerWon)
		{
			float heliBase = middleBase + 0.8f;
			AnimationManager.addRotation(tCenter.Find("Light").gameObject, heliBase + 0.6f, heliBase, Vector3.zero);
			AnimationManager.addScale(tCenter.Find("Light").gameObject, heliBase + 0.6f, heliBase, 1);

			if (hasLeagueBonus)
			{
				float lootBase = middleBase + 1f;
				// The loot texts are animated toward finalLoot, which only setLeagueBonus sets.
				AnimationManager.addChangeValue(tLoot.Find("Wrapper/Values/Metal"), lootBase + .8f, lootBase, finalLoot.metal);
				AnimationManager.addChangeValue(tLoot.Find("Wrapper/Values/Diamond"), lootBase + .8f, lootBase, finalLoot.diamond);
				AnimationManager.addChangeValue(tLoot.Find("Wrapper/Values/Zion"), lootBase + .8f, lootBase, finalLoot.zion);
			}
		}

		// Invoke finds the method by name after resBase plus 0.5 seconds, so renaming
		// activateUpdate means it is never called.
		Invoke("activateUpdate", resBase + 0.5f);
	}

	private void activateUpdate()
	{
		// A short run interval makes run fire often enough for a smooth fire pulse.
		Game.instance.setRunInterval(.025f);
		runUpdate = true;
	}

	private float runVictory(float topBase)
	{
		AnimationManager.addMove(tCenterRight.gameObject, .6f + topBase, .3f + topBase, new Vector3((wSize.x / 2) + 5, 0, 0));
		AnimationManager.addMove(tCenterLeft.gameObject, .6f + topBase, .3f + topBase, new Vector3(-((wSize.x / 2) + 5), 0, 0));

		AnimationManager.addRotation(tCenterRight.gameObject, 1.10f + topBase, .3f + topBase, new Vector3(0, -180, 0));
		AnimationManager.addRotation(tCenterLeft.gameObject, 1.10f + topBase, .3f + topBase, new Vector3(0, 180, 0));

		return 1.65f + topBase;
	}

	private float runDefeat(float topBase)
	{
		return 1.95f + topBase;
	}

	public void run()
	{
		// Until activateUpdate runs, run does nothing.
		if (!runUpdate)
			return;

		fireAnimation();
	}

	public void close(bool toRegion)
	{
	}

	/// <summary>
	/// step cycles from 1 to 200. Alpha goes from about 1.0 down to 0.8 at step 100 and back to 1.0
	/// at step 200. Over the same steps the scale goes from about 1.3 to 1.25 and back to 1.3.
	/// </summary>
	private void fireAnimation()
	{
		Image imgFire = tFire.GetComponent<Image>();

		Color colorFire = imgFire.color;

		float total = 100;
		float maxScale = 1.25f;

		colorFire.a = .8f;

		if (step <= total)
		{
			colorFire.a += ((1 - (step / total)) * 0.2f);

			maxScale = maxScale + ((1 - (step / total)) * 0.05f);
		}
		else
		{
			colorFire.a += ((step - total) / total) * 0.2f;

			maxScale = maxScale + (((step - total) / total) * 0.05f);
		}

		imgFire.color = colorFire;

		imgFire.transform.localScale = new Vector3(maxScale, maxScale, 1);

		// After step 200 the counter wraps to 1, and the pulse repeats.
		if ((step += 1) > total * 2)
			step = 1;
	}

	public void onClose()
	{
		// Disabling the button stops further clicks from running onClose again.
		tPanel.Find("Close").GetComponent<Button>().enabled = false;

		if (Game.instance.userId == 0)	// Change to test
			CombatController.instance.resetTest(); // Change to test
		else							// Change to test
			Game.instance.changeToRegion();	
	}
}
