/*
 * Singleton that sets up Unity IAP once content downloads finish, registering each SKU from
 * Content.SKUs as a consumable with Google Play and App Store ids. A purchase starts in
 * OnPurchaseClicked, which records current_sku and shows the waiting popup. ProcessPurchase then
 * sends the receipt to the server as ShopValidateReceipt and leaves the store transaction pending.
 * The reply arrives in OnValidateReceipt, which confirms the transaction and calls
 * CompletePurchase to grant the bundle. current_sku and transactionID are shared across these
 * callbacks and cleared when a purchase fails or completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using ServiceMessages;
using Lanes;

public class IAPManager : MonoBehaviour, IStoreListener {

	/// <summary>
	/// Set by the first instance to wake; later copies destroy their own GameObject.
	/// </summary>
	public static IAPManager instance;

	private IStoreController controller;
	private IExtensionProvider extensionProvider;

	public bool IsInitialized
	{
		// Both are set together in OnInitialized; until then productCollection and purchases have
		// no controller to use.
		get { return controller != null && extensionProvider != null; }
	}

	public ProductCollection productCollection
	{
		get { return controller.products; }
	}


	private string transactionID = string.Empty;
	private string current_sku = string.Empty;
	/// <summary>
	/// When true, OnPurchaseClicked skips the store and grants the bundle directly through
	/// CompletePurchase(true, true).
	/// </summary>
	private bool debugMode = false;
	/// <summary>
	/// Limits RestorePurchases to a single attempt for the lifetime of this instance.
	/// </summary>
	private bool purchaseRestored = false;
	/// <summary>
	/// Price and currency from the latest receipt, reused by trackShopBuy as revenue.
	/// </summary>
	private float amount = 0;
	private string currency = string.Empty;

	public static bool PurchaseInProgress
	{
		// A non-empty current_sku marks an open purchase; OnPurchaseFailed and CompletePurchase
		// clear it.
		get { return instance != null && !string.IsNullOrEmpty(instance.current_sku); }
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Destroy (gameObject);
		}
		// Keeps the manager alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}

	private IEnumerator Start() {
		// Product registration needs Content.SKUs, so initialization waits for the downloader.
		while (!Downloader.AllDownloaded)
		{
			yield return null;
		}
		InitializePurchases();
	}



	private void InitializePurchases()
    {
        if (IsInitialized)
        {
			return;
		}

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // add all SKU
		foreach(KeyValuePair<string, SKU> item in Content.SKUs)
        {
            Debug.Log("IAPManager.InitializePurchases : key=" + item.Key + ", sku=" + item.Value.ios_sku_id);
            // The dictionary key is the product id used everywhere else; each store maps it to its
            // own SKU string.
            builder.AddProduct(item.Key, ProductType.Consumable, new IDs() { 
                { item.Value.google_sku_id, GooglePlay.Name},
                { item.Value.ios_sku_id, AppleAppStore.Name}
            });
        }
        // The result arrives asynchronously through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("IAP: OnInitialized");
		this.controller = controller;
		extensionProvider = extensions;
	}


	public void OnInitializeFailed (InitializationFailureReason error)
	{
		Debug.Log("ERROR: IAP: OnInitializeFailed");
	}       


    private void BrowseProductMetadata ()
	{
        Debug.Log ("IAP: BrowseProductMetadata");
        foreach (Product item in controller.products.all)
        {
            Debug.Log (item.metadata.localizedTitle);
            Debug.Log (item.metadata.localizedDescription);
            Debug.Log (item.metadata.localizedPriceString);
		}
	}


	public void RestorePurchases () {
		if (controller == null) {
			Debug.LogError("IAPManager.RestorePurchases : not initialized");
			return;
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			// Restoration runs at most once and never while the tutorial runs; other platforms
			// only log.
			if (purchaseRestored || Tutorial.Running) {
				return;
			}
			Debug.Log ("RestorePurchases started...");
			purchaseRestored = true;
			var apple = extensionProvider.GetExtension<IAppleExtensions>();
			// The callback only logs; restored transactions are delivered to ProcessPurchase by
			// Unity IAP.
			apple.RestoreTransactions((result) => {
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}  else {
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

    public void OnPurchaseClicked (string productId)
	{
        // Recorded before the store call so the debug path and PurchaseInProgress see it at once.
        current_sku = productId;
		Messenger<IAPpopups.states, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.WAITING, string.Empty);

        if (debugMode) {
			CompletePurchase(true, true);
		} else {
			controller.InitiatePurchase(productId);
		}
		trackShopClick(productId);
	}


    public void OnPurchaseFailed(Product i, PurchaseFailureReason reason) {
		// A user cancel just closes the popup; other reasons show the FAIL panel with the reason
		// name.
		if (reason == PurchaseFailureReason.UserCancelled) {
			Messenger.Broadcast(MessengerEventsEnum.HIDE_IAP_POPUP);
		} else {
			Messenger<IAPpopups.states, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.FAIL, reason.ToString());
			Debug.Log("ERROR: IAP Purchase Failed: " + reason);
		}

        current_sku = string.Empty;
		transactionID = string.Empty;
	}



    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		string productId = args.purchasedProduct.definition.id;
		Debug.Log("IAP: PurchaseProcessingResult: " + productId);
		// The fields stored here are read later by OnValidateReceipt, CompletePurchase and
		// trackShopBuy.
		if (args.purchasedProduct.hasReceipt) {
			string receipt = args.purchasedProduct.receipt;
			transactionID = args.purchasedProduct.transactionID;
			amount = (float)args.purchasedProduct.metadata.localizedPrice;
			currency = args.purchasedProduct.metadata.isoCurrencyCode;
			current_sku = productId;
			Debug.Log ("IAP: id: " + productId);
			Debug.Log ("IAP: receipt: " + receipt);
			Debug.Log ("IAP: transactionID: " + transactionID);
			// Arguments in order: product id, raw receipt, price as text, ISO currency code.
			Message msg = Message.Create("ShopValidateReceipt", productId, receipt, amount.ToString(), currency);
			ClientSession.instance.Send(msg);
			// OnValidateReceipt unsubscribes itself once it handles a ShopValidateReceipt reply.
			ClientSession.instance.OnMessage += OnValidateReceipt;
		} else {
			Debug.Log ("Receipt not found");
		}

		// Pending keeps the store transaction open until ConfirmPendingPurchase runs after server
		// validation.
		return PurchaseProcessingResult.Pending;
	}

	private void OnValidateReceipt(Message m)
	{
		// Other message types pass through while the reply is awaited.
		if (m.Type == "ShopValidateReceipt")
		{
			bool valid = m.GetBoolean(0);
			Product product = productCollection.WithID(current_sku);
			// Confirmation happens whether or not the receipt was valid, closing the store
			// transaction either way.
			controller.ConfirmPendingPurchase(product);
			CompletePurchase(valid, false);
			ClientSession.instance.OnMessage -= OnValidateReceipt;
		}
	}

	private void CompletePurchase(bool valid, bool bForceAddGems) {
		if (valid) {
			string bundle_id = Content.SKUs[current_sku].items;
			Bundle bundle = Content.Bundles[bundle_id];
			// bForceAddGems is true only on the debug path, which also saves the profile and
			// refreshes the header.
			if (bForceAddGems) {
				ForceAddItemsToProfile();
			} else {
				AddItemsToProfile();
			}
			Messenger<IAPpopups.states, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.SUCCED, string.Empty);
			TrackingClient.trackReward(bundle, "purchase", current_sku);
			trackShopBuy(current_sku);
		} else {
			Messenger<IAPpopups.states, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.FAIL, "Receipt validation failed");
		}
		current_sku = string.Empty;
		transactionID = string.Empty;
	}

	private void AddItemsToProfile()
	{
		PlayerProfile profile = PlayerProfile.Instance;
		string bundle_id = Content.SKUs[current_sku].items;
		Bundle bundle = Content.Bundles[bundle_id];
		Model.Profile.Reward(bundle, profile.data, Content.Parser);
        Messenger.Broadcast(MessengerEventsEnum.GEMS_PURCHASED);
		// total_purchases keeps a running sum of localized prices across sessions; 0, then a 4.99
		// buy, then a 9.99 buy stores 14.98.
		float currPrice = !PlayerPrefs.HasKey("total_purchases") ? 0 : PlayerPrefs.GetFloat("total_purchases");
		float purchasePrice = (float)productCollection.WithID(current_sku).metadata.localizedPrice;
		currPrice += purchasePrice;
		PlayerPrefs.SetFloat("total_purchases", currPrice);

		profile.data.has_purchased = true;
		// Uses server time here, while ForceAddItemsToProfile uses device time.
		profile.data.last_purchase = CurrentServerTime.Instance.now();

	}

	private void ForceAddItemsToProfile()
	{
		PlayerProfile profile = PlayerProfile.Instance;
		string bundle_id = Content.SKUs[current_sku].items;
		Bundle bundle = Content.Bundles[bundle_id];
		Model.Profile.Reward(bundle, profile.data, Content.Parser);

		profile.data.has_purchased = true;
		profile.data.last_purchase = System.DateTime.Now;
		profile.SaveAll();
		LabelsManager.instance.UpdateHeader();
	}

	public void trackShopEnter()
	{
		PlayerProfile profile = PlayerProfile.Instance;
		// is_spender is sent as the strings True or False.
		TrackingClient.trackCustomEvent("shop_enter", Tracking.Parameters
			(
				"user_level", Model.Profile.GetLevel(profile.data, Content.Parser).ToString(),
				"currency_gems", profile.data.gems.ToString(),
				"is_spender", profile.data.has_purchased ? bool.TrueString : bool.FalseString
			));
	}

	public void trackShopClick(string packId)
	{
		PlayerProfile profile = PlayerProfile.Instance;
		// The tier is looked up in the parser's SKU table by the same product id.
		int packTier = Content.Parser.skus[packId].tier;
		TrackingClient.trackCustomEvent("shop_click", Tracking.Parameters
			(
				"pack_id", packId,
				"user_level", Model.Profile.GetLevel(profile.data, Content.Parser).ToString(),
				"is_spender", profile.data.has_purchased ? bool.TrueString : bool.FalseString,
				"tier_id", packTier.ToString()
			));
	}
	public void trackShopBuy(string packId)
	{
		PlayerProfile profile = PlayerProfile.Instance;
		int packTier = Content.Parser.skus[packId].tier;
		// Runs from CompletePurchase before current_sku and transactionID are cleared, so txn_id
		// and pack_id refer to this purchase.
		TrackingClient.trackRevenueEvent(amount, currency, Tracking.Parameters
			(
				"pack_id", packId,
				"user_level", Model.Profile.GetLevel(profile.data, Content.Parser).ToString(),
				"is_spender", profile.data.has_purchased ? bool.TrueString : bool.FalseString,
				"tier_id", packTier.ToString(),
				"txn_id", transactionID
			));
		SocialManager.Instance.FacebookTrackPurchase(amount, currency);
	}
}
