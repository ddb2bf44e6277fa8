using UnityEngine;
using UnityEngine.UI;

// Shows a price in a price panel: children Metal, Diamond, Zion, Rubits, each with a Text, shown only when that
// resource is part of the price (other children, like the Button of an upgrade price, are left alone).
public class PriceUtils {

	// amount and icon of the first resource of the price (metal, diamond, zion, rubits)
	public int uniqueValue;
	public Sprite uniqueIcon;

	private GameResources price;

	public PriceUtils(GameResources price) {

		this.price = price;

		if (price.metal > 0) {
			uniqueValue = price.metal;
			uniqueIcon = General.metalIcon;
		} else if (price.diamond > 0) {
			uniqueValue = price.diamond;
			uniqueIcon = General.diamondIcon;
		} else if (price.zion > 0) {
			uniqueValue = price.zion;
			uniqueIcon = General.zionIcon;
		} else if (price.rubits > 0) {
			uniqueValue = price.rubits;
			uniqueIcon = General.rubitIcon;
		}
	}

	public void setPrice(Transform tPrice) {
		setPrice(tPrice, null);
	}

	// what the player cannot pay from have is shown in red
	public void setPrice(Transform tPrice, GameResources have) {

		setResource(tPrice.Find("Metal"), price.metal, have == null || have.metal >= price.metal);
		setResource(tPrice.Find("Diamond"), price.diamond, have == null || have.diamond >= price.diamond);
		setResource(tPrice.Find("Zion"), price.zion, have == null || have.zion >= price.zion);
		setResource(tPrice.Find("Rubits"), price.rubits, have == null || have.rubits >= price.rubits);
	}

	private void setResource(Transform tResource, int value, bool affordable) {

		if (tResource == null) {
			return;
		}

		tResource.gameObject.SetActive(value > 0);

		if (value > 0) {
			Text text = tResource.Find("Text").GetComponent<Text>();
			text.text = NumberUtils.format(value);
			text.color = affordable ? UIColor.WHITE : UIColor.RED;
		}
	}

	// colour of the resource of uniqueValue
	public Color getResourceColor() {

		if (price.metal > 0) {
			return UIColor.METAL;
		} else if (price.diamond > 0) {
			return UIColor.DIAMOND;
		} else if (price.zion > 0) {
			return UIColor.ZION;
		}

		return UIColor.RUBITS;
	}
}
