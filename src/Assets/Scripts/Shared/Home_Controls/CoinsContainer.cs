/// <summary>
/// This script handles the set up of a coin container that will idle count to the new user's amount of coins
/// </summary>
public class CoinsContainer : CurrencyContainerBase
{
    protected override string m_CurrencyName
    {
        // Key of the user setting that holds this container's balance.
        get { return "Currency_Coins"; }
    }
    
	public override void AddCoinsCallback()
	{	
        ShopBaseSingleton<ShopPage>.Instance.ShowMenu();
	}
}
