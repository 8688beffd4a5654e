/*
 * Fills a Clan from the whole response body, updating the clan given at construction in place if
 * one was passed and a freshly created one otherwise; conversion always reports success.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
    internal class ClanCreateConverter : DataConverter<Clan>
    {
        internal ClanCreateConverter(Block<Clan> onConvert, Clan clan = null) : base(onConvert, null, clan)
        {
        }

        protected override bool Convert(ref Clan instance, JSONNode data)
        {
            if (instance == null)
            {
                instance = new Clan();
            }
            instance.FromJson(data);
            
            return true;
        }
    }
}
