/*
 * Tests purchases from Global through IAB to PlayStore.billing, the product-info cache, deferred
 * transactions, the licence check, and reading a PKCS #7 receipt built here with AsnWriter. Every
 * transaction change reaches the events list as product:state through
 * Global.TransactionUpdateEvent. The constructor runs two start frames before each test. Billing
 * answers Canceled unless AllowNextPurchase lets a purchase through.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using AndroidStubs;
using Xunit;

/// <summary>The store through Global and IAB to the billing stand-in, and the licence check.</summary>
public class StoreTests : TestGame
{
	readonly List<string> events = new List<string>();

	public StoreTests()
	{
		Global.TransactionUpdateEvent += OnTransaction;
		Frames(2);
	}

	void OnTransaction(string product, Global.SKPaymentTransactionState state) { events.Add(product + ":" + state); }

	public override void Dispose()
	{
		Global.TransactionUpdateEvent -= OnTransaction;
		base.Dispose();
	}

	[Fact]
	public void ProductInfoIsAskedOncePerRequestAndCached()
	{
		// requests is a running count, so the checks are relative to it.
		int asked = PlayStore.billing.requests;
		var answers = new List<Dictionary<string, StoreProduct>>();
		Global.GetStoreProducts(new[] { "beaver", "rapidfire", "nosuch" }, p => answers.Add(p));
		// Each call makes one request, and unknown ids such as nosuch are left out of its answer.
		Global.GetStoreProducts(new[] { "unicorn", "nosuch" }, p => answers.Add(p));
		Frames(1);

		Assert.Equal(2, answers.Count);
		Assert.Equal(new[] { "beaver", "rapidfire" }, answers[0].Keys.OrderBy(k => k));
		// Prices are in micros, so 990000 is 0.99.
		Assert.Equal(990000, answers[0]["beaver"].priceAmountMicros);
		Assert.Equal("USD", answers[0]["rapidfire"].priceCurrencyCode);
		Assert.Equal(new[] { "unicorn" }, answers[1].Keys);
		Assert.Equal(asked + 2, PlayStore.billing.requests);

		// Both ids are cached now, so the answer arrives at once, with no frame and no new
		// request.
		Global.GetStoreProducts(new[] { "unicorn", "beaver" }, p => answers.Add(p));
		Assert.Equal(3, answers.Count);
		Assert.Equal(asked + 2, PlayStore.billing.requests);
		Assert.NotNull(Global.GetCachedProductInfo("beaver", DateTime.UtcNow.AddMinutes(14)));
		// Cached info expires somewhere between 14 and 16 minutes after it was fetched.
		Assert.Null(Global.GetCachedProductInfo("beaver", DateTime.UtcNow.AddMinutes(16)));
	}

	[Fact]
	public void TheStoreAnswersUnpaidUnlessATestLetsAPurchaseThrough()
	{
		Global.RequestProductPayment("beaver");
		Frames(3);
		Assert.Equal(new[] { "beaver:Canceled" }, events);
		Assert.Contains("event,IAP,Canceled,beaver,0", Analytics().hits);
		Assert.False(GameData.HasInAppPurchasedAnyCharacter());

		// AllowNextPurchase lets exactly one purchase through; rapidfire below needs its own.
		PlayStore.billing.AllowNextPurchase();
		Global.RequestProductPayment("beaver");
		Frames(3);
		Assert.Equal("beaver:Purchased", events.Last());
		Assert.True(GameData.HasInAppPurchasedAnyCharacter());
		Assert.True(GameData.GetCharacterUnlocked(0));

		PlayStore.billing.AllowNextPurchase();
		Global.RequestProductPayment("rapidfire");
		Frames(3);
		Assert.Equal("rapidfire:Purchased", events.Last());
		// A consumable is consumed at the store and not kept as owned, and one rapidfire pack
		// brings powerup 1 to 53.
		Assert.Equal(53, GameData.GetPowerupCount(1));
		Assert.Single(PlayStore.billing.consumed);
		Assert.DoesNotContain(PlayStore.billing.owned.Values, p => p.Contains("rapidfire"));

		Global.RequestProductPayment("nosuch");
		Frames(1);
		Assert.Equal("nosuch:Failed", events.Last());
	}

	[Fact]
	public void WhatTheStoreListsAsOwnedIsAppliedAtStartAndConsumablesConsumed()
	{
		PlayStore.billing.AllowNextPurchase();
		Global.RequestProductPayment("viking");
		Frames(3);
		PlayStore.billing.AllowNextPurchase();
		Global.RequestProductPayment("megapack");
		Frames(1);
		// Both are still owned at the store: viking as a non-consumable, megapack not yet
		// consumed.
		Assert.Equal(2, PlayStore.billing.owned.Count);

		// The app dies before the store's answer arrives; the next launch finds the purchases.
		events.Clear();
		NewProcess();
		runner.Start(DataPath);
		Frames(2);
		Assert.Empty(events);
		// Start applies the owned list without raising transaction events, adding and consuming
		// megapack and keeping viking.
		Assert.Equal(103, GameData.GetPowerupCount(0));
		Assert.True(GameData.HasInAppPurchasedAnyCharacter());
		Assert.True(GameData.GetCharacterUnlocked(13));
		Assert.Single(PlayStore.billing.consumed);
		Assert.Single(PlayStore.billing.owned);
	}

	[Fact]
	public void ADeferredTransactionIsKeptUntilItEnds()
	{
		// The second field is the state code; the final events list shows 4 as Deferred, 2 as
		// Failed and 1 as Purchased.
		Global.instance.TransactionUpdate("knight,4");
		Assert.True(Global.IsTransactionDeferred("knight"));
		Global.instance.TransactionUpdate("ninja,4");
		Global.instance.TransactionUpdate("knight,2");
		Assert.False(Global.IsTransactionDeferred("knight"));
		Assert.True(Global.IsAnyTransactionDeferred());
		// A deferred transaction that fails unlocks nothing.
		Assert.False(GameData.GetCharacterUnlocked(7));

		Global.instance.TransactionUpdate("ninja,1,GPA.7");
		Assert.False(Global.IsAnyTransactionDeferred());
		Assert.True(GameData.GetCharacterUnlocked(10));
		Assert.Equal(new[] { "knight:Deferred", "ninja:Deferred", "knight:Failed", "ninja:Purchased" }, events);
	}

	[Fact]
	public void TheLicenceCheckRunsAtStartAndLetsTheServiceGo()
	{
		// Start binds two connections, and within three frames the licence check runs once and
		// releases one of them.
		int checks = PlayStore.licensing.checks, bound = UnityPlayer.currentActivity.boundConnections.Count;
		runner.Start(DataPath);
		Assert.Equal(bound + 2, UnityPlayer.currentActivity.boundConnections.Count);
		Frames(3);
		Assert.Equal(checks + 1, PlayStore.licensing.checks);
		Assert.Equal(bound + 1, UnityPlayer.currentActivity.boundConnections.Count);
	}

	/// <summary>
	/// Builds a DER SET OF attribute sequences, each holding a type, a version of 1 and the value
	/// as an OCTET STRING.
	/// </summary>
	static byte[] Attributes(params (int type, byte[] value)[] attributes)
	{
		var w = new AsnWriter(AsnEncodingRules.DER);
		w.PushSetOf();
		foreach (var a in attributes)
		{
			w.PushSequence();
			w.WriteInteger(a.type);
			w.WriteInteger(1);
			w.WriteOctetString(a.value);
			w.PopSequence();
		}
		w.PopSetOf();
		return w.Encode();
	}

	static byte[] Der(Action<AsnWriter> write) { var w = new AsnWriter(AsnEncodingRules.DER); write(w); return w.Encode(); }

	/// <summary>
	/// An in-app record whose attributes 1701 and 1702 hold the quantity and the product id.
	/// </summary>
	static byte[] InApp(string product, int quantity)
	{
		return Attributes((1701, Der(w => w.WriteInteger(quantity))), (1702, Der(w => w.WriteCharacterString(UniversalTagNumber.UTF8String, product))));
	}

	/// <summary>
	/// Wraps the payload as PKCS #7 signed data with version 1, an empty digest-algorithm set, no
	/// certificates or signers, and the payload as data content.
	/// </summary>
	static byte[] Receipt(byte[] payload)
	{
		var w = new AsnWriter(AsnEncodingRules.DER);
		w.PushSequence();
		w.WriteObjectIdentifier("1.2.840.113549.1.7.2");
		var explicit0 = new Asn1Tag(TagClass.ContextSpecific, 0, true);
		w.PushSequence(explicit0);
		w.PushSequence();
		w.WriteInteger(1);
		w.PushSetOf();
		w.PopSetOf();
		w.PushSequence();
		w.WriteObjectIdentifier("1.2.840.113549.1.7.1");
		w.PushSequence(explicit0);
		w.WriteOctetString(payload);
		w.PopSequence(explicit0);
		w.PopSequence();
		w.PopSequence();
		w.PopSequence(explicit0);
		w.PopSequence();
		return w.Encode();
	}

	[Fact]
	public void AReceiptFileIsReadAndItsPurchasesApplied()
	{
		string path = Path.Combine(DataPath, "receipt");
		// Attribute 2 holds the bundle id, and each attribute 17 holds one in-app purchase.
		File.WriteAllBytes(path, Receipt(Attributes((2, Der(w => w.WriteCharacterString(UniversalTagNumber.UTF8String, "com.example.spunge"))), (17, InApp("rapidfire", 2)), (17, InApp("viking", 1)))));

		var receipt = IAP.LoadReceiptFile(path);
		Assert.Equal(new[] { "rapidfire", "viking" }, receipt.in_app.Select(r => r.product_id).OrderBy(p => p));
		foreach (var r in receipt.in_app) GameData.ApplyPurchase(r);
		// Two rapidfire packs give 103, against 53 for one pack in the purchase test.
		Assert.Equal(103, GameData.GetPowerupCount(1));
		Assert.True(GameData.GetCharacterUnlocked(13));
		Assert.Equal("{\"product_id\":\"rapidfire\",\"quantity\":2}", File.ReadAllText(Path.Combine(DataPath, "consumables.json")));

		File.WriteAllBytes(path, new byte[] { 0x30, 0x03, 0x02, 0x01 });
		// A malformed file and a missing file both give null rather than an exception.
		Assert.Null(IAP.LoadReceiptFile(path));
		Assert.Null(IAP.LoadReceiptFile(Path.Combine(DataPath, "missing")));

		// The App Store receipt's path comes from the iOS native library, which this machine lacks.
		Assert.Throws<DllNotFoundException>(() => Global.LoadAppReceipt(r => { }));
	}
}
