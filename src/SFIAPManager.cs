/*
 * Wraps Unity IAP for one non-consumable product. Start calls InitializePurchasing, which
 * registers the product and passes this object to UnityPurchasing.Initialize as the
 * IStoreListener. The store then calls OnInitialized, which stores the controller and extension
 * provider that the other methods check through IsInitialized, and fires
 * OnIAPManagerInitializedAction. BuyProduct starts a purchase whose outcome arrives in
 * ProcessPurchase or OnPurchaseFailed; either one invokes OnPurchaseCompletedAction once with the
 * product id and a success flag and then clears it, so a caller must register again before each
 * purchase. Prices are cached in PlayerPrefs so that GetProductPrice can answer before
 * initialization.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class SFIAPManager : MonoBehaviour, IStoreListener
{
	public static string RemoveAdsProductId = "battle_pong_ad_free";

	private IStoreController _storeController;
	private IExtensionProvider _storeExtensionProvider;

	public UnityAction OnIAPManagerInitializedAction;
	public UnityAction<string, bool> OnPurchaseCompletedAction;

	#region Singleton
	public static SFIAPManager Instance;
	/// <summary>
	/// Keeps the first instance alive across scene loads; any later copy destroys its own
	/// GameObject and returns before touching Instance.
	/// </summary>
	void Awake()
	{
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		Instance = this;
	}
	#endregion

	void Start()
	{
		if (_storeController == null)
		{
			InitializePurchasing();
		}
	}

	public void InitializePurchasing()
	{
		// Prevents a second UnityPurchasing.Initialize call once OnInitialized has stored both
		// store objects.
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		builder.AddProduct(RemoveAdsProductId, ProductType.NonConsumable);

		// Initialization is asynchronous: the result comes back through OnInitialized or
		// OnInitializeFailed on this listener.
		UnityPurchasing.Initialize(this, builder);
	}

	public bool IsInitialized()
	{
		// Both references are set together only in OnInitialized, so a failed initialization
		// leaves this false.
		return _storeController != null && _storeExtensionProvider != null;
	}
	
	void BuyProductInternal(string productId)
	{        
		if (IsInitialized())
		{
			Product product = _storeController.products.WithID(productId);

			// WithID yields null for an id not added in InitializePurchasing. That case, and
			// availableToPurchase being false, end here with only a log, so
			// OnPurchaseCompletedAction is not called.
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				_storeController.InitiatePurchase(product);
			}
			else
			{
				Debug.Log("BuyProductInternal: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductInternal FAIL. Not initialized.");
		}
	}

	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// Restoring goes through the Apple extension only on iOS and macOS players; other
		// platforms just log.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");
			var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();
			// This callback only logs; restored products are reported through ProcessPurchase,
			// which is what reaches OnPurchaseCompletedAction.
			apple.RestoreTransactions((result) => {
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");
		_storeController = controller;
		_storeExtensionProvider = extensions;

		// The action is invoked only here, so a listener assigned after initialization has
		// finished is never called.
		if (OnIAPManagerInitializedAction != null)
		{
			OnIAPManagerInitializedAction();
		}

		Debug.LogError("iap number of products=" + _storeController.products.all.Length);
		foreach (var product in _storeController.products.all)
		{
			Debug.LogError("iap product=" + product.definition.id + " type=" + product.definition.type);
		}
	}
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}
	
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// The callback is cleared after one use so that a later purchase event does not reach an
		// old listener.
		if (OnPurchaseCompletedAction != null)
		{
			OnPurchaseCompletedAction(args.purchasedProduct.definition.id, true);
			OnPurchaseCompletedAction = null;
		}

		SFAppMetrica.Instance.ReportEvent("PurchaseAny", false);
		// The sent_purchase_event flag in PlayerPrefs limits the Kochava purchase event to the
		// first purchase processed on this device; the SFAppMetrica event above is reported every
		// time.
		bool sentPurchaseEvent = PlayerPrefs.GetInt("sent_purchase_event", 0) == 1;
		if (!sentPurchaseEvent)
		{
			PlayerPrefs.SetInt("sent_purchase_event", 1);
			Kochava.Event o = new Kochava.Event(Kochava.EventType.Purchase);
			o.price = (float)args.purchasedProduct.metadata.localizedPrice;
			o.currency = args.purchasedProduct.metadata.isoCurrencyCode;
			o.name = "ElectroPong remove ads";

			string purchaseReceipt = args.purchasedProduct.receipt;
			// The receipt is JSON whose Payload field is itself a JSON string holding json and
			// signature fields, and these are passed on as a Google Play receipt.
			JSONObject receiptJSON = new JSONObject(purchaseReceipt);
			JSONObject payload = new JSONObject(receiptJSON.GetField("Payload").str);	
	
			string signature = payload.GetField("signature").str;
			string json = payload.GetField("json").str;

			o.setReceiptFromGooglePlayStore(json, signature);

			Kochava.Tracker.SendEvent(o);
		}
		
		// Complete tells the store that the purchase is finished and need not be delivered again.
		return PurchaseProcessingResult.Complete;
	}
	
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		if (OnPurchaseCompletedAction != null)
		{
			OnPurchaseCompletedAction(product.definition.id, false);
			OnPurchaseCompletedAction = null;
		}

		Debug.LogError("purchase failed called");
		if (product != null && product.definition != null)
		{
			Debug.LogError("product definition=" + product.definition);
		}
		Debug.LogError("failure reason=" + failureReason);
	}
	
	#region Mono API
	public void BuyProduct(string id)
	{
		BuyProductInternal(id);
	}

	public string GetProductPrice(string id)
	{
		if (!IsInitialized())
		{
			// Before initialization, the last price cached under "price" plus the id is returned,
			// or an empty string if none was ever stored.
			string price = PlayerPrefs.GetString("price" + id, string.Empty);
			return price;
		}

		Product product = _storeController.products.WithID(id);
		string priceString = product.metadata.localizedPriceString;

		// Each lookup refreshes the cache; for example, id battle_pong_ad_free is stored under the
		// key pricebattle_pong_ad_free.
		PlayerPrefs.SetString("price" + id, priceString);

		return priceString;
	}

	public bool IsProductPurchased(string id)
	{
		Product product = _storeController.products.WithID(id);
		if (product == null)
		{
			return false;
		}

		// A receipt held for the product counts as purchased.
		return product.hasReceipt;
	}
	#endregion
}
