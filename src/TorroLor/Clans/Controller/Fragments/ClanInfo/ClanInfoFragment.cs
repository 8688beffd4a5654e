using System.Collections.Generic;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.Helpers;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.Clans.Model.Timeline;
using TorroLor.Clans.View.ClanHelp;
using TorroLor.Clans.ViewModel.Chat;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanInfo
{
	/// <summary>
	/// A clan with its members: the given clan, or else the player's. The clan and the members'
	/// profiles are loaded before the list is filled. While the player is in no clan, a clan
	/// offers joining it; the player's own clan offers leaving it, editing it to its
	/// administrator, and its chat: the timeline newest first, grouped by FeedGroup (reading it
	/// clears the unread count; the new-messages strip shows while there were unread messages),
	/// and the input that sends a message that is not empty. After joining or leaving the clan is
	/// loaded again.
	/// </summary>
	internal class ClanInfoFragment : Fragment
	{
		[SerializeField] private UsersListController usersList = null;
		[SerializeField] private Text title = null;
		[SerializeField] private Button joinButton = null;
		[SerializeField] private Button leaveButton = null;
		[SerializeField] private Button editButton = null;
		[SerializeField] private GameObject chat = null;
		[SerializeField] private Text timeline = null;
		[SerializeField] private NewMessagesLineAnimator newMessagesLine = null;
		[SerializeField] private InputField messageInput = null;
		[SerializeField] private Button sendButton = null;

		private readonly List<FeedItem> feed = new List<FeedItem>();

		internal override FragmentKind Kind => FragmentKind.ClanInfo;

		internal Clan Clan { get; set; }

		protected override void Start()
		{
			base.Start();
			ClanFullSettings settings = FragmentsController.Settings;
			usersList.Inject(FragmentsController.Core, settings.configuration.ProfileIcons, settings.scoreIcon,
				settings.subscriptionSprites, this);
			ClanCore core = FragmentsController.Core;
			joinButton.onClick.AddListener(() => core.JoinClan(Clan.Id, Load, OnLoadFailed));
			leaveButton.onClick.AddListener(() => core.LeaveClan(Load, OnLoadFailed));
			editButton.onClick.AddListener(() => FragmentsController.Show(FragmentKind.ClanEdit));
			sendButton.onClick.AddListener(OnSendClick);
			Load();
		}

		internal void OnUserSelected(ClanUser user, IPlayerProfile profile, Vector2 position, Camera camera)
		{
			FragmentsController.ShowPlayerInfo(user.Id, user, profile);
		}

		private void Load()
		{
			IState state = FragmentsController.Core.State;
			Clan clan = Clan ?? state.Clan;
			if (clan == null)
			{
				return;
			}
			state.ClanCache.LoadClanAsync(clan.Id, true, (loaded) =>
			{
				if (Disposed)
				{
					return;
				}
				Clan = loaded;
				if (title != null)
				{
					title.text = loaded.Title;
				}
				bool own = state.IsUserClan(loaded);
				joinButton.gameObject.SetActive(!state.IsUserInClan);
				leaveButton.gameObject.SetActive(own);
				editButton.gameObject.SetActive(own && state.User != null && state.User.Role.IsAdministrator());
				chat.SetActive(own);
				if (own)
				{
					LoadTimeline();
				}
				var users = new List<ClanUser>(loaded.Users);
				state.ProfileCache.LoadPlayersAsync(users.ConvertAll(user => user.Id), () =>
				{
					if (!Disposed)
					{
						usersList.Users = users;
					}
				}, OnLoadFailed);
			}, OnLoadFailed);
		}

		private void LoadTimeline()
		{
			newMessagesLine.gameObject.SetActive(FragmentsController.Core.State.UnreadedMessageCount > 0);
			FragmentsController.Core.GetTimeline(feed.Count > 0 ? feed[0].id : 0, (items) =>
			{
				if (Disposed)
				{
					return;
				}
				feed.InsertRange(0, items);
				var groups = new List<FeedGroup>();
				FeedGroup.UpdateGroups(feed, groups);
				timeline.text = string.Join("\n\n", groups.FindAll(group => group.feedItems.Count > 0).ConvertAll(GroupText).ToArray());
			}, OnLoadFailed);
		}

		/// <summary>
		/// The player's name, then the group's messages or the clan's notice.
		/// </summary>
		private string GroupText(FeedGroup group)
		{
			string playerId = group.feedItems[0].playerId;
			IPlayerProfile profile = FragmentsController.Core.State.ProfileCache.GetCachedPlayer(playerId);
			List<string> lines = group.feedItems.ConvertAll(item => FeedItemTypeUtils.IsAnyMessage(item.feedType)
				? item.text : ClansLocalization.Get("CLANS_FEED_" + item.feedType.ToString().ToUpperInvariant()));
			lines.Insert(0, (profile != null && !string.IsNullOrEmpty(profile.Nickname) ? profile.Nickname : playerId.PlayerIdToTempNick()) + ":");
			return string.Join("\n", lines.ToArray());
		}

		private void OnSendClick()
		{
			string text = messageInput.text.Trim();
			if (text.Length == 0)
			{
				return;
			}
			FragmentsController.Core.SendMessage(text, () =>
			{
				messageInput.text = string.Empty;
				if (!Disposed)
				{
					LoadTimeline();
				}
			}, OnLoadFailed);
		}

		private void OnLoadFailed(long errorCode, string message)
		{
			Debug.LogFormat("ClanInfo load failed: {0}; {1}", errorCode, message);
			if (!Disposed)
			{
				ShowError(Load);
			}
		}
	}
}
