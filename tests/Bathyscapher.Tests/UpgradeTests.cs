/*
 * Exercises the vessel upgrade path: licensing a detail for currency, crafting it from resources
 * held in the storage hold, and installing it. It also covers moving to the next vessel, which
 * brings up a rating alert, and the failing cases, such as installing uncrafted details or
 * crafting without resources or hard currency. Another test covers the accelerator boost. The game
 * state is shared by the whole collection, so tests pick whatever detail is still available and
 * restore the currency they take away. `Fill` sets the hold to exactly the resources a craft needs
 * before each craft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Presentation.Game;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.Localization;
using TorroLor.GameCore.Features.Rate;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class UpgradeTests
    {
        private readonly GameFixture game;

        public UpgradeTests(GameFixture game)
        {
            this.game = game;
        }

        private IGamingState State => game.Game.GamingManager.State;

        private BathyscapheModule Module => State.BathyscapheModule;

        private IShopingProvider Shop => (IShopingProvider)game.Game.ShopingManager;

        [Fact]
        public void ADetailIsLicensedCraftedAndInstalled()
        {
            var vessel = Module.Bathyscaphe;
            var detail = vessel.DetailsToUnlock.First();
            var soft = Shop.CurrentSoftCurrency;
            // Exactly the unlock price is added, so after licensing, the soft balance must be back
            // to what it was.
            Shop.AddSoftCurrency(vessel.GetUnlockSoftPriceForDetail(detail));
            var installed = new List<Detail>();

            vessel.UnlockDetailBySoftCurrency(detail.Id);
            Assert.Equal(soft, Shop.CurrentSoftCurrency);
            // The hold gets exactly the detail's craft pack, so crafting must use it all and leave
            // a total of 0.
            Fill(detail.baseData.craftPack);
            vessel.CraftDetailByResources(detail.Id);
            Assert.Equal(0, (double)Module.ResourceStorage.TotalAmount.value);
            // The subscription records each install event and is disposed right after the call.
            using (vessel.OnDetailInstalled.Subscribe(d => installed.Add(d)))
            {
                vessel.InstallDetail(detail.Id, null, null);
            }

            Assert.Same(detail, vessel.GetInstalledDetail(detail.Type));
            Assert.Equal(new[] { detail }, installed);
            // Once installed, the detail must leave the crafted list.
            Assert.DoesNotContain(detail, vessel.CraftedDetails);
        }

        // The data holds two vessels, so this is the run's one vessel install; the Game scene's RateController then asks
        // for a rating, as the server's version answer allows (data/server/version.json).
        [Fact]
        public void TheNextBathyscapheIsLicensedCraftedAndInstalledAndTheGameAsksForARating()
        {
            var current = Module.Bathyscaphe;
            var next = Module.BathyscapheToUnlock;
            Assert.NotNull(next);
            // Before it is left, the first vessel (three levels a type) has a type's level 2 licensed, then gets a pack that
            // crafts its level 3 before its level 2: with both crafted, none is left to offer as the next upgrade.
            var second = current.DetailsToUnlock.First(d => d.Level == 2);
            Shop.AddSoftCurrency(current.GetUnlockSoftPriceForDetail(second));
            current.UnlockDetailBySoftCurrency(second.Id);
            current.CraftPackDetails(new[] { current.GetDetailWithTypeAndLevel(second.Type, 3), second });
            Assert.Null(current.GetNextIntalledDetail(second.Type));
            var rate = BBGC.Features.GetFeature<RateFeature>();
            // A snapshot of the rating feature's save data, loaded back in `finally` so the answer
            // given in this test does not persist.
            var answer = ((ISaveable)rate).GenerateSaveData();
            // The scene components the rating flow needs are created for this test and destroyed
            // in `finally`.
            var scene = new Component[] { ProgressTests.Make<ScreenSystem>(false), ProgressTests.Make<RateController>() };
            Button[] buttons;
            try
            {
                // Nothing in the way of the question: no repeller penalty running.
                Assert.True(game.Dive(() => !State.RepellerProcessor.IsEnabled, 120f));
                var soft = Shop.CurrentSoftCurrency;
                // Again exactly the price is added, so licensing the next vessel must leave the
                // soft balance unchanged.
                Shop.AddSoftCurrency(Module.GetUnlockSoftPrice());
                var fails = 0;

                Module.UnlockBathyscapheBySoftCurrency(next.Id);
                Assert.Equal(soft, Shop.CurrentSoftCurrency);
                // Installing before crafting must fail, which is counted once.
                Module.InstallBathyscaphe(next.Id, null, (code, message) => fails++);
                Assert.Equal(1, fails);
                // The first new vessel's craft is the new-vessel tutorial's free step; later ones take the blueprint.
                Fill(next.BaseData.craftPack);
                Module.CraftBathyscapheByResources(next.Id);
                Module.InstallBathyscaphe(next.Id);
                // The rating alert is found by its localized header, and its first button, if any,
                // is clicked to answer it.
                buttons = FrameworkTests.AlertButtons(BBGC.Features.GetFeature<LocalizationFeature>().Get("BBGC_RATE_ALERT_HEADER"));
                buttons.FirstOrDefault()?.onClick.Invoke();
            }
            finally
            {
                ((ISaveable)rate).PrepareFromLoad(answer);
                foreach (var component in scene)
                {
                    Object.Destroy(component.gameObject);
                }
            }

            Assert.Same(next, Module.Bathyscaphe);
            Assert.Contains(current, Module.OldBathyscaphes);
            // The crafted vessel is installed, so none is left in the crafted list.
            Assert.Empty(Module.CraftedBathyscaphes);
            Assert.NotEmpty(buttons);
        }

        [Fact]
        public void ADetailIsNeitherCraftedWithoutItsResourcesOrTheirPriceNorInstalledBeforeCrafting()
        {
            var vessel = Module.Bathyscaphe;
            // A detail that is licensed but not yet crafted is preferred. Otherwise the first
            // detail to unlock is licensed now, for hard currency added just for that.
            var detail = vessel.NotCraftedDetails.FirstOrDefault() ?? vessel.DetailsToUnlock.First();
            if (!vessel.NotCraftedDetails.Contains(detail))
            {
                Shop.AddHardCurrency(vessel.GetUnlockHardPriceForDetail(detail));
                vessel.UnlockDetailByHardCurrency(detail.Id);
            }
            var fails = 0;
            // One unit of the pack is held; buying the rest fails without hard currency, and the unit is kept.
            var first = detail.baseData.craftPack.First();
            Fill(new Dictionary<int, ResourceAmount> { { first.Key, 1 } });
            var hard = Shop.CurrentHardCurrency;
            // With all hard currency spent, buying the missing resources cannot succeed.
            Shop.SpendHardCurrency(hard);

            // Three attempts, each expected to fail: installing the uncrafted detail, crafting it
            // from one resource unit, and crafting it while buying the rest.
            vessel.InstallDetail(detail.Id, null, (code, message) => fails++);
            vessel.CraftDetailByResources(detail.Id, null, (code, message) => fails++);
            vessel.CraftDetailWithPurchaseOfResources(detail.Id, null, (code, message) => fails++);
            // The hold total is read before hard currency is restored, so it shows what the failed
            // attempts left.
            var held = Module.ResourceStorage.TotalAmount;
            Shop.AddHardCurrency(hard);

            Assert.Equal(3, fails);
            Assert.Equal(1, (double)held.value);
            Assert.Contains(detail, vessel.NotCraftedDetails);
            Assert.NotSame(detail, vessel.GetInstalledDetail(detail.Type));
        }

        [Fact]
        public void TheBoostWorksWithItsEffectsOnceFilledUp()
        {
            var accelerator = Module.Bathyscaphe.Accelerator;
            // The game is dived for up to 300 until the accelerator is filling and unlocked.
            Assert.True(game.Dive(() => accelerator.IsFilling && !accelerator.IsLocked, 300f));
            var effects = game.EffectsCount();

            Assert.True(accelerator.Activate());
            Assert.True(accelerator.IsWorking);
            // A second activation while the boost is working is refused.
            Assert.False(accelerator.Activate());
            // Activating adds each of the accelerator's effects to the game's count.
            Assert.Equal(effects + accelerator.baseData.Effects.Count, game.EffectsCount());
        }

        // Empties the hold, then puts the pack in it (after a frame: the first tick sets the hold's capacity).
        private void Fill(IDictionary<int, ResourceAmount> pack)
        {
            // Runs one short tick before touching the hold, so the first tick has set its
            // capacity.
            game.Run(0.1f);
            var storage = Module.ResourceStorage;
            // Every resource that has appeared is taken out, so the hold holds only the given pack
            // afterwards.
            foreach (var resource in storage.AppearedResources)
            {
                storage.TakeoutResource(resource.Id);
            }
            storage.AddResourcePack(new ResourcePack(pack, State.ResourceFactory));
        }
    }
}
