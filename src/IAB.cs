/*
 * Init binds to the store's billing service and keeps the activity, package name and binder in
 * static fields that every later call uses, so it must run first. Requests go through
 * WhenConnected, which runs them at once or queues them until OnConnected, where owned purchases
 * are also queried. Each request is a binder transaction built by Transact, whose reply is read as
 * a Bundle or an int. A purchase starts the store's buy screen; its answer comes back as JSON
 * through OnActivityResult, is reported to Global, and a consumable purchase is then consumed.
 */
using System;
using System.Collections.Generic;
using android.content;
using android.os;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Play Store in-app billing (API 3) over the bound IInAppBillingService, through the
/// ServiceConnection, IBinder, Parcel and Bundle wrappers. Answers go to Global as its handlers
/// expect: ProductInfo(json list), TransactionUpdate("product,state[,orderId]") and
/// PurchaseInfo(purchase json). Calls made before the service is bound wait for it.
/// </summary>
public static class IAB
{
	const string DESCRIPTOR = "com.android.vending.billing.IInAppBillingService";
	const string BIND_ACTION = "com.android.vending.billing.InAppBillingService.BIND";
	const string STORE_PACKAGE = "com.android.vending";
	const int API_VERSION = 3;
	const string ITEM_TYPE = "inapp";
	const int BUY_REQUEST_CODE = 1001;

	/// <summary>
	/// Binder transaction codes of the service's methods; each must match that method's place in
	/// the interface named by DESCRIPTOR.
	/// </summary>
	const int TRANSACTION_getSkuDetails = 2;
	const int TRANSACTION_getBuyIntent = 3;
	const int TRANSACTION_getPurchases = 4;
	const int TRANSACTION_consumePurchase = 5;

	/// <summary>
	/// Android's activity result code, which is separate from the billing response codes below.
	/// </summary>
	const int RESULT_OK = -1;
	const int BILLING_RESPONSE_RESULT_OK = 0;
	const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;

	static AndroidJavaObject activity;
	static string packageName;
	static ServiceConnection connection;
	static IBinder service;
	static bool bound;
	static List<Action> waiting = new List<Action>();
	/// <summary>
	/// The product whose buy screen is open. OnActivityResult ignores results while it is null.
	/// </summary>
	static string pendingProduct;

	public static void Init()
	{
		using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			activity = up.GetStatic<AndroidJavaObject>("currentActivity");
		}
		packageName = activity.Call<string>("getPackageName");

		// Calling Init again drops any queued calls. Only RequestProductPayment checks bound; the
		// other requests queue whether or not the bind succeeded.
		service = null;
		waiting.Clear();
		connection = new ServiceConnection();
		connection.onConnected += OnConnected;
		// With service null, later calls queue again until the next OnConnected.
		connection.onDisconnected += () => service = null;
		bound = connection.Bind(activity, BIND_ACTION, STORE_PACKAGE);
	}

	static void OnConnected(IBinder binder)
	{
		service = binder;

		// What the store lists as owned is applied at start.
		QueryPurchases();

		// The list is copied and cleared before the calls run, so it is not changed while being
		// iterated.
		var calls = waiting.ToArray();
		waiting.Clear();
		foreach (var call in calls)
			call();
	}

	static void WhenConnected(Action call)
	{
		if (service != null)
			call();
		else
			waiting.Add(call);
	}

	/// <summary>
	/// Every request starts with the interface token, API version and package name, then its own
	/// arguments. readException throws if the service reported an exception. The caller must
	/// recycle the returned reply.
	/// </summary>
	static Parcel Transact(int code, Action<Parcel> writeArgs)
	{
		Parcel data = Parcel.obtain();
		Parcel reply = Parcel.obtain();
		try
		{
			data.writeInterfaceToken(DESCRIPTOR);
			data.writeInt(API_VERSION);
			data.writeString(packageName);
			writeArgs(data);
			service.transact(code, data, reply, 0);
			reply.readException();
		}
		finally
		{
			data.recycle();
		}
		return reply;
	}

	static Bundle TransactForBundle(int code, Action<Parcel> writeArgs)
	{
		Parcel reply = Transact(code, writeArgs);
		// A Bundle in a reply comes after an int flag: non-zero means a bundle follows, zero means
		// null.
		Bundle result = reply.readInt() != 0 ? Bundle.createFromParcel(reply) : null;
		reply.recycle();
		return result;
	}

	public static void ProductsRequest(string[] productIds)
	{
		WhenConnected(() =>
		{
			Bundle skus = new Bundle();
			skus.putStringArrayList("ITEM_ID_LIST", productIds);
			Bundle details = TransactForBundle(TRANSACTION_getSkuDetails, (data) =>
			{
				data.writeString(ITEM_TYPE);
				// Same flag convention when writing: 1 marks the non-null Bundle that follows.
				data.writeInt(1);
				skus.writeToParcel(data, 0);
			});

			// A failed or null reply gives an empty list, so Global gets "[]"; two detail strings
			// a and b give "[a,b]".
			string[] list = (details != null && details.getResponseCode() == BILLING_RESPONSE_RESULT_OK) ? details.getStringArrayList("DETAILS_LIST") : new string[0];
			Global.instance.ProductInfo("[" + string.Join(",", list) + "]");
		});
	}

	public static void RequestProductPayment(string productId)
	{
		if (!bound)
		{
			Global.instance.TransactionUpdate(productId + "," + (int)Global.SKPaymentTransactionState.Failed);
			return;
		}

		WhenConnected(() =>
		{
			Bundle buy = TransactForBundle(TRANSACTION_getBuyIntent, (data) =>
			{
				data.writeString(productId);
				data.writeString(ITEM_TYPE);
				data.writeString(string.Empty);
			});

			if (buy == null || buy.getResponseCode() != BILLING_RESPONSE_RESULT_OK)
			{
				Global.instance.TransactionUpdate(productId + "," + (int)Global.SKPaymentTransactionState.Failed);
				return;
			}

			// The store's purchase screen answers through the activity's result, which reaches
			// Global.OnActivityResult.
			pendingProduct = productId;
			AndroidJavaObject pendingIntent = buy.getParcelable("BUY_INTENT");
			// The blank Intent is the fill-in intent, and the three zeros are the flag mask, flag
			// values and extra flags.
			activity.Call("startIntentSenderForResult", pendingIntent.Call<AndroidJavaObject>("getIntentSender"), BUY_REQUEST_CODE, new AndroidJavaObject("android.content.Intent"), 0, 0, 0);
		});
	}

	public static void OnActivityResult(string jsonObject)
	{
		var result = Json.Deserialize(jsonObject) as Dictionary<string, object>;
		// Only a result carrying BUY_REQUEST_CODE while a product is pending is handled.
		// pendingProduct is cleared before the result is reported, so a repeated result is
		// dropped.
		if (result == null || Convert.ToInt32(result["requestCode"]) != BUY_REQUEST_CODE || pendingProduct == null)
			return;

		string productId = pendingProduct;
		pendingProduct = null;

		int resultCode = Convert.ToInt32(result["resultCode"]);
		int responseCode = Convert.ToInt32(result["responseCode"]);
		string purchaseData = result["purchaseData"] as string;

		if (resultCode != RESULT_OK || responseCode != BILLING_RESPONSE_RESULT_OK || purchaseData == null)
		{
			// Response code 1 is reported as Canceled. Any other failure is reported as Failed.
			var state = responseCode == BILLING_RESPONSE_RESULT_USER_CANCELED ? Global.SKPaymentTransactionState.Canceled : Global.SKPaymentTransactionState.Failed;
			Global.instance.TransactionUpdate(productId + "," + (int)state);
			return;
		}

		var purchase = Json.Deserialize(purchaseData) as Dictionary<string, object>;
		string purchasedId = purchase["productId"] as string;
		// The id comes from the store's purchase data, not from pendingProduct, and the message is
		// "id,state,orderId".
		Global.instance.TransactionUpdate(purchasedId + "," + (int)Global.SKPaymentTransactionState.Purchased + "," + purchase["orderId"]);

		// A consumable is applied by the transaction; the store must also see it consumed, so it
		// can be bought again.
		if (GameData.IsConsumable(purchasedId))
			ConsumePurchase(purchase["purchaseToken"] as string);
	}

	public static void ConsumePurchase(string purchaseToken)
	{
		WhenConnected(() =>
		{
			Parcel reply = Transact(TRANSACTION_consumePurchase, (data) => data.writeString(purchaseToken));
			// The consume reply is a bare response code with no Bundle.
			int response = reply.readInt();
			reply.recycle();
			if (response != BILLING_RESPONSE_RESULT_OK)
				Debug.Log("IAB.ConsumePurchase failed: " + response);
		});
	}

	static void QueryPurchases()
	{
		Bundle owned = TransactForBundle(TRANSACTION_getPurchases, (data) =>
		{
			data.writeString(ITEM_TYPE);
			// A null continuation token requests the first page of owned items.
			data.writeString(null);
		});

		if (owned == null || owned.getResponseCode() != BILLING_RESPONSE_RESULT_OK)
			return;

		foreach (string purchase in owned.getStringArrayList("INAPP_PURCHASE_DATA_LIST"))
			Global.instance.PurchaseInfo(purchase);
	}
}
