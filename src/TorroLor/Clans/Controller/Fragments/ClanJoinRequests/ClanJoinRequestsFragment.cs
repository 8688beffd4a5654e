/*
 * Lists the players who are waiting to join the clan. Start shows the loader and asks the clan
 * core for incoming players, then passes their ids to the profile cache. Once the profiles load,
 * one JoinRequestCell is built per non-null user with its cached profile. If the player list
 * fails, the loader is hidden after loaderDelay and an error offering a retry through LoadPlayers
 * is shown; a profile failure only hides the loader. Disposed checks keep late callbacks away from
 * a gone fragment.
 */
using System.Collections.Generic;
using TorroLor.Clans.Controller.Common;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.GameCore.Configurations;
using TorroLor.GameCore.Features.Notifications;
using TorroLor.GameCore.Graphic;
using TorroLor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanJoinRequests
{
	internal class ClanJoinRequestsFragment : Fragment
	{
		[SerializeField] private JoinRequestCell cellPrefab = null;
		[SerializeField] private Image background = null;
		[SerializeField] private Text title = null;
		
		private ClanCore core;
		private NotificationsFeature notifications;
		private PredefinedIconsContainer profileIcons;
		private SpritePack scorePack;
		
		private ClanUser[] users;
		
		
		internal override FragmentKind Kind { get { return FragmentKind.ClanJoinRequests;} }
		
		
		internal void Inject (ClanCore core, PredefinedIconsContainer profileIcons, SpritePack scorePack, NotificationsFeature notifications) {
			this.core = core;
			this.notifications = notifications;
			
			this.profileIcons = profileIcons;
			this.scorePack = scorePack;
		}
		
		protected override void Start () {
			base.Start ();
			
			LoadPlayers ();
		}
		
		private void LoadPlayers () {
			ShowLoader (this.title.text, this.background.color);
			core.GetIncomingPlayers (new Block<ClanUser[]>(OnClanUsersLoaded), new FailBlock(OnClanUsersLoadingFailed));
		}
		
		private void OnClanUsersLoaded (ClanUser[] users) {
			if (Disposed) {
				return;
			}
			
			var ranksIds = new List<string> ();
			this.users = users;
			foreach (var user in this.users) {
				ranksIds.Add (user.Id);
			}
			
			core.State.ProfileCache.LoadPlayersAsync (ranksIds, new Block (OnProfilesLoaded), new FailBlock (OnProfilesLoadFailed));
		}
		
		private void OnProfilesLoaded () {
			// The loader hides after loaderDelay whether or not any cell is built.
			LeanTween.delayedCall (this.gameObject, this.loaderDelay, this.HideLoader);
			
			if (this.users == null) {
				return;
			}
			
			foreach (var user in this.users) {
				if (user == null) {
					continue;
				}
				
				// Cells are appended to the scroll content in the order of the loaded user array.
				var cell = Instantiate (this.cellPrefab);
				
				cell.RectTransform.SetParent (this.Scroll.content, false);
				cell.RectTransform.SetAsLastSibling ();
				
				cell.Inject (
					fragmentsController: this.FragmentsController,
					core: this.core,
					notifications: this.notifications,
					user: user,
					profile: core.State.ProfileCache.GetCachedPlayer (user.Id),
					userIcons: this.profileIcons,
					scorePack: this.scorePack
				);
			}
		}
		
		private void OnClanUsersLoadingFailed (long errorCode, string erorMessage) {
			Debug.LogFormat ("OnClanUsersLoadingFailed: {0}; {1}", errorCode, erorMessage);
			
			if (Disposed) {
				return;
			}
			
			// The delayed call checks Disposed again, since the fragment may be disposed during
			// the delay.
			LeanTween.delayedCall (this.gameObject, this.loaderDelay, () => {
				
				if (Disposed) {
					return;
				}
				
				HideLoader ();
				ShowError (new Block (this.LoadPlayers));
				
			});
		}
		
		private void OnProfilesLoadFailed (long errorCode, string erorMessage) {
			Debug.LogFormat ("OnProfilesLoadFailed: {0}; {1}", errorCode, erorMessage);
			LeanTween.delayedCall (this.gameObject, this.loaderDelay, this.HideLoader);
		}
	}
}
