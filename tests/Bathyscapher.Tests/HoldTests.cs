/*
 * Checks the hold's storage and trade against the shared game: trimming to a smaller capacity,
 * selling, dropping, licences, and buying resources with each currency. Put empties the hold after
 * a frame and stores a single amount, so each test begins from known contents, and Amount reads
 * one resource back. The trim test restores the capacity in a finally block, and the currency test
 * adds its currencies back before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;
using Xunit;
using Object = UnityEngine.Object;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class HoldTests
    {
        private readonly GameFixture game;

        public HoldTests(GameFixture game)
        {
            this.game = game;
        }

        private IGamingState State => game.Game.GamingManager.State;
        private ResourceStorage Hold => State.BathyscapheModule.ResourceStorage;
        private IShopingProvider Shop => (IShopingProvider)game.Game.ShopingManager;
        private double Soft => game.Game.ShopingManager.State.SoftCurrency.value.Value;
        private double Hard => game.Game.ShopingManager.State.HardCurrency.value.Value;
        /// <summary>
        /// Configured resources whose licence the hold's licensor has not bought; the licence tests
        /// take the first or the last of them.
        /// </summary>
        private IEnumerable<Resource.Base> Unlicensed => game.Game.Configuration.collections.resources.Where(r => !Hold.Licensor.IsBought(r.licenseId));

        // After a frame (the hold gets its capacity on the first tick) empties the hold, then stores amount of the resource.
        private double Put(int id, double amount)
        {
            game.Run(0.1f);
            foreach (var resource in Hold.AppearedResources)
            {
                Hold.TakeoutResource(resource.Id);
            }
            Hold.AddResourcePack(new ResourcePack(id, amount, State.ResourceFactory));
            return Amount(id);
        }

        private double Amount(int id) => Hold.GetResourceAmount(id).value.Value;

        // Opened from the ocean, the hold's bar leads back down to it; opened over another screen, the bar closes it.
        [Fact]
        public void TheHoldsBarLeadsBackToTheOceanOrClosesOverAnotherScreen()
        {
            var hold = ProgressTests.Make<HoldScreen>(false);
            try
            {
                // The dictionary tells the screen whether the hold was called from the ocean:
                // false gives a Close bar, true gives a bottom arrow.
                hold.PrepareForShowing(null, QueueType.Standart, new Dictionary<string, object> { { HoldScreen.isCalledFromOceanKey, false } });
                Assert.Equal(NavigationBarType.Close, ((INavigationBarHandler)hold).NavBarType);
                hold.PrepareForShowing(null, QueueType.Standart, new Dictionary<string, object> { { HoldScreen.isCalledFromOceanKey, true } });
                Assert.Equal(NavigationBarType.BottomArrow, ((INavigationBarHandler)hold).NavBarType);
            }
            finally
            {
                Object.Destroy(hold.gameObject);
            }
        }

        [Fact]
        public void ASmallerHoldTrimsEveryStoredResourceAndItsTotal()
        {
            Put(1, 40);
            // The capacity is saved here and restored in the finally block, because the game is
            // shared with the other tests.
            var capacity = Hold.Capacity;
            try
            {
                Hold.Capacity = 80;
                Hold.AddResourcePack(new ResourcePack(2, 40, State.ResourceFactory));
                // Halving 80 to 40 trims both stored 40s in proportion: 20 of each, a total of 40,
                // and the hold is full.
                Hold.Capacity = 40;
                Assert.Equal(20, Amount(1));
                Assert.Equal(40, Hold.TotalAmount.value.Value);
                Assert.True(Hold.IsFull);
                // Emptied and left out of a trim, then stored again: the next trim takes its share too.
                Hold.TakeoutResource(1);
                // Capacity 10 trims resource 2 alone to 10. After raising the capacity to 100 and
                // storing 40 of resource 1 again, the total is 50, and capacity 25 halves each
                // resource: 20 and 5.
                Hold.Capacity = 10;
                Hold.Capacity = 100;
                Hold.AddResourcePack(new ResourcePack(1, 40, State.ResourceFactory));
                Hold.Capacity = 25;
                Assert.Equal(20, Amount(1));
                Assert.Equal(5, Amount(2));
            }
            finally
            {
                Hold.Capacity = capacity;
            }
        }

        [Fact]
        public void SellingFromTheHoldPaysForAllOrPartAndDroppingPaysNothing()
        {
            Put(1, 30);
            // The price is read for the 30 stored units before selling.
            double soft = Soft, price = Hold.GetSellResourcePrice(Hold.GetResource(1)).value.Value;
            Hold.SellResource(1, false);
            Assert.Equal(0, Amount(1));
            Assert.Equal(soft + price, Soft, 6);
            Put(1, 30);
            float part = game.Game.ShopingManager.State.SubscriptionModule.Data.sellResourcesPart;
            // Selling with true sells only the part given by the subscription's sellResourcesPart:
            // with a part of 0.25, 22.5 of the 30 remain and a quarter of the price is paid.
            Hold.SellResource(1, true);
            Assert.Equal(30 * (1 - part), Amount(1), 6);
            Assert.Equal(soft + price * (1 + part), Soft, 6);
            // Taking out the whole amount drops it: the resource is gone and soft currency stays
            // as it was after the partial sale.
            Hold.TakeoutResource(1, 1f);
            Assert.Equal(0, Amount(1));
            Assert.Equal(soft + price * (1 + part), Soft, 6);
        }

        [Fact]
        public void AResourceWithoutItsLicenceIsNeitherSoldNorBought()
        {
            // The last resource without a licence; 10 of it are stored even so, and hard currency
            // is added so that the purchase has currency to draw on.
            int id = Unlicensed.Last().Id;
            Put(id, 10);
            Shop.AddHardCurrency(10);
            double soft = Soft, hard = Hard;
            int failed = 0;
            Hold.SellResource(id, false, null, (c, m) => failed++);
            Hold.PurchaseResources(id, 10, null, (c, m) => failed++);
            // The sale and the purchase each call their failure callback, and the amount and both
            // currencies stay as they were.
            Assert.Equal(2, failed);
            Assert.Equal(10, Amount(id));
            Assert.Equal(soft, Soft);
            Assert.Equal(hard, Hard);
        }

        [Fact]
        public void BuyingAResourceLicenceBySoftCurrency()
        {
            var license = Hold.Licensor.GetLicenseById(Unlicensed.First().licenseId);
            // Soft currency equal to the licence's price is added first, so the purchase can be
            // paid.
            Shop.AddSoftCurrency(license.baseData.softPrice);
            double soft = Soft;
            bool bought = false;
            Hold.Licensor.BuyLicenseBySoftCurrency(license.Id, () => bought = true, null);
            Assert.True(bought);
            Assert.True(Hold.Licensor.IsBought(license));
            Assert.Equal(soft - license.baseData.softPrice.value.Value, Soft, 6);
        }

        [Fact]
        public void BuyingMissingResourcesForHardCurrency()
        {
            Put(1, 1);
            var step = game.Game.Configuration.data.resourcePurchaseStep;
            Shop.AddHardCurrency(step);
            // The amount that one step of hard currency buys is read before buying; afterwards the
            // stored 1 grows by that amount and hard currency falls by the step.
            double hard = Hard, amount = Hold.GetPurchaseAmountOfResourcesForHardCurrency(1, step).value.Value;
            bool bought = false;
            Hold.PurchaseResources(1, step, () => bought = true);
            Assert.True(bought);
            Assert.True(amount > 0);
            Assert.Equal(1 + amount, Amount(1), 6);
            Assert.Equal(hard - step.value.Value, Hard, 6);
        }

        [Fact]
        public void ShortOfCurrencyNeitherALicenceNorResourcesAreBought()
        {
            var license = Hold.Licensor.GetLicenseById(Unlicensed.First().licenseId);
            Put(1, 1);
            var soft = game.Game.ShopingManager.State.SoftCurrency;
            var hard = game.Game.ShopingManager.State.HardCurrency;
            // Both currencies are spent down to nothing, so the soft licence, the hard licence and
            // the resource purchase each fail.
            Shop.SpendSoftCurrency(soft);
            Shop.SpendHardCurrency(hard);
            int failed = 0;
            Hold.Licensor.BuyLicenseBySoftCurrency(license.Id, null, (c, m) => failed++);
            Hold.Licensor.BuyLicenseByHardCurrency(license.Id, null, (c, m) => failed++);
            Hold.PurchaseResources(1, 10, null, (c, m) => failed++);
            // The total left is read before the currencies are added back, and the asserts come
            // after that, so a failing assert does not skip the adding back.
            double left = Soft + Hard;
            Shop.AddSoftCurrency(soft);
            Shop.AddHardCurrency(hard);
            Assert.Equal(3, failed);
            Assert.Equal(0, left);
            Assert.False(Hold.Licensor.IsBought(license));
            Assert.Equal(1, Amount(1));
        }
    }
}
