namespace TorroLor.Clans.Model.Helpers
{
    internal static class ClanTextHelpers
    {
        /// <summary>
        /// A name for a player without a nickname, from the end of the id: "Diver 3f9a1c".
        /// </summary>
        internal static string PlayerIdToTempNick(this string playerId)
        {
            if (string.IsNullOrEmpty(playerId))
            {
                return "Diver";
            }
            return "Diver " + (playerId.Length > 6 ? playerId.Substring(playerId.Length - 6) : playerId);
        }

        /// <summary>
        /// 1-based place; 0 or less means not placed and shows a dash.
        /// </summary>
        internal static string PlaceToString(this long place)
        {
            return place > 0 ? place.ToString() : "-";
        }
    }
}
