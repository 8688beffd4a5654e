/*
 * Shows one join request with accept and decline buttons. The fragment calls Inject right after
 * instantiation; Start then fills the texts and icon, or deactivates the cell when the user or
 * profile is missing. Accept promotes the player and decline kicks them through the clan core;
 * while the request runs, the buttons stop taking clicks and the chosen button's loader animates.
 * Success waits one second, shows an accepted or declined icon and cross-fades to the complete
 * group; failure shows a warning, stops the loader and re-enables the buttons.
 */
using System;
using TorroLor.Chronometer;
using TorroLor.Clans.Controller.Common;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.Helpers;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.Clans.View.Icons;
using TorroLor.GameCore.Configurations;
using TorroLor.GameCore.Features.Notifications;
using TorroLor.Utils;
using TorroLor.Utils.Components;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanJoinRequests
{
	[RequireComponent(typeof(RectTransform))]
	internal class JoinRequestCell : MonoBehaviour
	{
		[SerializeField] private Text nameText = null;
		[SerializeField] private Text scoreText = null;
		[SerializeField] private Text weeklyScoreText = null;
		[SerializeField] private Text onlineDateText = null;
		[SerializeField] private PredefinedIconView playerIcon = null;
		[SerializeField] private SpritePackView scoreImage = null;
		
		[SerializeField] private Button profileButton = null;
		
		[SerializeField] private Button acceptButton = null;
		[SerializeField] private Button declineButton = null;
		
		[SerializeField] private ButtonLoaderAnimator acceptLoader = null;
		[SerializeField] private ButtonLoaderAnimator declineLoader = null;
		
		[SerializeField] private GameObject acceptedIcon = null;
		[SerializeField] private GameObject declinedIcon = null;
		
		[SerializeField] private CanvasGroup buttonsGroup = null;
		[SerializeField] private CanvasGroup completeGroup = null;
		
		private FragmentsController fragmentsController;
		private ClanCore core;
		private NotificationsFeature notifications;
		private PredefinedIconsContainer userIcons;
		
		
		private ClanUser user;
		private IPlayerProfile profile;
		
		/// <summary>
		/// Set in OnDestroy; OnRequestCompleted checks it because its one-second delayed call is
		/// not tied to this object's tweens.
		/// </summary>
		private bool disposed;
		
		private RectTransform _rectTransform;
		internal RectTransform RectTransform { get { return _rectTransform ?? (_rectTransform = this.GetComponent<RectTransform> ()); } }
		
		
		internal void Inject (FragmentsController fragmentsController, ClanCore core, NotificationsFeature notifications, ClanUser user, IPlayerProfile profile, PredefinedIconsContainer userIcons, SpritePack scorePack) {
			this.fragmentsController = fragmentsController;
			this.core = core;
			this.notifications = notifications;
			this.userIcons = userIcons;
			this.user = user;
			this.profile = profile;
			
			this.scoreImage.SetSpritePack (scorePack);
		}
		
		
		/// <summary>
		/// Relies on Inject having run, which holds because the fragment calls Inject in the same
		/// frame as Instantiate, before Start.
		/// </summary>
		private void Start () {
			if (profile == null || user == null) {
				gameObject.SetActive (false);
				return;
			}
			
			profileButton.onClick.AddListener (OnProfileClick);
			
			acceptButton.onClick.AddListener (OnAcceptClick);
			declineButton.onClick.AddListener (OnDeclineClick);
			
			nameText.text = string.IsNullOrEmpty (profile.Nickname) ? 
				profile.Id.PlayerIdToTempNick () : profile.Nickname;
			
			scoreText.text = user.Score.ToString ();
			
			var onlineDate = TimeSpan.FromSeconds (TimeModule.ActualTime - user.OnlineDate);
			var onlineMsg = onlineDate.ToTimedMessage ();
			
			// Weekly score is shown only when it is non-zero and the player was online within the
			// last seven whole days; 12 is shown as +12.
			weeklyScoreText.gameObject.SetActive (
				profile.WeeklyScore != 0 && 
				onlineDate.Days < 7
			);
			weeklyScoreText.text = profile.WeeklyScore.ToString ("+#;-#;0");
			
			onlineDateText.text = string.Format ("{0} {1}", 
				ClansLocalization.Get ("CLANS_ONLINE"),
				ClansLocalization.Get (onlineMsg.key, onlineMsg.valueCount));
			
			playerIcon.SetIcon (profile.Icon, userIcons);

			// Starting state: the buttons are visible and clickable, and the complete group is
			// transparent and ignores clicks.
			buttonsGroup.blocksRaycasts = true;
			buttonsGroup.alpha = 1;
			
			completeGroup.blocksRaycasts = false;
			completeGroup.alpha = 0;
		}
		
		/// <summary>
		/// Cancels tweens on the cell and on both groups, including the cross-fade from
		/// ShowCompleteGroup.
		/// </summary>
		private void OnDestroy () {
			disposed = true;
			
			LeanTween.cancel (gameObject);
			LeanTween.cancel (this.buttonsGroup.gameObject);
			LeanTween.cancel (this.completeGroup.gameObject);
		}
		
		
		private void OnProfileClick () {
			fragmentsController.ShowPlayerInfo (user.Id, user, null);
		}
		
		private void OnAcceptClick () {
			// Raycasts are blocked for the whole group and the decline button is disabled, so a
			// second request cannot start while this one runs.
			buttonsGroup.blocksRaycasts = false;
			acceptLoader.StartLoadingAnimation (null);
			declineButton.interactable = false;
			
			core.PromotePlayer (user.Id, new Block (this.OnAcceptSuccess), new FailBlock (this.OnAcceptPlayerFailed));
		}
		
		private void OnDeclineClick () {
			buttonsGroup.blocksRaycasts = false;
			declineLoader.StartLoadingAnimation (null);
			acceptButton.interactable = false;
			
			core.KickFromClan (user.Id, new Block (this.OnDeclineSuccess), new FailBlock (this.OnDeclinePlayerFailed));
		}
		
		private void OnAcceptSuccess () {
			// The one-second pause comes before the result icon and the cross-fade appear.
			LeanTween.delayedCall (1f, () => {
				this.OnRequestCompleted (true);
			});
		}
		
		private void OnDeclineSuccess () {
			LeanTween.delayedCall (1f, () => {
				this.OnRequestCompleted (false);
			});
		}
		
		private void OnRequestCompleted (bool accepted) {
			if (this.disposed) {
				return;
			}
			
			acceptedIcon.SetActive (accepted);
			declinedIcon.SetActive (!accepted);
			
			ButtonLoaderAnimator animator = null;
			if (accepted) {
				animator = acceptLoader;
			} else {
				animator = declineLoader;
			}
			
			// Without a loader for the chosen button, the complete group shows at once; otherwise
			// it shows when the loader's stop finishes.
			if (animator == null) {
				ShowCompleteGroup ();
			} else {
				animator.StopLoadingAnimation (0, true, true, ShowCompleteGroup);
			}
		}
		
		private void ShowCompleteGroup () {
			// Only the complete group's raycast flag is set; the buttons group stays non-blocking
			// from the click handler onward.
			completeGroup.blocksRaycasts = true;
			
			LeanTween.alphaCanvas (buttonsGroup, 0, 0.4f);
			LeanTween.alphaCanvas (completeGroup, 1, 0.4f);
		}
		
		private void OnAcceptPlayerFailed (long errorCode, string errorMessage) {
			notifications.ShowNotification (new Notification (NotificationType.Warning, ClansLocalization.Get ("CLANS_NOTIF_ERROR_ACCEPT_PLAYER")));
			this.OnRequestFailed (errorCode, errorMessage);
		}
		
		private void OnDeclinePlayerFailed (long errorCode, string errorMessage) {
			notifications.ShowNotification (new Notification (NotificationType.Warning, ClansLocalization.Get ("CLANS_NOTIF_ERROR_KICK_USER")));
			this.OnRequestFailed (errorCode, errorMessage);
		}
		
		private void OnRequestFailed (long errorCode, string errorMessage) {
			Debug.LogFormat ("OnRequestFailed: {0}; {1}", errorCode, errorMessage);
			
			ButtonLoaderAnimator animator = null;
			// The accept loader is checked first; if neither loader reports LoadingStarted, the
			// buttons are reset immediately.
			if (acceptLoader.LoadingStarted) {
				animator = acceptLoader;
			} else if (declineLoader.LoadingStarted) {
				animator = declineLoader;
			}
			
			if (animator == null) {
				ResetViews ();
			} else {
				animator.StopLoadingAnimation (0, false, false, ResetViews);
			}
		}
		
		private void ResetViews () {
			buttonsGroup.blocksRaycasts = true;
			acceptButton.interactable = true;
			declineButton.interactable = true;
		}
	}
}
