/*
 * Sets up in-app purchases for the configured rubit packages and carries each purchase through a
 * server round trip before confirming it with the store. The constructor registers every package's
 * product id as a consumable and starts asynchronous Unity IAP initialization. OnInitialized then
 * keeps the controller and copies store metadata onto matching packages. A matching purchase is
 * parked in pendingProducts and reported to the server. parseServerResponse later finds it by
 * transaction id, credits the rubits and confirms it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager
    : IStoreListener
{
	/// <summary>
	/// Loaded once in the constructor; buy indexes it by packageId - 1, so package ids act as
	/// 1-based positions in this list.
	/// </summary>
	private List<CfgRubitsPackage> packages;
	private IStoreController controller;
	private IExtensionProvider extensions;
	/// <summary>
	/// Purchases awaiting a server answer; while non-empty, buy refuses new purchases and the
	/// rubits-accessed flag is not reset.
	/// </summary>
	private List<Product> pendingProducts = new List<Product>();

	public IAPManager()
    {
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		packages = CfgRubitsPackageDao.get();

		foreach(CfgRubitsPackage package in packages)
        {
			builder.AddProduct(package.getProductId(), ProductType.Consumable);
		}

		// Initialization completes later through OnInitialized or OnInitializeFailed; until then
		// isReady returns false.
		UnityPurchasing.Initialize(this, builder);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		this.controller = controller;
		this.extensions = extensions;

		foreach(Product product in controller.products.all)
        {
            foreach(CfgRubitsPackage package in packages)
            {
				// Every store product is compared with every package, so each package whose id
				// matches receives that product's metadata.
				if(product.definition.id == package.getProductId())
                {
					package.setProductData(product.metadata);
                }
            }
        }

		Game.getController<RubitsController>().onIAPReady();
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogWarning("IAPManager :: OnInitializeFailed :: InitializationFailureReason:" + error);
	}

	/// <summary>
	/// Products matching no package return Complete, so the store finishes them without contacting
	/// the server.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		Product product = args.purchasedProduct;

		foreach(CfgRubitsPackage package in packages)
        {
			if(product.definition.id == package.getProductId())
            {
				pendingProducts.Add(product);

				UnifiedReceipt unified = JsonUtility.FromJson<UnifiedReceipt>(product.receipt);
				// Store code 1 marks Google Play, which sends the purchaseToken from the nested
				// payload JSON; any other store sends the raw Payload.
				int store = unified.Store == "GooglePlay" ? 1 : 0;
				Game.getController<RubitsController>().refreshPendingOrder();

				if(store == 1)
                {
					AndroidPayload androidPayload = JsonUtility.FromJson<AndroidPayload>(unified.Payload);
					AndroidPayloadJson payload = androidPayload.getJSON();
					Server.send(ActionEnum.BUY_RUBITS, package.getCfgId(), store, unified.TransactionID, payload.purchaseToken);
                }
                else
                {
					Server.send(ActionEnum.BUY_RUBITS, package.getCfgId(), store, unified.TransactionID, unified.Payload);
                }

				// Pending leaves the transaction open until parseServerResponse calls
				// ConfirmPendingPurchase.
				return PurchaseProcessingResult.Pending;
            }
        }

		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
        // The flag is cleared only when no other purchase is still waiting on the server.
        if(!hasPendingProduct())
        {
			Server.instance.config.setRubitsAccessed(false);
		}
	}

	public List<CfgRubitsPackage> getRubitsPackages()
    {
		return packages;
    }

	public bool buy(int packageId)
    {
		// With packageId 1 this reads packages[0].
		string productId = packages[packageId - 1].getProductId();

		if(!isReady() || hasPendingProduct())
        {
			return false;
        }

		Product product = controller.products.WithID(productId);

		if(product == null || !product.availableToPurchase)
		{
			return false;
		}

		controller.InitiatePurchase(product);
		return true;
	}

	public bool isReady()
    {
		return controller != null && extensions != null;
    }

	/// <summary>
	/// A negative value leaves the purchase pending, and 0 confirms it without granting anything.
	/// For example, 500 adds GameResources(0, 0, 0, 500), shows a notification with the formatted
	/// 500, then confirms.
	/// </summary>
	public void parseServerResponse(int value, string transactionId)
    {
		if(value < 0)
        {
			return;
        }

		Product product = getPendingProduct(transactionId);

		if(product == null)
        {
			return;
        }

		if(value > 0)
        {
			Region.instance.addResources(new GameResources(0, 0, 0, value));
			NotificationManager.add(Language.get("rubits.notification.success", NumberUtils.format(value)));
        }
		
		// Confirming before removal closes the store transaction; the later check then sees
		// whether this was the last pending purchase.
		controller.ConfirmPendingPurchase(product);
		pendingProducts.Remove(product);

        if(!hasPendingProduct())
        {
			Server.instance.config.setRubitsAccessed(false);
			Game.getController<RubitsController>().refreshPendingOrder();
		}
	}

	public bool hasPendingProduct()
    {
		return pendingProducts.Count > 0;
    }

	private Product getPendingProduct(string transactionId)
    {
		// Returns the first product whose transactionID equals the id echoed by the server, or
		// null when none matches.
		foreach(Product product in pendingProducts)
        {
			if(product.transactionID == transactionId)
            {
				return product;
            }
        }

		return null;
    }

	/// <summary>
	/// JsonUtility shape of the Google Play receipt Payload; its json field holds a second JSON
	/// string that getJSON parses.
	/// </summary>
	public class AndroidPayload
    {
		public string json;
		public string signature;

		public AndroidPayloadJson getJSON()
        {
			return JsonUtility.FromJson<AndroidPayloadJson>(json);
        }
	}

	public class AndroidPayloadJson
    {
		public bool autoRenewing;
		public string orderId;
		public string packageName;
		public string productId;
		public string developerPayload;
		public string purchaseToken;
		public long purchaseTime;
		public int purchaseState;
	}
}
