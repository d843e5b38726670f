using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using MiniJSON;
using Xunit;

namespace Game.Tests
{
    // The EvneDor service responses: each reads the JSON that the server sends through its own Deserialise,
    // and what it writes back with Serialise reads the same.
    public class ServiceResponseTests : Player
    {
        private static T Read<T>(string pJson) where T : EvneDor.FuzzNetObject, new()
        {
            T lObject = new T();
            lObject.Deserialise((Dictionary<string, object>)Json.Deserialize(pJson));
            return lObject;
        }

        [Fact]
        public void AStoreResponseReadsItsFrontsItemsCostsAndRewards()
        {
            GetStoreFrontsResponse lRead = Read<GetStoreFrontsResponse>("{\"$classname\": \"EvneDor.Store.Core.GetStoreFrontsResponse\", \"StoreFronts\": [" +
                "{\"$classname\": \"EvneDor.Store.Core.StoreFront\", \"StoreFrontId\": 3, \"Name\": \"Coins\", \"MetaTag\": \"v2\", \"Items\": [" +
                "{\"$classname\": \"EvneDor.Store.Core.StoreItem\", \"ItemId\": 9, \"Name\": \"CoinBag\", \"ItemEnabled\": true, \"Consumable\": true, \"MetaTag\": \"bag\", " +
                "\"Costs\": [{\"$classname\": \"EvneDor.MiderelTrollRace2.StoreItems.GemPackage\", \"Gems\": 5}], " +
                "\"Rewards\": [{\"$classname\": \"EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage\", \"Coins\": 1000}]}]}]}");

            foreach (GetStoreFrontsResponse lResponse in new[] { lRead, Read<GetStoreFrontsResponse>(lRead.Serialise()) })
            {
                StoreFront lFront = Assert.Single(lResponse.StoreFronts);
                Assert.Equal(3, lFront.StoreFrontId);
                Assert.Equal("Coins", lFront.Name);
                Assert.Equal("v2", lFront.MetaTag);
                StoreItem lItem = Assert.Single(lFront.Items);
                Assert.Equal(9, lItem.ItemId);
                Assert.Equal("CoinBag", lItem.Name);
                Assert.True(lItem.ItemEnabled);
                Assert.True(lItem.Consumable);
                Assert.Equal("bag", lItem.MetaTag);
                Assert.Equal(5, Assert.IsType<GemPackage>(Assert.Single(lItem.Costs)).Gems);
                Assert.Equal(1000, Assert.IsType<CoinRewardPackage>(Assert.Single(lItem.Rewards)).Coins);
            }
        }
    }
}
