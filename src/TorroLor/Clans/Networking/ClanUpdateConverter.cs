/*
 * Applies a clan-update response to the clan passed at construction, or to a new Clan if that was
 * null, reading the fields from the "updated_clan" node.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
    internal class ClanUpdateConverter : DataConverter<Clan>
    {
        internal ClanUpdateConverter(Block<Clan> onConvert, FailBlock onFail, Clan clan) : base(onConvert, onFail, clan)
        {
        }

        protected override bool Convert(ref Clan instance, JSONNode data)
        {
            // A false or missing "successful" flag fails the conversion before the clan is
            // touched, so a refused update leaves it unchanged.
            if (!data["successful"].AsBool)
            {
                return false;
            }
            if (instance == null)
            {
                instance = new Clan();
            }
            instance.FromJson(data["updated_clan"]);
            return true;
        }
    }
}
