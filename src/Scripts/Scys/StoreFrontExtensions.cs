/*
 * Reports whether a store front is a clothing front by exact, case-sensitive name; a null or other
 * name gives false.
 */
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;

public static class StoreFrontExtensions
{
	public static bool IsClothing(this StoreFront pStoreFront)
	{
		string name = pStoreFront.Name;
		if (name != null)
		{
			switch (name)
			{
			case "Gear":
			case "Skateboard":
			case "Headgear":
				return true;
			}
		}
		return false;
	}
}
