/*
 * Read-only view of the clan feature's state. It covers registration, initialization and
 * validation flags, the current user and their status, and the user's clan with its title and
 * icon. It also holds the caches, the events core, and counts of join requests and unread
 * messages. Events announce clan changes, new message counts, join request counts and important
 * user actions. IsUserClan and IsCurrentUser compare a clan or user against the current one.
 */
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.Clans.Events;

namespace TorroLor.Clans
{
    internal interface IState
    {
        bool Registered { get; }
        bool Initialized { get; }
        bool Validated { get; }

        UserStatus UserStatus { get; }
        ClanUser User { get; }
        string KickerId { get; }

        string ClanTitle { get; }
        Icon ClanIcon { get; }

        Clan Clan { get; }
        long LastFeedItemId { get; }

        bool IsUserInClan { get; }

        IGameAdapter Game { get; }

        EventsCore EventsCore { get; }
        PlayerProfileCache ProfileCache { get; }
        ClanCache ClanCache { get; }

        int JoinRequestsCount { get; }

        long UnreadedMessageCount { get; }

        event Block<Clan> OnClanChanged;
        event Block OnNewMessagesCountChanged;
        event Block OnJoinRequestsCountChanged;

        event Block OnUserPerformImportantAction;

        bool IsUserClan(Clan clan);
        bool IsUserClan(string clanId);
        bool IsCurrentUser(ClanUser user);
    }
}
