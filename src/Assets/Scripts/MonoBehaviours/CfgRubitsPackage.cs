/*
 * Describes a rubits package that can be bought. Its store product id is a fixed prefix followed
 * by the code, and its price fields are filled in later from store metadata.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class CfgRubitsPackage
{
    private string code;
    private string priceString;
    private int cfgId;
    private int rubits;
    private decimal price;
    private decimal pricePerRubit;

    public CfgRubitsPackage(int cfgId, string code, int rubits)
    {
        this.cfgId = cfgId;
        this.code = code;
        this.rubits = rubits;
    }

    public int getCfgId() { return this.cfgId; }

    public string getCode() { return this.code; }

    public int getRubits() { return this.rubits; }

    public string getProductId() { return "com.zionwars.game.inapp." + this.code; }

    public string getPriceString() { return this.priceString; }

    public decimal getPrice() { return this.price; }

    public decimal getPricePerRubit() { return this.pricePerRubit; }

    /// <summary>
    /// Until this runs, price and pricePerRubit are 0 and priceString is null. A price of 4.99 for
    /// 500 rubits gives 0.00998 per rubit. A package of 0 rubits makes the decimal division throw
    /// DivideByZeroException.
    /// </summary>
    public void setProductData(ProductMetadata metadata)
    {
        this.price = metadata.localizedPrice;
        this.priceString = metadata.localizedPriceString;
        this.pricePerRubit = this.price / this.rubits;
    }
}
