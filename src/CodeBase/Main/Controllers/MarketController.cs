/*
 * Runs a market modal. On open it builds a fresh Market, then draws stock bars for metal, diamond
 * and, when the region has it, zion. An info panel switches between an upgrading view and a
 * restock countdown. Picking a resource clones its tile into a "Selected" slot, slides the trade
 * panel up and sets up one or two pay options. The quantity can come from the slider, the key pad
 * or a max button, and each path ends in onBuyChange, which prices the options. The onAnimation
 * lock and the slideChangeOutside flag are shared by these handlers. trade reads the quantity back
 * from the shown text, calls Market.trade, and closes the modal on success.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MarketController: LazyModalBaseController
{
	public MarketController() {}

	/// <summary>
	/// A new Market is made on every open, and all stock, price and transaction lookups go through
	/// it.
	/// </summary>
	private Market market;
	/// <summary>
	/// Created on the first onEdit and then kept; onEdit and slider moves only mark it for reset
	/// after that.
	/// </summary>
	private KeyNumPad keyNumPad;

	/// <summary>
	/// Cached result of market.isUpgrading(); run compares it with the live value to find the
	/// moment an upgrade ends.
	/// </summary>
	private bool isUpgrading;
	/// <summary>
	/// True while the key panel is slid in by -235, so closing the trade panel moves it back by
	/// +235 once and never twice.
	/// </summary>
	private bool isKeyPanelEnabled;
	private Transform tInfo;
	/// <summary>
	/// The original tile of the chosen resource, hidden at alpha 0 while its clone is shown; null
	/// when no trade is in progress.
	/// </summary>
	private Transform tSelected;
	private RectTransform rtTradePanel;
	private RectTransform rtKeyPanel;

	/// <summary>
	/// The countdown value from the last run; a rise between two runs means a restock happened.
	/// </summary>
	private int _restockSecondsLeft;

	public override void open()
	{
		base.open ();

		// Nothing is rebuilt unless opening is allowed; auto=true makes bars and panels snap to
		// their values instead of animating.
		if (!canOpen) {
			return;
		}

		market = new Market ();
		isUpgrading = market.isUpgrading ();
		updateResources (true);
		updatePanels (true);
	}

	protected override bool init()
	{
		// Returns false when the region has no market building, which stops setup; otherwise it
		// finds the panels, writes the localized step labels and wires every listener once.
		section = SectionEnum.MARKET;

		setStructure(Region.instance.getBuilding(Game.ID_MARKET));

		if (building == null) {
			return false;
		}

		setTitle("market.title");

		//-------------------------------------------
		//info panel
		tInfo = tPanel.Find("Info");

		//-------------------------------------------
		//key panel
		rtKeyPanel = tPanel.Find("Key Panel").GetComponent<RectTransform>();

		//-------------------------------------------
		//trade panel
		rtTradePanel = tPanel.Find("Trade Panel").GetComponent<RectTransform>();
		tPanel.Find("Available/Step 1").GetComponent <Text>().text = Language.get("market.step.first");
		rtTradePanel.Find("Step 2").GetComponent <Text>().text = Language.get("market.step.second");
		rtTradePanel.Find("Step 3").GetComponent <Text>().text = Language.get("market.step.third");
		rtTradePanel.Find("Quantity/Max Adjust").GetComponent <Text>().text = Language.get("market.maxAdjustment.regionCapacity");

		tInfo.gameObject.SetActive (true);
		rtTradePanel.gameObject.SetActive (true);

		//-------------------------------------------
		//set listeners
		sSlider = rtTradePanel.Find("Slider").GetComponent<Slider>();

		txBuy = rtTradePanel.Find ("Quantity/Wrapper/Value").GetComponent<Text> ();

		txBuyOptionOne = rtTradePanel.Find ("Pay/First Button/Value").GetComponent<Text> ();
		txBuyOptionTwo = rtTradePanel.Find ("Pay/Second Button/Value").GetComponent<Text> ();

		setResourceListeners (tPanel.Find ("Available/Metal"));
		setResourceListeners (tPanel.Find ("Available/Diamond"));
		setResourceListeners (tPanel.Find ("Available/Zion"));

		// Index 0 and 1 pick the pay option: onTrade stores it for trade, and onMaxClick turns
		// index 0 into true for getMaxFrom.
		setTradeListeners (rtTradePanel.Find ("Pay/First Button"), 0);
		setTradeListeners (rtTradePanel.Find ("Pay/Second Button"), 1);

		setListener (rtTradePanel.Find ("Quantity/Edit Button"), onEdit);
		sSlider.onValueChanged.AddListener (onSlideChange);

		return true;
	}

	private void setResourceListeners(Transform tResource)
	{
		// A tile click opens the trade panel for that resource; its Info child opens a tooltip
		// that explains why the tile is disabled.
		setListener (tResource, () => onResource (tResource));
		setListener (tResource.Find("Info"), () => openTooltip(tResource.Find("Info")));
	}

	private void setTradeListeners(Transform tButton, int value)
	{
		setListener (tButton, () => onTrade(value));
		setListener (tButton.Find ("Max Button"), () => onMaxClick(value));
	}

	private void openTooltip(Transform tElement)
	{
		string title;
		// The resource is chosen by the parent tile's name, and anything other than Metal or
		// Diamond counts as zion. The default message is noStock; it becomes noCapacity when the
		// market has stock. For zion the level requirement overrides both.
		string msg = Language.get ("market.tooltip.noStock");
		GameResources res = market.getAvailable ();

		if (tElement.parent.name == "Metal") {
			title = Language.get ("resource.metal.name");

			if (res.metal > 0) {
				msg = Language.get ("market.tooltip.noCapacity");
			}
		} else if (tElement.parent.name == "Diamond") {
			title = Language.get ("resource.diamond.name");

			if (res.diamond > 0) {
				msg = Language.get ("market.tooltip.noCapacity");
			}
		} else { //Zion
			title = Language.get ("resource.zion.name");

			if (res.zion > 0) {
				msg = Language.get ("market.tooltip.noCapacity");
			}

			if (!market.canTradeZion ()) {
				msg = Language.get ("market.tooltip.zionRequirement", new string[] { Market.ZION_LEVEL_REQUIRED.ToString() });
			}
		}

		Tooltip.instance.open (title, msg, tElement);
	}

	private void updateResources(bool auto)
	{
		// Each bar gets market stock, market capacity and the region's free storage. The zion tile
		// is hidden when the region has no zion. When it is clickable but zion can't be traded
		// yet, the info icon replaces its count.
		GameResources available = market.getAvailable ();
		GameResources maxAvailable = market.getMaxCapacity ();
		GameResources freeStorage = Region.instance.getFreeStorage ();

		updateResource ("Metal", available.metal, maxAvailable.metal, freeStorage.metal, auto);
		updateResource ("Diamond", available.diamond, maxAvailable.diamond, freeStorage.diamond, auto);

		Transform tZion = tPanel.Find ("Available/Zion");

		if (Region.instance.hasZion ()) {
			tZion.gameObject.SetActive (true);

			if (updateResource ("Zion", available.zion, maxAvailable.zion, freeStorage.zion, auto) && !market.canTradeZion()) {
				availableTooltipStatus (tZion, true);
			}
		} else {
			tZion.gameObject.SetActive (false);
		}
	}

	private void availableTooltipStatus(Transform tElement, bool status)
	{
		// Info icon and Available count are shown one at a time: status true shows the icon and
		// hides the number.
		tElement.Find ("Info").gameObject.SetActive (status);
		tElement.Find ("Available").gameObject.SetActive (!status);
	}

	private bool updateResource(string resLabel, int available, int maxFromMarket, int maxFromRegion, bool auto)
	{
		Transform tBase = tPanel.Find ("Available/" + resLabel);

		// Fill fraction, for example 300 of 1200 gives 0.25; it is 0 when market capacity is 0, so
		// there is no division by zero.
		float value01 = maxFromMarket > 0 ? (float)available / (float)maxFromMarket : 0;
		Image iFill = tBase.GetComponent<Image> ();

		// The tile is grayed and disabled when stock, market capacity or region space is zero, or
		// during an upgrade. The info icon appears only when the cause is not the upgrade. The
		// method returns whether the button ended up enabled.
		if (maxFromMarket == 0 || available == 0 || maxFromRegion == 0 || isUpgrading) {
			iFill.material = General.grayScale;
			tBase.GetComponent<Button> ().enabled = false;
			availableTooltipStatus (tBase, !isUpgrading);
		} else {
			iFill.material = null;
			tBase.GetComponent<Button> ().enabled = true;
			availableTooltipStatus (tBase, false);
		}

		// auto writes the values at once; otherwise the count animates over 1.5 and the fill over
		// 1.35.
		if (auto) {
			tBase.Find ("Available").GetComponent<Text> ().text = NumberUtils.format (available);
			tBase.Find ("Fill").GetComponent<Image> ().fillAmount = value01;
		} else {
			AnimationManager.addChangeValue (tBase.Find ("Available"), 1.5f, available);
			AnimationManager.addChangeFill (tBase.Find ("Fill"), 1.35f, value01);
		}

		return tBase.GetComponent<Button> ().enabled;
	}

	private void updatePanels(bool auto)
	{
		// Returns the view to resource selection. Any clone left from an unfinished trade is
		// destroyed and its tile shown again, then upgrading or restock info is chosen.
		if (tSelected != null) {
			tSelected.gameObject.GetComponent<CanvasGroup> ().alpha = 1;
			tSelected = null;

			UnityEngine.Object.Destroy (tPanel.Find ("Selected Wrapper/Selected").gameObject);
		}

		tPanel.Find ("Available").GetComponent<CanvasGroup> ().alpha = 1;
		tPanel.Find ("Available/Step 1").GetComponent<Text> ().gameObject.SetActive(!isUpgrading);

		if (isUpgrading) {
			if (auto) {
				tPanel.Find ("Info/P@P").GetComponent<CanvasGroup> ().alpha = 1;
				tPanel.Find ("Info/Ship").GetComponent<Image> ().color = UIColor.FADED;
			} else {
				AnimationManager.addFade (tPanel.Find ("Info/Ship").gameObject, 0.2f, false);
				AnimationManager.addFade (tPanel.Find ("Info/P@P").gameObject, 0.3f, 0.1f, true);
			}

			showInfo ("market.upgrading");
		} else {
			if (auto) {
				tPanel.Find ("Info/P@P").GetComponent<CanvasGroup> ().alpha = 0;
				tPanel.Find ("Info/Ship").GetComponent<Image> ().color = UIColor.WHITE;
			} else {
				AnimationManager.addFade (tPanel.Find ("Info/P@P").gameObject, 0.2f, false);
				AnimationManager.addFade (tPanel.Find ("Info/Ship").gameObject, 0.3f, 0.1f, true);
			}

			showInfo ("market.restock");
		}

		//-------------------------
		//Trade panel
		rtTradePanel.anchoredPosition = Vector3.zero;
		// The key panel keeps its y and goes back to x 0, its hidden spot, because onEdit slides
		// it by -235.
		rtKeyPanel.anchoredPosition = new Vector3(0, rtKeyPanel.anchoredPosition.y);
		isKeyPanelEnabled = false;

		// Step 2 is hidden through its text alpha because onResource fades it back in.
		Color color = tPanel.Find("Trade Panel/Step 2").GetComponent<Text>().color;
		color.a = 0;
		tPanel.Find("Trade Panel/Step 2").GetComponent<Text>().color = color;
		tPanel.Find ("Trade Panel/Slider").gameObject.SetActive (false);
	}

	private void showInfo(string key)
	{
		// The title and the description are each hidden when the key has no translation for them,
		// since getWithNull then returns null.
		string title = Language.getWithNull (key + ".title");

		if (title == null) {
			tInfo.Find ("Panel/Title").gameObject.SetActive (false);
		} else {
			tInfo.Find ("Panel/Title").gameObject.SetActive (true);
			tInfo.Find ("Panel/Title").GetComponent<Text> ().text = title;
		}

		string description = Language.getWithNull (key + ".description");

		if (description == null) {
			tInfo.Find ("Panel/Description").gameObject.SetActive (false);
		} else {
			tInfo.Find ("Panel/Description").gameObject.SetActive (true);
			tInfo.Find ("Panel/Description").GetComponent<Text> ().text = description;
		}
	}

	public override void run()
	{
		// While upgrading, only the title is refreshed until the market says the upgrade is over.
		// Then everything is redrawn with animation, and the same call goes on to the countdown.
		if (isUpgrading) {
			if (isUpgrading != market.isUpgrading ()) {
				isUpgrading = market.isUpgrading ();

				updateTitle (true);
				updateResources (false);
				updatePanels (false);
			} else {
				updateTitle (false);

				return;
			}
		}

		int secondsLeft = market.getRestockSecondsLeft ();

		// The countdown normally falls; a rise, such as 3 to 3600, starts a new stock cycle, so
		// the bars are redrawn with animation.
		if (_restockSecondsLeft < secondsLeft) {
			//it means that value changed, and it's a time to update the resources
			updateResources (false);
		}

		_restockSecondsLeft = secondsLeft;
		updateRestock ();
	}

	private void updateRestock()
	{
		// Replaces the description that showInfo set with the formatted time left.
		string msg = Language.get ("market.restock.description", new string[] { NumberUtils.secondsToTime(_restockSecondsLeft) });
		tInfo.Find ("Panel/Description").GetComponent<Text> ().text = msg;
	}

	//------------------------------------------------
	//trade panel
	private bool onAnimation;
	private Slider sSlider;
	private Text txBuyOptionOne;
	private Text txBuyOptionTwo;
	private Text txBuy;
	/// <summary>
	/// The clone's local position before it moves, used to animate it back on close.
	/// </summary>
	private Vector3 _localSelectedIniPos;

	private void onResource(Transform tElement)
	{
		// The handler returns while the onAnimation lock is set. It sets the transaction from the
		// tile name, fills in the icons, and hides the second pay button when there is no second
		// icon.
		if (onAnimation) {
			return;
		}

		onAnimation = true;

		tSelected = tElement;
		Market.Transaction transaction = market.getTransaction ();
		transaction.set (tElement.name);

		//data
		rtTradePanel.Find ("Quantity/Wrapper/Icon").GetComponent<Image> ().sprite = transaction.icon;
		rtTradePanel.Find ("Quantity/Max Adjust").gameObject.SetActive (transaction.maxAdjusted);

		rtTradePanel.Find ("Pay/First Button/Icon").GetComponent<Image> ().sprite = transaction.firstOptionIcon;
		Sprite secondIcon = transaction.secondOptionIcon;

		if (secondIcon == null) {
			rtTradePanel.Find ("Pay/Second Button").gameObject.SetActive (false);
		} else {
			rtTradePanel.Find ("Pay/Second Button").gameObject.SetActive (true);
			rtTradePanel.Find ("Pay/Second Button/Icon").GetComponent<Image> ().sprite = secondIcon;
		}

		// The slider starts at 1, the full slideMaxValue. slideChangeOutside is cleared so that
		// the direct call below really prices the options.
		sSlider.value = 1;
		sSlider.gameObject.SetActive (true);

		slideChangeOutside = false;
		onSlideChange (sSlider.value);

		//-----------------------
		//selected
		Transform tSel = UnityEngine.Object.Instantiate<GameObject> (tElement.gameObject).transform;
		tSel.name = "Selected";
		tSel.SetParent (tPanel.Find ("Selected Wrapper"));
		tSel.GetComponent <Button>().enabled = false;

		tSel.GetComponent<Image> ().SetNativeSize ();
		tSel.localScale = Vector3.one;
		tSel.position = tElement.position;
		_localSelectedIniPos = tSel.localPosition;
		tSel.Find ("Available").GetComponent<Text>().text = NumberUtils.format (transaction.maxValue);
		tSel.Find ("Fill").GetComponent<Image>().fillAmount = transaction.fillAmount;

		setListener (tSel.Find ("Close"), onCloseTradePanel);

		//animation
		tSelected.gameObject.GetComponent<CanvasGroup> ().alpha = 0;

		// Moving by -localPosition puts the clone at the origin of Selected Wrapper.
		AnimationManager.addMove (tSel.gameObject, 0.5f, -tSel.localPosition);
		AnimationManager.addFade (tPanel.Find ("Available").gameObject, 0.3f, false);
		tPanel.Find ("Available").GetComponent<CanvasGroup> ().interactable = false;
		// The trade panel rises by its own height; onCloseTradePanel lowers it by the same amount.
		AnimationManager.addMove (rtTradePanel.gameObject, 0.5f, new Vector3 (0, rtTradePanel.sizeDelta.y, 0));
		rtTradePanel.Find ("Quantity/Edit Button").gameObject.SetActive (true);

		tSel.Find ("Close").GetComponent <Button>().enabled = true;
		AnimationManager.addFade (tSel.Find ("Close").gameObject, 0.7f, 0.5f, true);

		// This fade carries the callback that releases the onAnimation lock.
		AnimationManager.addFade (rtTradePanel.Find ("Step 2").gameObject, 0.8f, 0.5f, true)
			.setCallBack (clearAnimation);
	}

	/// <summary>
	/// Releases the lock that onResource, onCloseTradePanel and onEdit check before they start.
	/// </summary>
	private void clearAnimation()
	{
		onAnimation = false;
	}

	private void onCloseTradePanel()
	{
		// Undoes onResource: the clone goes back to its start and the tiles become interactable
		// again. The trade panel slides down, and the cleanup runs when that move ends.
		if (onAnimation) {
			return;
		}

		onAnimation = true;

		Transform tSel = tPanel.Find ("Selected Wrapper/Selected");
		AnimationManager.addMove (tSel.gameObject, 0.45f, _localSelectedIniPos - tSel.localPosition);
		tSel.Find ("Close").GetComponent <Button>().enabled = false;
		AnimationManager.addFade (tSel.Find ("Close").gameObject, 0.05f, false);

		tPanel.Find ("Available").GetComponent<CanvasGroup> ().interactable = true;
		AnimationManager.addFade (tPanel.Find ("Trade Panel/Step 2").gameObject, 0.1f, false);
		AnimationManager.addFade (tPanel.Find ("Available").gameObject, 0.5f, 0.2f, true);
		AnimationManager.addMove (rtTradePanel.gameObject, 0.5f, new Vector3 (0, -rtTradePanel.sizeDelta.y, 0))
			.setCallBack (afterCloseTradePanel);

		// Moves the key panel back only if it is out, so its moves always come in pairs.
		if (isKeyPanelEnabled) {
			AnimationManager.addMove (rtKeyPanel.gameObject, 0.3f, new Vector3 (235, 0));
			isKeyPanelEnabled = false;
		}
	}

	private void afterCloseTradePanel()
	{
		// Runs once the trade panel is down: hides the slider, shows the original tile again,
		// destroys the clone and releases the lock.
		sSlider.gameObject.SetActive (false);
		tSelected.gameObject.GetComponent<CanvasGroup> ().alpha = 1;
		tSelected = null;

		UnityEngine.Object.Destroy (tPanel.Find ("Selected Wrapper/Selected").gameObject);

		clearAnimation ();
	}

	/// <summary>
	/// Set around slider.value writes in onKeyPad and onMaxClick. onSlideChange then skips one
	/// event and clears the flag, so the typed or max quantity is not replaced by the slider's
	/// rounded product.
	/// </summary>
	private bool slideChangeOutside;
	private void onSlideChange(float value)
	{
		if (slideChangeOutside) {
			slideChangeOutside = false;

			return;
		}

		Market.Transaction transaction = market.getTransaction ();

		// Truncated product, for example 0.5 × 999 = 499.5 gives 499.
		int buyQuantity = (int) (value * transaction.slideMaxValue);
		txBuy.text = NumberUtils.format(buyQuantity);

		onBuyChange (transaction, buyQuantity);

		if (keyNumPad != null) {
			keyNumPad.markToReset ();
		}
	}

	private void onEdit()
	{
		// On first use a KeyNumPad is made, bound to txBuy and calling back onKeyPad. The Edit
		// button is hidden until onResource shows it again.
		if (onAnimation) {
			return;
		}

		onAnimation = true;
		isKeyPanelEnabled = true;

		if (keyNumPad == null) {
			keyNumPad = new KeyNumPad (rtKeyPanel.transform, txBuy);
			keyNumPad.setCallback (onKeyPad);
		} else {
			keyNumPad.markToReset();
		}

		AnimationManager.addMove (rtKeyPanel.gameObject, 0.3f, new Vector3 (-235, 0))
			.setCallBack (clearAnimation);

		rtTradePanel.Find ("Quantity/Edit Button").gameObject.SetActive (false);
	}

	public void onKeyPad(int buyQuantity)
	{
		Market.Transaction transaction = market.getTransaction ();

		slideChangeOutside = true;
		// Clamps to slideMaxValue: with a max of 500, an entry of 800 becomes 500, the text is
		// rewritten and the slider goes to 1. Otherwise only the slider moves to match.
		if (buyQuantity > transaction.slideMaxValue) {
			buyQuantity = transaction.slideMaxValue;

			txBuy.text = NumberUtils.format(buyQuantity);
			sSlider.value = 1;
		} else {
			sSlider.value = (float)buyQuantity / (float)transaction.slideMaxValue;
		}
		slideChangeOutside = false;

		onBuyChange (transaction, buyQuantity);
	}

	private void onBuyChange(Market.Transaction transaction, int buyQuantity)
	{
		// The first option is always priced, the second only while its button is active; a price
		// turns red when the region can't pay it.
		GameResources price = transaction.firstOptionPrice (buyQuantity);

		txBuyOptionOne.text = NumberUtils.format (price.sum());
		txBuyOptionOne.color = Region.instance.canBuy (price, false) ? UIColor.WHITE : UIColor.RED;

		if (rtTradePanel.Find ("Pay/Second Button").gameObject.activeSelf) {
			price = transaction.secondOptionPrice (buyQuantity);

			txBuyOptionTwo.text = NumberUtils.format (price.sum ());
			txBuyOptionTwo.color = Region.instance.canBuy (price, false) ? UIColor.WHITE : UIColor.RED;
		}
	}

	private void onMaxClick(int buttonIndex)
	{
		Market.Transaction transaction = market.getTransaction ();

		// Asks for the largest quantity the region's resources can pay with the chosen option. The
		// slider, the text and the prices are then set directly.
		int value = transaction.getMaxFrom (Region.instance.getResources(), buttonIndex == 0);

		slideChangeOutside = true;
		sSlider.value = (float)value / (float)transaction.slideMaxValue;
		slideChangeOutside = false;

		txBuy.text = NumberUtils.format(value);

		onBuyChange (transaction, value);
	}

	//----------------------
	private int _tradeOptionIndex;

	private void onTrade(int optionIndex)
	{
		_tradeOptionIndex = optionIndex;

		trade ();
	}

	public void trade()
	{
		Market.Transaction transaction = market.getTransaction();

		// The quantity is taken back from the shown text by dropping non-digits, so "1,250"
		// becomes 1250.
		int quantity = int.Parse(System.Text.RegularExpressions.Regex.Replace(txBuy.text, "\\D", ""));

		GameResources price;

		if (_tradeOptionIndex == 0) {
			price = transaction.firstOptionPrice(quantity);
		} else {
			price = transaction.secondOptionPrice(quantity);
		}

		Response response = market.trade (price, transaction.buyResources(quantity));

		if (response.result) {
			close (true);
		} else {
			// On failure, response.parse gets trade itself as its callback, which is why the
			// option index is kept in _tradeOptionIndex and not passed in.
			response.parse(trade);
		}
	}

	public override void close(bool closeToRegion)
	{
		// onResource turns off the Available group's interactability, so it is turned back on
		// before closing.
		tPanel.Find ("Available").GetComponent<CanvasGroup> ().interactable = true;

		base.close (closeToRegion);		
	}
}
