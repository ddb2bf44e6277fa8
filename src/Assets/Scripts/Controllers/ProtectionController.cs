/*
 * A modal that lists shield packages as cards, shows whether protection is active with its
 * remaining time, and lets the player buy a package unless a cool-down is running. init builds one
 * card per package from a prefab. open computes the cool-down state, refreshes the header and
 * cards, then calls run to fill the timers at once. Each run call updates both countdowns and,
 * when one reaches its end, refreshes the header or the cards. Cards and packages are looked up by
 * cfgId minus one, so ids must start at 1 and follow list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProtectionController : LazyModalBaseController {
	/// <summary>
	/// Header countdown, visible only while protection is active.
	/// </summary>
	private Text txRemainingTimer;
	/// <summary>
	/// Subtitle of the last bought package's card, set by setCardStatus during cool-down and
	/// rewritten by updateCoolDownTimer.
	/// </summary>
	private Text txCoolDownSubTitle;

	private bool withProtection;
	private bool inCoolDown;

	private List<Transform> elements;
	private List<CfgShieldPackage> packages;
	private Region region;
	private ScrollRect scrollRect;

	public override void open() {
		base.open();
		if (!canOpen) return;
		// Must be set before updateCards, which reads it to decide whether cards are locked.
		inCoolDown = region.getProtectionCoolDownLeft() > 0;
		updateProtectionStatus();
		updateCards();
		run();
		scrollRect.horizontalNormalizedPosition = 0;
	}

	private void updateCards() {
		foreach (CfgShieldPackage package in packages) {
			// For example, cfgId 3 maps to the third card created in init.
			Transform tPackage = elements[package.getCfgId() - 1];
			// During cool-down every card is disabled and grayed, and only the last bought package
			// shows the time left.
			if (inCoolDown) setCardStatus(tPackage, package, false, region.getProtectionLastPackage() == package.getCfgId());
			else setCardStatus(tPackage, package, true, false);
		}
	}

	private void setCardStatus(Transform tPackage, CfgShieldPackage package, bool status, bool coolDown) {
		// A null material restores default rendering, while grayScale marks a disabled card.
		Material material = status ? null : General.grayScale;
		tPackage.GetComponent<Button>().enabled = status;
		foreach (Image image in tPackage.GetComponentsInChildren<Image>()) {
			image.material = material;
		}
		Text txTitle = tPackage.Find("Title").GetComponent<Text>();
		Text txSubTitle = tPackage.Find("Sub Title/Text").GetComponent<Text>();

		if (coolDown) {
			txCoolDownSubTitle = txSubTitle;
			txTitle.text = Language.get("protection.coolDown");
			txTitle.color = UIColor.ORANGE;
			txSubTitle.text = NumberUtils.secondsToTime(region.getProtectionCoolDownLeft(), 3);
			txSubTitle.color = UIColor.ORANGE;
		}
		else {
			txTitle.text = Language.get("protection.title", package.getDays().ToString());
			txTitle.color = UIColor.CYAN;
			txSubTitle.text = Language.get("protection.coolDown.days", package.getCooldownDays().ToString());
			txSubTitle.color = UIColor.CYAN;
		}
	}

	/// <summary>
	/// Needs txCoolDownSubTitle from an earlier setCardStatus call with coolDown true.
	/// </summary>
	private void updateCoolDownTimer(int coolDownLeft) {
		txCoolDownSubTitle.text = NumberUtils.secondsToTime(coolDownLeft, 3);
	}

	protected override bool init() {
		section = SectionEnum.PROTECTION;
		packages = CfgShieldPackageDao.get();
		region = Region.instance;
		scrollRect = tPanel.Find("ScrollView").GetComponent<ScrollRect>();

		txRemainingTimer = tPanel.Find("Header/Time").GetComponent<Text>();
		tPanel.Find("Details/Text").GetComponent<Text>().text = Language.get("protection.details", System.Environment.NewLine);
		tPanel.Find("Footer").GetComponent<Text>().text = Language.get("protection.footer", System.Environment.NewLine);

		Object prefab = Resources.Load("Prefabs/ProtectionCard");
		Transform tContents = tPanel.Find("ScrollView/Contents");
		// Removes any cards already under Contents so that only cards built below remain.
		for (int i = tContents.childCount - 1; i >= 0; i--) {
			Destroy(tContents.GetChild(i).gameObject);
		}
		elements = new List<Transform>();
		foreach (CfgShieldPackage package in packages) {
			GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
			Transform tPackage = go.transform;
			tPackage.name = package.getCode();
			tPackage.SetParent(tContents);
			tPackage.localScale = Vector3.one;
			tPackage.Find("Price/Text").GetComponent<Text>().text = NumberUtils.format(package.getRubitsPrice());

			Image image = tPackage.Find("Image/Image").GetComponent<Image>();
			image.sprite = Resources.Load<Sprite>("Protection/" + package.getCode());

			// Each delegate captures its own copy of the id.
			int cfgId = package.getCfgId();
			setListener(tPackage, delegate { click(cfgId); });

			elements.Add(tPackage);
		}
		return true;
	}

	public override void run() {
		if (withProtection) {
			if (region.isProtectionActive()) {
				txRemainingTimer.text = NumberUtils.secondsToTime(region.getProtectionLeft());
			}
			else {
				updateProtectionStatus();
			}
		}
		if (inCoolDown) {
			int coolDownLeft = region.getProtectionCoolDownLeft();
			if (coolDownLeft > 0) {
				updateCoolDownTimer(coolDownLeft);
			}
			else {
				// Cool-down is over, so the cards are re-enabled with their normal texts.
				inCoolDown = false;
				updateCards();
			}
		}
	}

	private void updateProtectionStatus() {
		withProtection = region.isProtectionActive();
		Material material;
		string strStatus;
		if (withProtection) {
			tPanel.Find("Header/Time").gameObject.SetActive(true);
			strStatus = Language.get("protection.active");
			material = null;
		}
		else {
			tPanel.Find("Header/Time").gameObject.SetActive(false);
			strStatus = Language.get("protection.inactive");
			material = General.grayScale;
		}
		Image[] images = tPanel.Find("Header").GetComponentsInChildren<Image>();
		foreach (Image image in images) {
			image.material = material;
		}
		tPanel.Find("Header/Status/Text").GetComponent<Text>().text = strStatus;
	}

	private void click(int cfgId) {
		CfgShieldPackage package = packages[cfgId - 1];
		// Clicks are refused while in cool-down, even though locked cards also have their buttons
		// disabled.
		if (inCoolDown) return;
		// The modal closes before the purchase is requested.
		close(true);
		region.buyProtection(package);
	}
}
