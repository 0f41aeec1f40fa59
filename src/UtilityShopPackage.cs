/*
 * Plain data record for one utility shop offer, filled entirely by its constructor; nothing here
 * checks cost or amount.
 */
using UnityEngine;

public class UtilityShopPackage
{
    /// <summary>
    /// Members start at 1, so a default PACKAGE_TYPE value of 0 matches none of them.
    /// </summary>
    public enum PACKAGE_TYPE{   CREDITS =1,
                                EXPLORE_FUEL =2,
                                PVP_FUEL =3,
                                MINERAL =4,
                                GAS=5}

	public PACKAGE_TYPE packageType;
	public string id;
	public string name;
    public string nameTranslationKey;
	public int cost;
	public int amount;
	public int bonusAmount;
    public string descriptionTranslationKey;


    /// <summary>
    /// descriptionTranslationKey defaults to an empty string when omitted.
    /// </summary>
    public UtilityShopPackage (string id, string name, string nameTranslationKey, int cost, int amount, int bonusAmount, PACKAGE_TYPE packageType, string descriptionTranslationKey="")
	{
		this.id = id;
        this.name = name;
        this.nameTranslationKey = nameTranslationKey;
        this.cost = cost;
		this.amount = amount;
		this.bonusAmount = bonusAmount;
        this.packageType = packageType;
        this.descriptionTranslationKey = descriptionTranslationKey;
    }
}
