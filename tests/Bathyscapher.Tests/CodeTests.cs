/*
 * Checks code redemption. Redeem writes the server's codes file and makes the app resume as if
 * opened by a link carrying the code. The tests then wait on the shop's currencies and chest keys
 * and check the vessel's details.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model.Shoping;
using UnityEngine;
using Xunit;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class CodeTests
    {
        /// <summary>
        /// GIFT is an add entry and SET a replace entry; the first test expects GIFT to add 1000
        /// soft, 25 hard and 2 keys, the second expects SET to make soft 4321.
        /// </summary>
        private const string Codes = "{\"GIFT\":{\"add\":{\"sft_crrnc\":1000,\"hrd_crrnc\":25,\"ks\":2}},\"SET\":{\"replace\":{\"sft_crrnc\":4321}}}";

        private readonly GameFixture game;
        private readonly ShopingState shop;

        public CodeTests(GameFixture game)
        {
            this.game = game;
            shop = ((ShopingManager)game.Game.ShopingManager).State;
        }

        [Fact]
        public void ARedeemedCodeAddsItsCurrencyAndKeys()
        {
            var soft = shop.SoftCurrency.value.Value;
            var hard = shop.HardCurrency.value.Value;
            var keys = shop.ChestKeys;

            Redeem("GIFT");

            // Keys change last to be awaited; currencies are compared to 6 decimal places.
            Assert.True(Boot.RunUntil(() => shop.ChestKeys != keys, 5f));
            Assert.Equal(keys + 2, shop.ChestKeys);
            Assert.Equal(soft + 1000, shop.SoftCurrency.value.Value, 6);
            Assert.Equal(hard + 25, shop.HardCurrency.value.Value, 6);
        }

        [Fact]
        public void AnUnknownCodeGivesNothingAndAReplacingCodeSetsTheValueAndLeavesAnInstalledDetailInstalledOnly()
        {
            var vessel = game.Game.GamingManager.State.BathyscapheModule.Bathyscaphe;
            var soft = shop.SoftCurrency.value.Value;
            var hard = shop.HardCurrency.value.Value;
            var keys = shop.ChestKeys;

            // NOPE is not in the codes, so half a second later the soft balance is unchanged.
            Redeem("NOPE");
            Boot.Run(0.5f);
            Assert.Equal(soft, shop.SoftCurrency.value.Value, 6);
            // The code also names the installed engine among the details it puts in.
            Redeem("SET", Codes.Replace("4321", "4321,\"dtls\":[" + vessel.Engine.Id + "]"));

            Assert.True(Boot.RunUntil(() => shop.SoftCurrency.value.Value == 4321, 5f));
            Assert.Equal(hard, shop.HardCurrency.value.Value, 6);
            Assert.Equal(keys, shop.ChestKeys);
            // The engine must not show up among crafted or not crafted details.
            Assert.DoesNotContain(vessel.Engine, vessel.CraftedDetails);
            Assert.DoesNotContain(vessel.Engine, vessel.NotCraftedDetails);
        }

        // The app comes back to the front opened by the deep link "?code=...": RENRIREN's Android adapter reads it from
        // the activity's intent on resume. The server reads its codes from <data>/server/codes.json.
        private void Redeem(string code, string codes = Codes)
        {
            // Creates the server folder if needed and writes the codes the server reads.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(game.Data, "server")).FullName, "codes.json"), codes);
            // Each object's private members dictionary is filled under getQuery, getData and
            // getIntent, so the resume read finds the query "code=...".
            var field = typeof(AndroidJavaObject).GetField("members", BindingFlags.Instance | BindingFlags.NonPublic);
            var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            var intent = new AndroidJavaObject("android.content.Intent");
            var uri = new AndroidJavaObject("android.net.Uri");
            ((Dictionary<string, object>)field.GetValue(uri))["getQuery"] = "code=" + code;
            ((Dictionary<string, object>)field.GetValue(intent))["getData"] = uri;
            ((Dictionary<string, object>)field.GetValue(activity))["getIntent"] = intent;
            // Pausing then resuming triggers the resume read of the intent.
            Engine.Pause(true);
            Engine.Pause(false);
            ((Dictionary<string, object>)field.GetValue(activity)).Remove("getIntent");
        }
    }
}
