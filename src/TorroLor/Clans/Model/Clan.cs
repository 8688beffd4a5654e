using System.Collections.Generic;
using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// A clan as the server sends it. The member list comes only with a full clan ("users", keyed
    /// by user id); a reply without it keeps the members already known.
    /// </summary>
    public class Clan
    {
        private readonly Dictionary<string, ClanUser> users = new Dictionary<string, ClanUser>();

        public Clan()
        {
        }

        public Clan(JSONNode node)
        {
            FromJson(node);
        }

        public string Id { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public Icon Icon { get; private set; }
        public long Score { get; internal set; }
        public int Amount { get; private set; }
        public int Capacity { get; private set; }
        public bool IsPublic { get; private set; }

        internal ICollection<ClanUser> Users => users.Values;

        internal ClanUser GetUser(string id)
        {
            ClanUser user;
            return id != null && users.TryGetValue(id, out user) ? user : null;
        }

        /// <summary>
        /// Known members are updated in place, so views holding them see the change.
        /// </summary>
        public void FromJson(JSONNode node)
        {
            Id = node["id"];
            Title = node["title"];
            Description = node["description"];
            Icon = Icon.FromJson(node["icon"]);
            Score = node["score"].AsLong;
            Amount = node["amount"].AsInt;
            Capacity = node["capacity"].AsInt;
            IsPublic = node["is_public"].AsBool;

            JSONNode usersNode = node["users"];
            if (usersNode.Tag == JSONNodeType.None)
            {
                return;
            }
            var known = new Dictionary<string, ClanUser>(users);
            users.Clear();
            foreach (var pair in usersNode.ChildsWithKeys)
            {
                ClanUser user;
                if (known.TryGetValue(pair.Key, out user))
                {
                    user.FromJson(pair.Value);
                }
                else
                {
                    user = new ClanUser(pair.Value);
                }
                users[pair.Key] = user;
            }
        }
    }
}
