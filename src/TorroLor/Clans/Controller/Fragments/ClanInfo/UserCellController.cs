/*
 * Fills one row of a clan member list from a ClanUser, its player profile and its 1-based place,
 * and animates a side mark on the current player's row. The owning UsersListController calls
 * Inject once after creating the row and then SetData on every refresh. SetData redraws every
 * field through UpdateView, which snaps the mark to its hidden offset, and then ShowPlayerMark
 * slides the mark back in. Clicks go back to the list controller with the row itself, so the row's
 * User and Profile reach the clan info fragment.
 */
using System;
using TorroLor.Chronometer;
using TorroLor.Clans.Controller.Common;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.Helpers;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.Clans.View.Icons;
using TorroLor.GameCore.Configurations;
using TorroLor.GameCore.Graphic;
using TorroLor.GameCore.Views;
using TorroLor.Resolutor;
using TorroLor.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanInfo
{
	[RequireComponent(typeof(RectTransform))]
	internal class UserCellController : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField] private Text nameText = null;
		/// <summary>
		/// Underline tinted by role; it is hidden for members who are neither administrator nor
		/// moderator.
		/// </summary>
		[SerializeField] private Image moderatolUnderline = null;
		[SerializeField] private SpritePackView scoreImage = null;
		[SerializeField] private Text placeText = null;
		[SerializeField] private Text scoreText = null;
		[SerializeField] private Text weeklyScoreText = null;
		[SerializeField] private Text onlineDateText = null;
		[SerializeField] private Text joinDateText = null;
		[SerializeField] private PredefinedIconView iconView = null;
		[SerializeField] private GameObject playerMarkContainer = null;
		[SerializeField] private RectTransform playerMark = null;
		[SerializeField] private Image roleMark = null;
		/// <summary>
		/// Sprite names looked up in the core atlas for the role mark; only moderators and
		/// administrators get one.
		/// </summary>
		[SerializeField] private string roleAdminSpriteName = null;
		[SerializeField] private string roleModeratorSpriteName = null;
		[SerializeField] private GameObject subscriptionContainer = null;
		[SerializeField] private Image subscriptionIcon = null;
		
		[Header("Colors for side mark")]
		[SerializeField] private Color adminUnderlineColor = ColorUtils.FromHex(0xebca4bff);
		[SerializeField] private Color moderatorUnderlineColor = ColorUtils.FromHex(0xd9bb4bff);

		private Atlas atlas;
		private UsersListController listController;
		private PredefinedIconsContainer profileIcons;
		private SubscriptionSpritesContainer subsSprites;
		private bool isPlayer;
		private int place;
		private RectTransform rectTransform;
		
		
		internal ClanUser User {get; private set;}
		internal IPlayerProfile Profile {get; private set;}
		internal RectTransform RectTransform { get { return rectTransform ?? (rectTransform = this.GetComponent<RectTransform> ()); } }
		
		
		/// <summary>
		/// Must run before SetData, because the list controller and icon containers stored here are
		/// read when the row is drawn and clicked.
		/// </summary>
		internal void Inject (UsersListController listController, PredefinedIconsContainer profileIcons, SpritePack scorePack, SubscriptionSpritesContainer subsSprites) {
			this.listController = listController;
			this.profileIcons = profileIcons;
			this.subsSprites = subsSprites;
			scoreImage.SetSpritePack (scorePack);
		}
		
		
		/// <summary>
		/// The atlas is fetched in Awake, so it is ready before any SetData call resolves role
		/// sprites from it.
		/// </summary>
		private void Awake () {
			this.atlas = UICache.Instance.TakeAtlas ("core");
		}
		
		
		/// <summary>
		/// Cancels any slide still running on the mark, so no tween drives it after the row is
		/// gone.
		/// </summary>
		private void OnDestroy () {
			this.User = null;
			LeanTween.cancel (playerMark.gameObject);
		}
		
		
		internal void SetData (ClanUser user, int place, bool isPlayer, IPlayerProfile profile) {
			this.User = user;
			this.place = place;

			this.Profile = profile;
			this.isPlayer = isPlayer;
			
			UpdateView ();
			// Runs after UpdateView has forced the mark off-screen, so the current player's row
			// visibly slides its mark in on each refresh.
			ShowPlayerMark ();
		}
		
		
		internal void HidePlayerMark () {
			HidePlayerMark (false);
		}
		
		
		void IPointerClickHandler.OnPointerClick (PointerEventData eventData) {
			this.listController.OnItemSelected (this, eventData.position, eventData.enterEventCamera);
		}
		
		private void UpdateView () {
			if (this.User == null) {
				return;
			}
			
			this.moderatolUnderline.gameObject.SetActive (true);
			
			if (this.User.Role.IsAdministrator ()) {
				this.moderatolUnderline.color = this.adminUnderlineColor;
			} else if (this.User.Role.IsModerator ()) {
				this.moderatolUnderline.color = this.moderatorUnderlineColor;
			} else {
				this.moderatolUnderline.gameObject.SetActive (false);
			}
			
			// An empty or missing nickname falls back to a temporary nick built from the player
			// id.
			this.nameText.text = string.IsNullOrEmpty (this.Profile.Nickname) ? 
				this.User.Id.PlayerIdToTempNick () : this.Profile.Nickname;
			
			this.placeText.text = this.place.ToString ();
			this.scoreText.text = this.User.Score.ToString ();
			
			var onlineDate = TimeSpan.FromSeconds (TimeModule.ActualTime - this.User.OnlineDate);
			var joinDate = TimeSpan.FromSeconds (TimeModule.ActualTime - this.User.JoinDate);
			// Membership shorter than a day is shown as one day, so a player who joined three
			// hours ago gets the same message as one who joined 24 hours ago.
			if (joinDate.TotalDays < 1) {
				joinDate = TimeSpan.FromDays (1);
			}
			
			// Weekly score is shown only when it is non-zero and the player was online within the
			// last seven whole days.
			this.weeklyScoreText.gameObject.SetActive (
				this.Profile.WeeklyScore != 0 && 
				onlineDate.Days < 7
			);
			// The three-section format gives +5 for 5, -3 for -3 and 0 for zero.
			this.weeklyScoreText.text = this.Profile.WeeklyScore.ToString ("+#;-#;0");
			
			var lastOnlineMsg = onlineDate.ToTimedMessage ();
			// Any other key is shown as the offline label followed by the localized elapsed time.
			if (lastOnlineMsg.key == "JUST_NOW") {
				this.onlineDateText.text = ClansLocalization.Get ("CLANS_ONLINE");
			} else {
				var onlineLabel = ClansLocalization.Get ("CLANS_OFFLINE");
				var onlineText = ClansLocalization.Get (lastOnlineMsg.key, lastOnlineMsg.valueCount);
				
				this.onlineDateText.text = string.Format ("{0} {1}", onlineLabel, onlineText);
			}
			
			var joinMsg = joinDate.ToTimedMessage ();
			this.joinDateText.text = string.Format ("{0} {1}", 
				ClansLocalization.Get ("CLANS_IN_CLAN"),
				ClansLocalization.Get (joinMsg.key, joinMsg.valueCount));
			
			this.iconView.SetIcon (this.Profile.Icon, this.profileIcons);
			this.playerMarkContainer.SetActive (this.isPlayer);
			
			// Acts only for the current player; it snaps the mark to its hidden offset with no
			// animation.
			HidePlayerMark (true);
			
			string roleSprite = null;
			switch (this.User.Role) {
				case ClanRole.Moderator:
					roleSprite = this.roleModeratorSpriteName;
					break;
				case ClanRole.Administrator:
					roleSprite = this.roleAdminSpriteName;
					break;
			}
			
			Sprite sprite = null;
			if (roleSprite != null) {
				sprite = this.atlas [roleSprite];
			}
			
			this.roleMark.sprite = sprite;
			// Roles outside the switch leave the sprite null, which hides the role mark.
			this.roleMark.gameObject.SetActive (this.roleMark.sprite != null);
			
			var subsData = this.subsSprites[this.Profile.SubscriptionId];
			this.subscriptionIcon.sprite = subsData == null ? (Sprite)null : subsData.SimpleSprite;
			// The subscription container stays hidden when the lookup yields null or an entry
			// without a simple sprite.
			this.subscriptionContainer.SetActive (this.subscriptionIcon.sprite != null);
		}
		
		private void ShowPlayerMark () {
			if (!this.isPlayer) {
				return;
			}
			
			var toPos = Vector2.zero;
			LeanTween.cancel (this.playerMark.gameObject);
			LeanTween.moveAnchored (this.playerMark, toPos, 0.2f).setEaseOutQuad ();
		}
		
		private void HidePlayerMark (bool force) {
			if (!this.isPlayer) {
				return;
			}
			
			LeanTween.cancel (this.playerMark.gameObject);
			
			// The hidden position is offset along x by the mark's own width. With force set it is
			// applied at once; otherwise the mark eases there over 0.2 seconds.
			var toPos = new Vector2 (this.playerMark.rect.size.x, 0);
			if (force) {
				this.playerMark.anchoredPosition = toPos;
			} else {
				LeanTween.moveAnchored (this.playerMark, toPos, 0.2f).setEaseInQuad ();
			}
		}
	}
}
