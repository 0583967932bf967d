// Stand-ins for the Play Store's two bound services, reached by intent action and the package
// com.android.vending:
// - the in-app billing service (IInAppBillingService over Binder.transact): a small catalogue of the
//   game's product ids, product details, the purchase screen, owned purchases and consuming. It
//   answers unpaid: a purchase ends cancelled; only a test's own call to AllowNextPurchase lets one
//   purchase go through.
// - the licence server (ILicensingService): it always refuses (not licensed, nothing signed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace AndroidStubs
{
	public static class PlayStore
	{
		public const string PACKAGE = "com.android.vending";
		public static readonly BillingService billing = new BillingService();
		public static readonly LicensingServer licensing = new LicensingServer();

		internal static object Service(Intent intent)
		{
			if (intent.package != PACKAGE) return null;
			if (intent.action == "com.android.vending.billing.InAppBillingService.BIND") return billing;
			if (intent.action == "com.android.vending.licensing.ILicensingService") return licensing;
			return null;
		}
	}

	public class BillingService
	{
		const string DESCRIPTOR = "com.android.vending.billing.IInAppBillingService";
		const int RESULT_OK = -1, RESULT_CANCELED = 0;
		const int OK = 0, USER_CANCELED = 1, ITEM_UNAVAILABLE = 4, DEVELOPER_ERROR = 5, ITEM_ALREADY_OWNED = 7, ITEM_NOT_OWNED = 8;

		static readonly string[] catalogue = {
			"beaver", "fairy", "spaceballer", "frankenstein", "grumpycat", "hippie", "invader", "knight",
			"mexican", "monkey", "ninja", "skeleton", "unicorn", "viking",
			"laserboost", "rapidfire", "slowtime", "watertopup", "megapack" };

		/// <summary>purchaseToken → purchase data JSON, for what the player owns and has not consumed.</summary>
		public Dictionary<string, string> owned = new Dictionary<string, string>();
		public List<string> consumed = new List<string>();
		public int requests;
		bool allowNext;
		int orders;

		/// <summary>A test's own call: the next purchase goes through, once.</summary>
		public void AllowNextPurchase() { allowNext = true; }

		public void Clear() { owned.Clear(); consumed.Clear(); requests = 0; allowNext = false; }

		public int hashCode() { return GetHashCode(); }

		public bool transact(int code, JParcel data, JParcel reply, int flags)
		{
			requests++;
			data.enforceInterface(DESCRIPTOR);
			int api = data.readInt();
			string pkg = data.readString();
			switch (code)
			{
				case 1: // isBillingSupported(api, package, type)
					string type = data.readString();
					reply.writeNoException();
					reply.writeInt(api >= 3 && type == "inapp" ? OK : 3);
					return true;
				case 2: // getSkuDetails(api, package, type, skusBundle)
					data.readString();
					var skus = data.readInt() != 0 ? JBundle.CREATOR.createFromParcel(data).getStringArrayList("ITEM_ID_LIST") : new JArrayList();
					var details = new JArrayList();
					foreach (string id in skus.items.Where(i => catalogue.Contains((string)i)))
						details.add(Details(id));
					var b = new JBundle();
					b.putInt("RESPONSE_CODE", OK);
					b.putStringArrayList("DETAILS_LIST", details);
					WriteBundle(reply, b);
					return true;
				case 3: // getBuyIntent(api, package, sku, type, developerPayload)
					string sku = data.readString();
					data.readString();
					string payload = data.readString();
					var buy = new JBundle();
					if (!catalogue.Contains(sku)) buy.putInt("RESPONSE_CODE", ITEM_UNAVAILABLE);
					else if (owned.Values.Any(p => Field(p, "productId") == sku)) buy.putInt("RESPONSE_CODE", ITEM_ALREADY_OWNED);
					else
					{
						buy.putInt("RESPONSE_CODE", OK);
						buy.putParcelable("BUY_INTENT", new PendingIntent { sender = new IntentSender { complete = () => Purchase(pkg, sku, payload) } });
					}
					WriteBundle(reply, buy);
					return true;
				case 4: // getPurchases(api, package, type, continuationToken)
					// Type and continuation token are ignored here: all owned purchases come at
					// once, never with a continuation token to page on.
					data.readString();
					data.readString();
					var items = new JArrayList(); var list = new JArrayList(); var sigs = new JArrayList();
					// Every signature is empty here; the Play Store signs each purchase's data
					// with the app's key.
					foreach (var p in owned.Values) { items.add(Field(p, "productId")); list.add(p); sigs.add(""); }
					var pb = new JBundle();
					pb.putInt("RESPONSE_CODE", OK);
					pb.putStringArrayList("INAPP_PURCHASE_ITEM_LIST", items);
					pb.putStringArrayList("INAPP_PURCHASE_DATA_LIST", list);
					pb.putStringArrayList("INAPP_DATA_SIGNATURE_LIST", sigs);
					WriteBundle(reply, pb);
					return true;
				case 5: // consumePurchase(api, package, purchaseToken)
					string token = data.readString();
					reply.writeNoException();
					if (owned.Remove(token)) { consumed.Add(token); reply.writeInt(OK); }
					else reply.writeInt(ITEM_NOT_OWNED);
					return true;
			}
			reply.writeNoException();
			reply.writeInt(DEVELOPER_ERROR);
			return true;
		}

		static void WriteBundle(JParcel reply, JBundle b)
		{
			reply.writeNoException();
			reply.writeInt(1);
			b.writeToParcel(reply, 0);
		}

		static string Field(string json, string key) { return JsonDocument.Parse(json).RootElement.GetProperty(key).GetString(); }

		static string Details(string id)
		{
			bool character = Array.IndexOf(catalogue, id) < 14;
			// Prices are fixed in US dollars here, where the store gives each player's local
			// price.
			long micros = character ? 990000 : 1990000;
			return JsonSerializer.Serialize(new Dictionary<string, object> {
				{ "productId", id }, { "type", "inapp" }, { "title", id + (character ? " character" : " pack") },
				{ "description", character ? "Play as " + id : "Power-ups: " + id }, { "price", "$" + (micros / 1e6).ToString("0.00") },
				{ "price_amount_micros", micros }, { "price_currency_code", "USD" } });
		}

		PurchaseResult Purchase(string pkg, string sku, string payload)
		{
			if (!allowNext) return new PurchaseResult { resultCode = RESULT_CANCELED, responseCode = USER_CANCELED };
			allowNext = false;
			string token = "token." + sku + "." + (++orders);
			string json = JsonSerializer.Serialize(new Dictionary<string, object> {
				{ "orderId", "GPA." + orders }, { "packageName", pkg }, { "productId", sku }, { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 }, { "developerPayload", payload }, { "purchaseToken", token } });
			owned[token] = json;
			return new PurchaseResult { resultCode = RESULT_OK, responseCode = OK, purchaseData = json, signature = "" };
		}
	}

	public class LicensingServer
	{
		const string DESCRIPTOR = "com.android.vending.licensing.ILicensingService";
		const string LISTENER = "com.android.vending.licensing.ILicenseResultListener";
		const int NOT_LICENSED = 0x1;
		public int checks;

		public int hashCode() { return GetHashCode(); }

		/// <summary>checkLicense(nonce, packageName, listener): answers the listener, refusing.</summary>
		public bool transact(int code, JParcel data, JParcel reply, int flags)
		{
			data.enforceInterface(DESCRIPTOR);
			data.readLong();
			data.readString();
			object listener = data.readStrongBinder();
			checks++;
			Engine.Post(() =>
			{
				var answer = new JParcel();
				answer.writeInterfaceToken(LISTENER);
				answer.writeInt(NOT_LICENSED);
				answer.writeString(null);
				answer.writeString(null);
				Java.Call(listener, "transact", 1, answer, null, 1);
			});
			return true;
		}
	}
}
