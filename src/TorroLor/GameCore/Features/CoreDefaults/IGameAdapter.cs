using SimpleJSON;

namespace TorroLor.GameCore.Features.CoreDefaults
{
    /// <summary>
    /// What the framework (saving, clans, analytics) needs from the game: the player's profile,
    /// scores and currency, and the game's part of the save.
    /// </summary>
    public interface IGameAdapter
    {
        string PlayerId { get; }
        string Icon { get; }
        string Nickname { get; }
        string Country { get; }
        string PlayerKey { get; }
        string CurrencyAmount { get; }
        string SubscriptionId { get; }
        double Score { get; }
        double WeeklyScore { get; }
        long League { get; }
        long StartGameDate { get; }

        void RegisterPlayer(string nickname, string icon, string country, Block onSuccess, FailBlock onFail);
        void UpdatePlayer(string nickname, string icon, string country, Block onSuccess, FailBlock onFail);
        void PrepareForSpendCurrency(PDouble currency, Block onSuccess, FailBlock onFail);
        void AddCurrency(PDouble currency);
        void SpendCurrency(PDouble currency, PlaceOfSpendResources place);
        void GiveClanBattleReward(int battlePosition);
        void GiveClanTopReward(int topPosition);

        /// <summary>
        /// Extra data sent with a score update.
        /// </summary>
        JSONNode GenerateAdditionalScoreData();

        /// <summary>
        /// The game's section of the save file.
        /// </summary>
        JSONNode ToJson();
    }
}
