/*
 * Holds one store product's identifier, localized title and description, price fields and a
 * validity time as public fields.
 */
using System;

public class StoreProduct
{
    public string productIdentifier;

    public string localizedTitle;

    public string localizedDescription;

    public string price;

    public string priceCurrencyCode;

    public long priceAmountMicros;

    public DateTime validTil;
}
