/*
 * Registers the shared game's player on the game server with a fresh nickname and adds currency,
 * then waits until the server's in-memory player record shows the same nickname and the same hard
 * currency balance. ServerPlayer reads that record through the server's private Players field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Bathyscapher.Host;
using Bathyscapher.Server;
using TorroLor.GameCore.Features.CoreDefaults;
using Xunit;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class PlayerSyncTests
    {
        private readonly GameFixture game;

        public PlayerSyncTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheProfileAndTheCurrencyReachTheGameServer()
        {
            IGameAdapter player = game.Game;
            // A random six-character suffix gives each run a nickname the server has not seen yet.
            string nick = "Diver" + Guid.NewGuid().ToString("N").Substring(0, 6);
            bool registered = false;
            player.RegisterPlayer(nick, "3", "RU", () => registered = true, null);
            Assert.True(Boot.RunUntil(() => registered, 10f));
            Assert.Equal(nick, ServerPlayer("nick"));

            player.AddCurrency(7);
            // The balance after adding 7; the server's copy is parsed with the invariant culture
            // and must equal it exactly within 10 s.
            double hard = game.Game.ShopingManager.State.HardCurrency.value;
            Assert.True(Boot.RunUntil(() => double.Parse(ServerPlayer("hard_currency"), CultureInfo.InvariantCulture) == hard, 10f));
        }

        // The game server's record of the game's player (the server keeps players in memory only).
        private string ServerPlayer(string field)
        {
            var players = (Dictionary<string, Dictionary<string, string>>)typeof(LocalServer)
                .GetField("Players", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game.Server);
            // The record is read under the lock on Routes.Map.
            lock (Routes.Map)
            {
                return players[game.Game.PlayerId][field];
            }
        }
    }
}
