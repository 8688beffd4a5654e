using System;
using System.Collections.Generic;
using TorroLor.Clans.Analytics;
using TorroLor.Clans.Controller;
using TorroLor.Clans.Controller.Fragments;
using TorroLor.Clans.Controller.Panels;
using TorroLor.Clans.Model;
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
                fragments.ShowPanel(state.Registered ? (ClanPanel)panels.Landing : panels.PlayerRegister);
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
        /// Default sends only a changed score; Force sends it anyway. One update is sent at a time.
        /// </summary>
        public void UpdateScore(UpdateImportance importance)
        {
            IGameAdapter game = state.Game;
            if (game == null || scoreSending)
            {
                return;
            }
            double score = game.Score;
            if (importance == UpdateImportance.Default && score == sentScore)
            {
                return;
            }
            scoreSending = true;
            JSONNode parameters = ProfileParameters();
            parameters["additional"] = game.GenerateAdditionalScoreData();
            Send("score/update", parameters, new UpdateScoreRequestConverter((answer) =>
            {
                scoreSending = false;
                sentScore = score;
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
            JSONNode parameters = ProfileParameters();
            parameters["from_feed_id"] = state.LastFeedItemId;
            Send("user/get", parameters, new GetClanUserRequestConverter((answer) =>
            {
                countersLoading = false;
                state.Apply(answer);
            }), (code, message) =>
            {
                countersLoading = false;
                Debug.LogWarning(string.Format("Clans user check failed: {0}; {1}", code, message));
            });
            state.EventsCore.BattleEvent.SynchronizeBattle(false);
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
