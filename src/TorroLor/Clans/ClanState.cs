/*
 * Keeps the player's clan standing, the join-request and unread counters and the feed position.
 * ClanCore updates it through Apply, SetClan, ReadFeed and SetJoinRequestsCount. Each counter
 * raises its event only when its value actually changes. Game is assigned from outside; until then
 * Registered, Validated and IsCurrentUser stay false. ToJson and FromJson carry only the last feed
 * id and whatever EventsCore writes, so the clan, status and counters come back from the next
 * server answer.
 */
using TorroLor.Clans.Events;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.GameCore.Features.CoreDefaults;
using SimpleJSON;

namespace TorroLor.Clans
{
    /// <summary>
    /// The clan state ClanCore keeps, shown to the rest as IState. The player counts as
    /// registered once the game has a nickname for them.
    /// </summary>
    internal class ClanState : IState
    {
        internal ClanState(ClanCore core)
        {
            EventsCore = new EventsCore(core);
            ProfileCache = new PlayerProfileCache(core);
            ClanCache = new ClanCache(core);
        }

        public event Block<Clan> OnClanChanged;
        public event Block OnNewMessagesCountChanged;
        public event Block OnJoinRequestsCountChanged;
        public event Block OnUserPerformImportantAction;

        public bool Registered => Game != null && !string.IsNullOrEmpty(Game.Nickname);
        public bool Initialized { get; private set; }
        public bool Validated => Game != null && !string.IsNullOrEmpty(Game.PlayerId);

        public UserStatus UserStatus { get; private set; } = UserStatus.NoClan;
        public ClanUser User { get; private set; }
        public string KickerId { get; private set; }

        public string ClanTitle => Clan != null ? Clan.Title : null;
        public Icon ClanIcon => Clan != null ? Clan.Icon : null;

        public Clan Clan { get; private set; }
        public long LastFeedItemId { get; internal set; }

        /// <summary>
        /// Both an in-clan status and a Clan object are needed, so a status without a clan still
        /// counts as outside a clan for IsUserClan and score updates.
        /// </summary>
        public bool IsUserInClan => UserStatusUtils.InClan(UserStatus) && Clan != null;

        public IGameAdapter Game { get; internal set; }

        public EventsCore EventsCore { get; private set; }
        public PlayerProfileCache ProfileCache { get; private set; }
        public ClanCache ClanCache { get; private set; }

        public int JoinRequestsCount { get; private set; }
        public long UnreadedMessageCount { get; private set; }

        public bool IsUserClan(Clan clan)
        {
            return clan != null && IsUserClan(clan.Id);
        }

        public bool IsUserClan(string clanId)
        {
            // IsUserInClan is checked first, so Clan is non-null when Clan.Id is read.
            return IsUserInClan && clanId != null && clanId == Clan.Id;
        }

        public bool IsCurrentUser(ClanUser user)
        {
            return user != null && Game != null && user.Id == Game.PlayerId;
        }

        internal void Apply(ClanUserAnswer answer)
        {
            KickerId = answer.KickerId;
            SetClan(answer.Status, answer.Clan, answer.User);
            // Initialized is set only after SetClan, so OnClanChanged handlers run during the
            // first answer still see it as false.
            Initialized = true;
            SetJoinRequestsCount(answer.JoinRequestsCount);
            // Comparing before assigning keeps OnNewMessagesCountChanged from firing when the
            // server repeats the same count.
            if (UnreadedMessageCount != answer.UnreadMessagesCount)
            {
                UnreadedMessageCount = answer.UnreadMessagesCount;
                DelegateUtils.SafeInvoke(OnNewMessagesCountChanged);
            }
        }

        /// <summary>
        /// OnClanChanged comes when the player's clan or status changed.
        /// </summary>
        internal void SetClan(UserStatus status, Clan clan, ClanUser user)
        {
            // Only the status and clan id are compared. Example: status unchanged and clan "A"
            // replaced by a fresh "A" object gives false, so Clan is swapped silently. No clan
            // before and after gives null == null, so no event either.
            bool clanChanged = UserStatus != status || (Clan != null ? Clan.Id : null) != (clan != null ? clan.Id : null);
            UserStatus = status;
            User = user;
            Clan = clan;
            // Runs on every call, changed or not, so the cache receives the latest clan object
            // even when no event follows.
            ClanCache.Put(Clan);
            if (clanChanged)
            {
                DelegateUtils.SafeInvoke(OnClanChanged, Clan);
            }
        }

        /// <summary>
        /// The timeline was read up to the given item: no message is unread any more.
        /// </summary>
        internal void ReadFeed(long lastItemId)
        {
            LastFeedItemId = lastItemId;
            if (UnreadedMessageCount != 0)
            {
                UnreadedMessageCount = 0;
                DelegateUtils.SafeInvoke(OnNewMessagesCountChanged);
            }
        }

        internal void Apply(UpdateScoreAnswer answer)
        {
            if (User != null)
            {
                // The player's score is stored even outside a clan, while the clan score is
                // written only to the player's own clan.
                User.Score = answer.Score;
            }
            if (Clan != null && IsUserInClan)
            {
                Clan.Score = answer.ClanScore;
            }
        }

        internal void SetJoinRequestsCount(int count)
        {
            if (JoinRequestsCount != count)
            {
                JoinRequestsCount = count;
                DelegateUtils.SafeInvoke(OnJoinRequestsCountChanged);
            }
        }

        internal void UserPerformedImportantAction()
        {
            DelegateUtils.SafeInvoke(OnUserPerformImportantAction);
        }

        internal JSONNode ToJson()
        {
            JSONObject node = new JSONObject();
            // LastFeedItemId and the EventsCore data share one JSON object, which FromJson reads
            // back the same way.
            node["last_feed_id"] = LastFeedItemId;
            EventsCore.WriteTo(node);
            return node;
        }

        internal void FromJson(JSONNode node)
        {
            if (node == null)
            {
                // A null node keeps the current feed id and events data untouched.
                return;
            }
            LastFeedItemId = node["last_feed_id"].AsLong;
            EventsCore.ReadFrom(node);
        }
    }
}
