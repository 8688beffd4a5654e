using System;
using System.Collections.Generic;
using TorroLor.Clans.Analytics;
using TorroLor.Clans.Controller;
using TorroLor.Clans.Controller.Fragments;
using TorroLor.Clans.Controller.Fragments.ClanTop;
using TorroLor.Clans.Controller.Panels;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.Timeline;
using TorroLor.Clans.Networking;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.GameCore.Features.CoreDefaults.Analytics;
using TorroLor.GameCore.Networking;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace TorroLor.Clans
{
    /// <summary>
    /// The clan client. It talks to the clans server as the player the game adapter names (every
    /// request carries "player_id" and "player_key"), keeps the clan state, sends the player's
    /// score, and opens the clan screens under the root the game gives.
    /// </summary>
    public class ClanCore
    {
        /// <summary>
        /// Code of a request made before the game is connected.
        /// </summary>
        internal const long NotConnectedCode = -2;

        private readonly ClanFullSettings settings;
        private readonly ClanState state;
        private readonly RequestSender sender;
        private readonly Subject<bool> clansShowStateChanged = new Subject<bool>();
        private IAnalyticsAdapter analytics;
        private FragmentsController fragments;
        private bool countersLoading;
        private bool scoreSending;
        private double sentScore = double.NaN;
        private string sentAdditional;

        private ClanCore(ClanFullSettings settings)
        {
            this.settings = settings;
            sender = new RequestSender(settings.configuration.ServerUrl);
            state = new ClanState(this);
        }

        public enum UpdateImportance
        {
            Default,
            Force
        }

        public bool IsClansShowed { get; private set; }

        public IObservable<bool> OnClansShowStateChanged => clansShowStateChanged;

        internal IState State => state;

        internal ClanFullSettings Settings => settings;

        public static ClanCore Init(ClanFullSettings settings)
        {
            ClansLocalization.Localizator = settings.configuration.Localizator;
            return new ClanCore(settings);
        }

        /// <summary>
        /// Loads the player's clan standing straight away.
        /// </summary>
        public void ConnectWithGame(IGameAdapter game, IAnalyticsAdapter analytics)
        {
            state.Game = game;
            this.analytics = analytics;
            CheckCounters();
        }

        public JSONNode ToJson()
        {
            return state.ToJson();
        }

        public void InitState(JSONNode data)
        {
            state.FromJson(data);
        }

        /// <summary>
        /// The landing panel, or the register panel while the player has no nickname.
        /// </summary>
        public void Show(RectTransform root)
        {
            ClanPanels panels = settings.configuration.Panels;
            Open(root);
            if (panels != null)
            {
                fragments.ShowPanel(state.Registered ? panels.Landing : panels.PlayerRegister);
            }
            CheckCounters();
        }

        public void ShowFragment(RectTransform root, FragmentKind kind)
        {
            ClanPanels panels = settings.configuration.Panels;
            Open(root);
            if (panels != null)
            {
                fragments.ShowPanel(panels.FragmentsPanel);
            }
            fragments.Show(kind);
        }

        /// <summary>
        /// Default sends only a changed score or additional data; Force sends them anyway. One
        /// update is sent at a time.
        /// </summary>
        public void UpdateScore(UpdateImportance importance)
        {
            IGameAdapter game = state.Game;
            if (game == null || scoreSending)
            {
                return;
            }
            double score = game.Score;
            JSONNode additional = game.GenerateAdditionalScoreData();
            if (importance == UpdateImportance.Default && score == sentScore && additional.ToString() == sentAdditional)
            {
                return;
            }
            scoreSending = true;
            JSONNode parameters = ProfileParameters();
            parameters["additional"] = additional;
            Send("score/update", parameters, new UpdateScoreRequestConverter((answer) =>
            {
                scoreSending = false;
                sentScore = score;
                sentAdditional = additional.ToString();
                state.Apply(answer);
            }), (code, message) =>
            {
                scoreSending = false;
                Debug.LogWarning(string.Format("Clans score update failed: {0}; {1}", code, message));
            });
        }

        /// <summary>
        /// Refreshes the player's clan standing with the join request and unread message counts,
        /// and the battle.
        /// </summary>
        public void CheckCounters()
        {
            if (state.Game == null || countersLoading)
            {
                return;
            }
            countersLoading = true;
            SendForStanding("user/get", ProfileParameters(), () => countersLoading = false, (code, message) =>
            {
                countersLoading = false;
                Debug.LogWarning(string.Format("Clans user check failed: {0}; {1}", code, message));
            });
            state.EventsCore.BattleEvent.SynchronizeBattle(false);
        }

        /// <summary>
        /// Local and World are the clan tops, Local among the clans of the player's country.
        /// </summary>
        internal void GetTop(TopType type, Block<TopResponse> onSuccess, FailBlock onFail)
        {
            JSONObject parameters = new JSONObject();
            parameters["type"] = (int)type;
            Send("top", parameters, new TopResponseConverter(false, onSuccess), onFail);
        }

        /// <summary>
        /// The clans a player with no clan is offered to join.
        /// </summary>
        internal void GetClans(Block<List<Clan>> onSuccess, FailBlock onFail)
        {
            Send("clan/list", new JSONObject(), new ClanListConverter(onSuccess), onFail);
        }

        /// <summary>
        /// The player becomes the administrator of the new clan.
        /// </summary>
        internal void CreateClan(string title, Icon icon, bool isPublic, Block onSuccess, FailBlock onFail)
        {
            Pay(settings.parameters.createClanPrice, PlaceOfSpendResources.CreateClan, (refund) =>
                Send("clan/create", ClanParameters(title, icon, isPublic), new ClanCreateConverter((clan) =>
                {
                    state.SetClan(UserStatus.InClan, clan, clan.GetUser(state.Game.PlayerId));
                    DelegateUtils.SafeInvoke(onSuccess);
                }), refund), onFail);
        }

        /// <summary>
        /// Edits the player's clan (its administrator's right); the clan is updated in place.
        /// </summary>
        internal void UpdateClan(string title, Icon icon, bool isPublic, Block onSuccess, FailBlock onFail)
        {
            Pay(settings.parameters.updateClanPrice, PlaceOfSpendResources.UpdateClan, (refund) =>
                Send("clan/update", ClanParameters(title, icon, isPublic), new ClanUpdateConverter((clan) =>
                    DelegateUtils.SafeInvoke(onSuccess), refund, state.Clan), null), onFail);
        }

        /// <summary>
        /// Joins a public clan with room at once; a private one gets a join request, and the
        /// player stays with no clan, that clan being the one the request waits at.
        /// </summary>
        internal void JoinClan(string clanId, Block onSuccess, FailBlock onFail)
        {
            JSONObject parameters = new JSONObject();
            parameters["clan_id"] = clanId;
            SendForStanding("clan/join", parameters, onSuccess, onFail);
        }

        internal void LeaveClan(Block onSuccess, FailBlock onFail)
        {
            SendForStanding("clan/leave", new JSONObject(), onSuccess, onFail);
        }

        /// <summary>
        /// The timeline items of the player's clan after fromId, newest first. Reading them moves
        /// LastFeedItemId to the newest item, so no message counts as unread.
        /// </summary>
        internal void GetTimeline(long fromId, Block<List<FeedItem>> onSuccess, FailBlock onFail)
        {
            JSONObject parameters = new JSONObject();
            parameters["from_id"] = fromId;
            Send("timeline/get", parameters, new GetTimelineRequestConverter((items) =>
            {
                if (items.Count > 0)
                {
                    state.ReadFeed(items[0].id);
                }
                DelegateUtils.SafeInvoke(onSuccess, items);
            }), onFail);
        }

        internal void SendMessage(string text, Block onSuccess, FailBlock onFail)
        {
            JSONObject parameters = new JSONObject();
            parameters["text"] = text;
            Send("message/send", parameters, new SuccessResponceConverter((answer) =>
            {
                if (answer.IsSuccess)
                {
                    DelegateUtils.SafeInvoke(onSuccess);
                }
                else
                {
                    DelegateUtils.SafeInvoke(onFail, DataConverter<NetworkSuccessAnswer>.WrongAnswerCode, "Not sent");
                }
            }, "sent"), onFail);
        }

        internal void GetIncomingPlayers(Block<ClanUser[]> onSuccess, FailBlock onFail)
        {
            Send("clan/requests", new JSONObject(), new GetJoinRequestsConverter(state.Clan, (users) =>
            {
                state.SetJoinRequestsCount(users.Length);
                DelegateUtils.SafeInvoke(onSuccess, users);
            }, onFail), null);
        }

        /// <summary>
        /// Accepts a join request, or raises a member one role.
        /// </summary>
        internal void PromotePlayer(string userId, Block onSuccess, FailBlock onFail)
        {
            ChangeMember("clan/promote", "promoted", userId, onSuccess, onFail);
        }

        /// <summary>
        /// Declines a join request, or kicks a member.
        /// </summary>
        internal void KickFromClan(string userId, Block onSuccess, FailBlock onFail)
        {
            ChangeMember("clan/kick", "kicked", userId, onSuccess, onFail);
        }

        internal void Close()
        {
            if (fragments != null)
            {
                fragments.Dispose();
                fragments = null;
            }
            SetShowed(false);
        }

        internal void Send<T>(string path, JSONNode parameters, DataConverter<T> converter, FailBlock onFail)
        {
            IGameAdapter game = state.Game;
            if (game == null)
            {
                converter.Fail(NotConnectedCode, "Clans are not connected with the game", onFail);
                return;
            }
            parameters["player_id"] = game.PlayerId;
            parameters["player_key"] = game.PlayerKey;
            sender.Send(path, parameters, converter, onFail);
        }

        private void ChangeMember(string path, string answerKey, string userId, Block onSuccess, FailBlock onFail)
        {
            JSONObject parameters = new JSONObject();
            parameters["user_id"] = userId;
            Send(path, parameters, new SuccessResponceConverter((answer) =>
            {
                if (!answer.IsSuccess)
                {
                    DelegateUtils.SafeInvoke(onFail, DataConverter<NetworkSuccessAnswer>.WrongAnswerCode, "Not " + answerKey);
                    return;
                }
                PostEvent("clans_member_" + answerKey);
                state.UserPerformedImportantAction();
                CheckCounters();
                DelegateUtils.SafeInvoke(onSuccess);
            }, answerKey), onFail);
        }

        /// <summary>
        /// A request whose reply is the player's clan standing, as the state takes it.
        /// </summary>
        private void SendForStanding(string path, JSONNode parameters, Block onSuccess, FailBlock onFail)
        {
            parameters["from_feed_id"] = state.LastFeedItemId;
            Send(path, parameters, new GetClanUserRequestConverter((answer) =>
            {
                state.Apply(answer);
                DelegateUtils.SafeInvoke(onSuccess);
            }), onFail);
        }

        /// <summary>
        /// A payment the game refuses sends nothing; the price is spent before sending and given
        /// back when the request fails.
        /// </summary>
        private void Pay(long price, PlaceOfSpendResources place, Block<FailBlock> send, FailBlock onFail)
        {
            IGameAdapter game = state.Game;
            game.PrepareForSpendCurrency(price, () =>
            {
                game.SpendCurrency(price, place);
                send((code, message) =>
                {
                    game.AddCurrency(price);
                    DelegateUtils.SafeInvoke(onFail, code, message);
                });
            }, onFail);
        }

        private static JSONObject ClanParameters(string title, Icon icon, bool isPublic)
        {
            JSONObject parameters = new JSONObject();
            parameters["title"] = title;
            parameters["icon"] = icon.ToString();
            parameters["is_public"] = isPublic;
            return parameters;
        }

        private JSONNode ProfileParameters()
        {
            IGameAdapter game = state.Game;
            JSONObject node = new JSONObject();
            node["nick"] = game.Nickname;
            node["icon"] = game.Icon;
            node["country"] = game.Country;
            node["score"] = game.Score;
            node["weekly_score"] = game.WeeklyScore;
            node["subscription_id"] = game.SubscriptionId;
            node["league"] = game.League;
            node["start_date"] = game.StartGameDate;
            return node;
        }

        private void PostEvent(string eventName)
        {
            if (analytics == null || state.Clan == null)
            {
                return;
            }
            analytics.PostEvent(eventName, new Dictionary<string, object>
            {
                { ParametersKeys.clanId, state.Clan.Id },
                { ParametersKeys.clanName, state.Clan.Title }
            });
        }

        private void Open(RectTransform root)
        {
            if (fragments != null)
            {
                fragments.Dispose();
            }
            fragments = new FragmentsController(this, root);
            SetShowed(true);
        }

        private void SetShowed(bool showed)
        {
            if (IsClansShowed == showed)
            {
                return;
            }
            IsClansShowed = showed;
            clansShowStateChanged.OnNext(showed);
        }
    }
}
