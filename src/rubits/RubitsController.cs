using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.EventSystems;

public class RubitsController : LazyModalBaseController
{

	public static RubitsController instance;

	private IAPManager iapManager;

	private GameObject goLoading;

	private GameObject goPendingProduct;

	private ScrollRect scrollRect;

	private bool hasButtonsActive = true;

	void Awake()
	{
		instance = this;
	}

	public override void open()
	{
		base.open();

		if (!canOpen)
		{
			return;
		}

		refreshPendingOrder();
		scrollRect.horizontalNormalizedPosition = 0;
	}

	protected override bool init()
	{
		section = SectionEnum.RUBITS;

		setTitle("rubits.title");

		scrollRect = tPanel.Find("ScrollView").GetComponent<ScrollRect>();

		goLoading = tPanel.Find("Loading").gameObject;
		goLoading.SetActive(true);

		goPendingProduct = tPanel.Find("Pending").gameObject;
		goPendingProduct.GetComponent<Text>().text = Language.get("rubits.product.pending");
		goPendingProduct.SetActive(false);

		// Remove all contents first!
		Transform tContents = tPanel.Find("ScrollView/Contents");
		for(int i = tContents.childCount - 1; i >= 0; i--)
		{
			Destroy(tContents.GetChild(i).gameObject);
		}

		// Get iapManager
		iapManager = Game.instance.getIAPManager();

		// Check if sub sections are loaded, if not wait
		if (iapManager.isReady())
		{
			setPackageCards();
			goLoading.SetActive(false);
		}

		return true;
	}

	// Set the package cards, adding promotions
	private void setPackageCards()
	{
		decimal minRubitPrice = 0;

		Object prefCard = Resources.Load ("Prefabs/RubitCard");
		Transform tContents = tPanel.Find("ScrollView/Contents");

		UnityEngine.U2D.SpriteAtlas packageIcons = Resources.Load<UnityEngine.U2D.SpriteAtlas>("Rubits/RubitsPackagesAtlas");

		List<CfgRubitsPackage> packages = iapManager.getRubitsPackages();
		foreach (CfgRubitsPackage package in packages) {
			GameObject goCard = (GameObject) Instantiate(prefCard, Vector3.zero, Quaternion.identity);
			Transform card = goCard.transform;

			card.name = package.getCode();
			card.SetParent(tContents);
			// SetParent keeps the world transform by default, so the scale is reset to one
			// afterwards.
			card.localScale = Vector3.one;

			card.Find("Title").GetComponent<Text>().text = Language.get("rubits." + package.getCode() + ".name");
			card.Find("Sub Title/Text").GetComponent<Text>().text = NumberUtils.format(package.getRubits());
			card.Find("Price/Text").GetComponent<Text>().text = package.getPriceString();

			Image iImageBase = card.Find("Image").GetComponent<Image>();
			iImageBase.sprite = General.getSprite(packageIcons, package.getCode());
			iImageBase.SetNativeSize();

			decimal realPrice = package.getPricePerRubit();
			// The reference price per rubit is taken from the first package only, and only while
			// it is still zero. A later package shows a promo only when it is cheaper per rubit
			// than that reference. A zero per-rubit price leaves the reference unset, so the next
			// package becomes the reference.
			if(minRubitPrice == 0 || realPrice >= minRubitPrice)
			{
				card.Find("Promo").gameObject.SetActive(false);
			
				if(minRubitPrice == 0)
				{
					minRubitPrice = realPrice;
				}
			}
			else
			{
				
				// This is the discount against the reference. For example, a reference of 0.10 and
				// a price of 0.08 give (1 - 0.8) * 100 = 20%.
				int promotion = Mathf.RoundToInt((float)(1.0M - realPrice / minRubitPrice) * 100);
				card.Find("Promo/Text").GetComponent<Text>().text = "<size=12>" + Language.get("rubits.promo") + "</size> " + promotion + "%";
			}

			// Each listener captures this card's own config id.
			int cfgId = package.getCfgId();
			setListener(card, delegate {click(cfgId);});
		}
	}

	// Called from IAP manager when IAP is ready to be used
	public void onIAPReady()
	{
		// A null goLoading means init has not run yet, and init will build the cards itself if IAP
		// is ready.
		if(goLoading == null)
		{
			return;
		}

		// The loading object is still active only while the cards have not been built, so they are
		// never built twice.
		if(goLoading.activeSelf)
		{
			setPackageCards();
			goLoading.SetActive(false);
		}
	}

	private void click(int cfgId)
	{
		// If it has a pending product, do nothing
		if(iapManager.hasPendingProduct())
		{
			return;
		}

		if(Game.instance.getIAPManager().buy(cfgId))
		{
			NotificationManager.add(Language.get("rubits.notification.product.pending"));
			Server.instance.config.setRubitsAccessed(true);

			close(true);
		}
		else
		{
			// A refused purchase refreshes the pending state and buttons instead of closing the
			// panel.
			refreshPendingOrder();
		}	
	}

	// Refresh pending order section and buttons
	public void refreshPendingOrder()
	{
		// If IAP isn't loaded yet or panel is closed, do nothing
		if(goLoading == null || !tPanel.gameObject.activeSelf)
		{
			return;
		}

		// Compare current state vs already set state
		// If state has remained the same, nothing to do
		bool pending = iapManager.hasPendingProduct();
		// hasButtonsActive already equals !pending, so the buttons are in the right state and are
		// left untouched.
		if(hasButtonsActive != pending)
		{
			return; 
		}
		hasButtonsActive = !pending;

		// Set gray scale material if buttons must be deactivated
		Material material = pending ? General.grayScale : null;

		// Get product cards, activate/deactivate click and set grey scale
		Transform tContents = tPanel.Find("ScrollView/Contents");
		Button[] buttons = tContents.GetComponentsInChildren<Button>();
		foreach(Button button in buttons)
		{
			button.enabled = !pending;
			button.GetComponent<Image>().material = material;
			button.transform.Find("Price").GetComponent<Image>().material = material;
		}

		// Activate/deactivate pending message
		goPendingProduct.SetActive(pending);
	}
}
