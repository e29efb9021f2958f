using System;

/// <summary>
/// One product's details as the store reported them. StoreManager fills these from the store and
/// caches each one until validTil.
/// </summary>
public class StoreProduct
{
    public string productIdentifier;
    public string localizedTitle;
    public string localizedDescription;
    public decimal localizedPrice;
    /// <summary>
    /// The price as the store formats it for the player, e.g. "$0.99".
    /// </summary>
    public string price;
    public string priceCurrencyCode;
    public DateTime validTil;

    /// <summary>
    /// The price in millionths of the currency unit, e.g. 990000 for 0.99.
    /// </summary>
    public long priceAmountMicros
    {
        get { return (long)(localizedPrice * 1000000m); }
    }
}
