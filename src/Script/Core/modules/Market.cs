/*
 * Reads trade settings, a profit multiplier and one ratio per resource, from game config and pairs
 * them with the market building and the region's market stock. trade checks that stock covers the
 * order and that the price can be paid, then reduces the stock and notifies the server.
 * Transaction holds the state for one selected resource. Its set method chooses the resource,
 * computes exchange ratios for two paying resources scaled by profit, and caps the slider by stock
 * and free storage. Its price and maximum helpers read that state, so set has to run first.
 */
using System.Globalization;
using UnityEngine;

public class Market
{
	public static readonly int ZION_LEVEL_REQUIRED = 5;

	private Building building;
	private GameResourcesRacio racio;
	private float profit;
	private Transaction transaction;

	public Market()
	{
		// Profit and ratios are read once here, so an existing Market keeps the values it started
		// with.
		profit = float.Parse(Game.instance.getCfgProperty(PropertyEnum.MARKET_PROFIT), CultureInfo.InvariantCulture);
		racio = new GameResourcesRacio
		(
			float.Parse(Game.instance.getCfgProperty(PropertyEnum.MARKET_RACIO_METAL), CultureInfo.InvariantCulture),
			float.Parse(Game.instance.getCfgProperty(PropertyEnum.MARKET_RACIO_DIAMOND), CultureInfo.InvariantCulture),
			float.Parse(Game.instance.getCfgProperty(PropertyEnum.MARKET_RACIO_ZION), CultureInfo.InvariantCulture)
		);

		building = Region.instance.getBuilding(Game.ID_MARKET);
		transaction = new Transaction(this);
	}

	public GameResourcesRacio getRacio()
    {
		return racio;
    }

	public float getProfit()
    {
		return profit;
	}

	public bool isUpgrading()
    {
		return building.isUpgrading();
    }

	public GameResources getAvailable()
    {
		return Region.instance.getMarketStock();
    }

	public GameResources getMaxCapacity()
    {
		return building.getCfg().getMarketCapacity(building.getLevel());
    }

	public Response trade(GameResources price, GameResources resources)
    {
		Response response = new Response();
		GameResources available = getAvailable();

		// The stock must cover the whole order, or the response returns with only what its
		// constructor set.
		if(!available.contains(resources))
        {
			return response;
        }

		if(Region.instance.canBuy(price, true))
        {
			// Reduces the fields of the stock object that getAvailable returned, before the server
			// is told of the trade.
			available.metal -= resources.metal;
			available.diamond -= resources.diamond;
			available.zion -= resources.zion;

			Server.send(ActionEnum.MARKET_TRADE, new object[] { price.metal, price.diamond, price.zion, resources.metal, resources.diamond, resources.zion });
			Region.instance.addMarketTrade(resources, price.sum());

			response.result = true;

			NotificationManager.add(Language.get("market.trade.notification"));
		} else
        {
			response.price = price;
		}

		return response;
    }

	public bool canTradeZion()
    {
		return building.getLevel() >= ZION_LEVEL_REQUIRED;
    }

	public int getRestockSecondsLeft()
		{
		return Region.instance.getMarketRestockLeft();
	}

	public Transaction getTransaction()
    {
		return transaction;
    }

	public class Transaction
	{
		private Market market;
		public bool isMetal;
		public bool isDiamond;
		public bool isZion;
		public bool maxAdjusted;
		public Sprite icon;
		public Sprite firstOptionIcon;
		public Sprite secondOptionIcon;
		public int maxValue;
		public int slideMaxValue;
		public float fillAmount;
		public float firstOptionRacio;
		public float secondOptionRacio;

		public Transaction(Market market)
        {
			this.market = market;
        }

		public void set(string name)
        {
			GameResources available = market.getAvailable();
			GameResources maxCapacity = market.getMaxCapacity();
			int freeStorage = 0;

			// Flags are cleared first so only the chosen resource stays set. Any name other than
			// "Metal" or "Diamond" selects zion.
			maxAdjusted = false;
			isMetal = false;
			isDiamond = false;
			isZion = false;

			if(name == "Metal")
            {
				isMetal = true;
				icon = General.metalIcon;
				maxValue = available.metal;
				fillAmount = maxValue / (float) maxCapacity.metal;
				freeStorage = Region.instance.getFreeStorage().metal;

				firstOptionIcon = General.diamondIcon;
				// The ratio is units of the paying resource per unit bought. Ratios of metal 1 and
				// diamond 5 give 0.2 diamond per metal, which becomes 0.25 after the profit step
				// with 1.25.
				firstOptionRacio = market.getRacio().metal / market.getRacio().diamond;

				// Below ZION_LEVEL_REQUIRED the zion option gets no icon. When zion itself is
				// selected, both options get icons regardless of level.
				secondOptionIcon = market.canTradeZion() ? General.zionIcon : null;
				secondOptionRacio = market.getRacio().metal / market.getRacio().zion;
            } else if(name == "Diamond")
            {
				isDiamond = true;
				icon = General.diamondIcon;
				maxValue = available.diamond;
				fillAmount = maxValue / (float)maxCapacity.diamond;
				freeStorage = Region.instance.getFreeStorage().diamond;

				firstOptionIcon = General.metalIcon;
				firstOptionRacio = market.getRacio().diamond / market.getRacio().metal;

				secondOptionIcon = market.canTradeZion() ? General.zionIcon : null;
				secondOptionRacio = market.getRacio().diamond / market.getRacio().zion;
			} else
            {
				isZion = true;
				icon = General.zionIcon;
				maxValue = available.zion;
				fillAmount = maxValue / (float) maxCapacity.zion;
				freeStorage = Region.instance.getFreeStorage().zion;

				firstOptionIcon = General.metalIcon;
				firstOptionRacio = market.getRacio().zion / market.getRacio().metal;

				secondOptionIcon = General.diamondIcon;
				secondOptionRacio = market.getRacio().zion / market.getRacio().diamond;
			}

			// Free storage caps the slider as well as stock: 500 in stock with 300 free gives
			// slideMaxValue 300 and maxAdjusted true.
			if(freeStorage < maxValue)
            {
				maxAdjusted = true;
				slideMaxValue = freeStorage;
            } else
            {
				maxAdjusted = false;
				slideMaxValue = maxValue;
            }

			// Profit scales both ratios before NumberUtils.ceil is applied with 3, and the price
			// helpers use these final values.
			firstOptionRacio = NumberUtils.ceil(firstOptionRacio * market.getProfit(), 3);
			secondOptionRacio = NumberUtils.ceil(secondOptionRacio * market.getProfit(), 3);
		}

		public GameResources firstOptionPrice(int buyQuantity)
        {
			// Rounded up, so at 0.25 buying 101 metal costs 26 diamond. Metal is paid for in
			// diamond; diamond and zion are paid for in metal.
			int valuePrice = Mathf.CeilToInt(buyQuantity * firstOptionRacio);

			return new GameResources
			(
				isDiamond || isZion ? valuePrice : 0,
				isMetal ? valuePrice : 0,
				0
			);
        }

		public GameResources secondOptionPrice(int buyQuantity)
        {
			// Metal and diamond are paid for in zion; zion is paid for in diamond.
			int valuePrice = Mathf.CeilToInt(buyQuantity * secondOptionRacio);

			return new GameResources
			(
				0,
				isZion ? valuePrice : 0,
				isMetal || isDiamond ? valuePrice : 0
			);
        }

		public GameResources buyResources(int value)
        {
			return new GameResources
			(
				isMetal ? value : 0,
				isDiamond ? value : 0,
				isZion ? value : 0
			);
        }

		public int getMaxFrom(GameResources resources, bool firstOption)
        {
			int currencySlide = 0;
			float currency;

			if(firstOption)
            {
				// The inverse of the price helpers: at 0.25, 40 diamond allows 160 metal, and the
				// result is then capped at slideMaxValue.
				currency = isMetal ? resources.diamond : resources.metal;
				currencySlide = Mathf.FloorToInt(currency / firstOptionRacio);
            } else
            {
				currency = isZion ? resources.diamond : resources.zion;
				currencySlide = Mathf.FloorToInt(currency / secondOptionRacio);
            }
				
			return currencySlide > slideMaxValue ? slideMaxValue : currencySlide;
        }
	}
}
