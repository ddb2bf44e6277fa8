/*
 * Shows the shield upgrade page of a defense. It opens only when the defense has a shield tab.
 * openShield fills the armor row with the current value, the gain at the next level and the
 * maximum, plus the next level's experience cost. showActions then sets the upgrade price, the
 * build or upgrade label and the requirement tip, and records requirementsNeeded, which onUpgrade
 * checks before paying. The first two tab headers hand over to DefenseController. run reopens the
 * page once an upgrade it was showing has stopped.
 */
using UnityEngine;
using UnityEngine.UI;



public class ShieldController : DefenseBaseController 
{
	private Transform tShield;

	protected override bool canOpenBase()
	{
		return hasShieldTab();
	}
	
	public override void open() 
	{
		base.open();

		// The shield view is filled only when the base open allowed opening and reported
		// everything in order.
		if(!canOpen || !allOk)
		{
			return;
		}

		openShield();		
		tShield.gameObject.SetActive(true);
	}

	protected override int getLevel()
	{
		return 0;
	}

	protected override void setInnerTitle(string code)
	{
		setTitle(Language.get("defense.details.shield.title", Language.get("defense." + code + ".name")), true);		
	}

	protected override bool init()
	{
		// Init section
		section = SectionEnum.DEFENSE_SHIELD_DETAILS;
		base.init();

		tShield = tPanel.Find("Tabs/Contents/Shield");

		// Set texts 
		tShield.Find("Text Section/Text").GetComponent<Text>().text = Language.get("defense.details.shield.desc");

		// Set labels
		tShield.Find("Details/Experience/Label").GetComponent<Text>().text = Language.get("defense.details.experience");

		// Set listeners
		setListener(tActions.Find("Upgrade/Price/Button"), delegate { onUpgrade(); });
		setListener(tActions.Find("Requirements/Requirement/Structure"), delegate { onRequirement(); });

		return true;
	}

	const int DETAILS_TAB = 0;
	const int UPGRADE_TAB = 1;

	protected override void openTab(Transform tTabHeader)
	{
		// Headers at index 0 and 1 close this page and reopen DefenseController on its details or
		// upgrade tab; any other index redraws the shield.
		switch(tTabHeader.GetSiblingIndex())
		{
			case DETAILS_TAB:
				openDefensesTab(true);
				break;
			case UPGRADE_TAB:
				openDefensesTab(false);
				break;
			default:
				openShield();
				break;
		}
	}

	/* REGULAR */
	public void openShield()
	{
		int level = defense.getShieldLevel();
		CfgShield cfgDefenseShield = defense.getCfgShield();

		int nextLevelDif = 0;

		int shieldArmorValue = cfgDefenseShield.getArmor(level);

		int maxLevel = cfgDefenseShield.getMaxLevel();
		int shieldArmorMax = cfgDefenseShield.getArmor(maxLevel);

		// Below max level the next level's armor gain and experience cost are shown; at max level
		// the gain stays 0 and the experience row is hidden.
		if (level < maxLevel)
		{
			GameResources priceNextLevel = cfgDefenseShield.getPrice(level + 1);
			
			nextLevelDif = cfgDefenseShield.getArmor(level + 1) - shieldArmorValue;

			tShield.Find("Details/Experience").gameObject.SetActive(true);
			tShield.Find("Details/Experience/Value").GetComponent<Text>().text = NumberUtils.format(priceNextLevel.getExperiencePoints());

		}
		else
		{
			tShield.Find("Details/Experience").gameObject.SetActive(false);
		}

		setShieldArmor(tShield.Find("Details/Armor"), "armor", shieldArmorValue, shieldArmorMax, nextLevelDif);
		showActions();
	}

	private void setShieldArmor (Transform detailsRow, string labelKey, int value, int maxValue, int dif)
	{
		// Set label
		detailsRow.Find("Label").GetComponent<Text>().text = Language.get("defense.details." + labelKey);

		// Activate row
		detailsRow.gameObject.SetActive(true);

		// Set info
		Transform tValueWrapper	= detailsRow.Find("Wrapper/Value Wrapper");
		tValueWrapper.Find("Value").GetComponent<Text>().text = NumberUtils.format(value);

		// Set +
		if (dif > 0)
		{
			tValueWrapper.Find("Plus").GetComponent<Text>().text = "+" + NumberUtils.format(dif);
			tValueWrapper.Find("Plus").gameObject.SetActive(true);
		}
		else
		{
			tValueWrapper.Find("Plus").gameObject.SetActive(false);
		}

		// Set progress bar
		Transform barWrapper = detailsRow.Find("Wrapper/Bar");

		// Both bars are scaled to the max-level armor; with value 40, dif 10 and max 100, Dif
		// fills 0.5 and Fill fills 0.4, so the 0.1 band shows the next level's gain.
		barWrapper.Find("Dif").GetComponent<Image>().fillAmount = (float)(value + dif) / maxValue;
		barWrapper.Find("Fill").GetComponent<Image>().fillAmount = (float)value / maxValue;
	}

	private void showActions()
	{
		bool showRequeriments = false;

		// Get shield level
		int shieldLevel = defense.getShieldLevel();

		// Check if it can be upgraded
		int maxLevel = defense.getCfgShield().getMaxLevel();
		CfgShield  cfgShield = defense.getCfgShield();
		
		// A fully upgraded shield hides the whole actions area, since there is no next level to
		// price.
		if (shieldLevel >= maxLevel)
		{
			tActions.gameObject.SetActive(false);
			return;
		}

		// Show it if it can be upgraded!
		tActions.gameObject.SetActive(true);

		// Get listing sections
		Transform tUpgrade = tActions.Find("Upgrade");
		GameObject goRequirements =	tActions.Find("Requirements").gameObject;

		CfgLevelInfo cfgLevelInfo = cfgShield.getLevelInfo(shieldLevel + 1);

		/* PRICE */
		Transform tPrice = tUpgrade.Find("Price");

		// Set price
		PriceUtils priceUtils = new PriceUtils(cfgLevelInfo.getPrice());
		priceUtils.setPrice(tPrice, Region.instance.getResources());

		// Set button
		Transform tButton = tPrice.Find("Button");
		Text txButton = tPrice.Find("Button/Text").GetComponent<Text>();
		
		// Set text
		txButton.text = Language.get("defense.details.button." + (shieldLevel == 0 ? "build" : "upgrade"));
		
		/* REQUIREMENTS */
		if (cfgShield.isFulfilled(shieldLevel + 1))
		{
			// onUpgrade reads this flag to decide between paying and playing the requirements
			// animation.
			requirementsNeeded = false;

			tButton.GetComponent<Image>().material = null;
		}
		else
		{
			requirementsNeeded = true;

			tButton.GetComponent<Image>().material = General.grayScale;

			// Set requeriment level
			int reqLevel = cfgShield.getLevelRequirements(shieldLevel + 1).getBuildingLevel();
			goRequirements.transform.Find("Requirement/Level/Text").GetComponent<Text>().text = reqLevel.ToString();
			
			// Set active the requeriments panel flag
			showRequeriments = true;
		}
		
		/* UI STATUS */
		if(showRequeriments)
		{
			// Show requeriments tip and price shifted
			tUpgrade.GetComponent<RectTransform>().anchoredPosition = new Vector3(-100, 0);
			goRequirements.SetActive(true);
		}
		else
		{
			// Center price
			tUpgrade.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
			goRequirements.SetActive(false);
		}
	}

	public override void run()
	{
		// Do not update anything if missile object is destroyed!
		if(defense == null)
		{
			return;
		}

		// When the view was showing an upgrade that the defense no longer reports, open redraws it
		// with the new level.
		if (isUpgrading && !defense.isUpgrading())
		{
			open();
		}
	}

	protected override void setImages(string code, int currentLevel, int shieldCurrentLevel)
	{
		base.setImages(code, currentLevel, shieldCurrentLevel);

		Image iShield = getSlot().Find("Shield").GetComponent<Image>();

		// The shield overlay on the slot shows only for a built shield (level above 0), tinted
		// with the defense's shield color.
		if (shieldCurrentLevel > 0)
		{
			iShield.gameObject.SetActive(true);
			iShield.color = defense.getShieldColor();
		}
		else
		{
			iShield.gameObject.SetActive(false);
		}
	}

	// Initialize upgrade process
	private void onUpgrade()
	{
		// If requirements are needed show a msg and do not proceed!
		if(requirementsNeeded)
		{
			// Check and show any needed requeriment
			checkRequirementsAnim();
			return;
		}
		
		// Try to improve defense
		Response response = defense.checkAndPayShield(Region.instance, true);

		// On success the structure is selected again and the page reopened, so the new shield
		// level is shown.
		if (response.result)
		{			
			// Reload defense details
			RegionController.instance.setStructureSelected(structure, true);
			open();
		}
		else
		{
			// On failure the response is parsed with onUpgrade as the mini modal's delegate.
			response.parse(new MiniModal.MiniModalDelegate(onUpgrade));
		}
	}

	// Go to defense to be able to unlock shield
	private void onRequirement()
	{
		// Get defense structure
		Defense structure = Region.instance.getDefense((byte)DefenseEnum.GENERATOR);

		// Switch to defense structure
		RegionController.instance.setStructureSelected(structure, true);

		// Open the building's details window
		GetComponent<DefenseController>().open();
	}

	private void openDefensesTab(bool isDetails)
	{
		// This page closes without returning to the region before the sibling DefenseController
		// opens the chosen tab.
		close(false);
		GetComponent<DefenseController>().open(isDetails);
	}
}
