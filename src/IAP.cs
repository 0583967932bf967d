using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using MiniJSON;

/// <summary>
/// In-app purchase receipts. LoadReceiptFile reads an App Store receipt: a PKCS #7 container whose
/// content is a set of receipt attributes; attribute 17 holds one in-app purchase receipt each.
/// </summary>
public static class IAP
{
	const int IN_APP = 17;
	const int QUANTITY = 1701;
	const int PRODUCT_ID = 1702;

	public class InAppPurchaseReceipt
	{
		public string product_id;
		public int quantity;

		public string ToJson()
		{
			return Json.Serialize(new Dictionary<string, object> { { "product_id", product_id }, { "quantity", quantity } });
		}
	}

	public class AppReceipt
	{
		public InAppPurchaseReceipt[] in_app;
	}

	/// <summary>
	/// Null when the file is missing or is not a receipt.
	/// </summary>
	public static AppReceipt LoadReceiptFile(string path)
	{
		try
		{
			AsnReader contentInfo = new AsnReader(File.ReadAllBytes(path), AsnEncodingRules.BER).ReadSequence();
			contentInfo.ReadObjectIdentifier();
			AsnReader signedData = contentInfo.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0)).ReadSequence();
			signedData.ReadInteger();
			signedData.ReadSetOf();
			AsnReader encapContent = signedData.ReadSequence();
			encapContent.ReadObjectIdentifier();
			byte[] payload = encapContent.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0)).ReadOctetString();

			var inApp = new List<InAppPurchaseReceipt>();
			foreach (var attribute in ReadAttributes(payload))
			{
				if (attribute.Key != IN_APP)
					continue;

				var receipt = new InAppPurchaseReceipt();
				foreach (var field in ReadAttributes(attribute.Value))
				{
					if (field.Key == QUANTITY)
						receipt.quantity = (int)new AsnReader(field.Value, AsnEncodingRules.BER).ReadInteger();
					else if (field.Key == PRODUCT_ID)
						receipt.product_id = new AsnReader(field.Value, AsnEncodingRules.BER).ReadCharacterString(UniversalTagNumber.UTF8String);
				}
				inApp.Add(receipt);
			}

			var appReceipt = new AppReceipt();
			appReceipt.in_app = inApp.ToArray();
			return appReceipt;
		}
		catch (Exception e) when (e is IOException || e is AsnContentException || e is UnauthorizedAccessException || e is ArgumentException)
		{
			return null;
		}
	}

	// SET OF SEQUENCE { type INTEGER, version INTEGER, value OCTET STRING }
	static List<KeyValuePair<int, byte[]>> ReadAttributes(byte[] der)
	{
		var attributes = new List<KeyValuePair<int, byte[]>>();
		AsnReader set = new AsnReader(der, AsnEncodingRules.BER).ReadSetOf();
		while (set.HasData)
		{
			AsnReader attribute = set.ReadSequence();
			int type = (int)attribute.ReadInteger();
			attribute.ReadInteger();
			attributes.Add(new KeyValuePair<int, byte[]>(type, attribute.ReadOctetString()));
		}
		return attributes;
	}
}
