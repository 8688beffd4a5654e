/*
 * Fills one row of a clan ranking from a Clan and its place, and forwards clicks on the row's
 * button to the TopListController. Inject sets the list controller, the icons and the score sprite
 * pack. SetData then redraws the texts, markers and icon, snaps the move mark to its hidden offset
 * and, when canShowUserMark is set, snaps it straight back into view. The public show and hide
 * methods animate the same mark over 0.2 seconds instead.
 */
using TorroLor.Clans.Model;
using TorroLor.Clans.View.Icons;
using TorroLor.GameCore.Configurations;
using TorroLor.GameCore.Views;
using UnityEngine;
using UnityEngine.UI;
using TorroLor.Clans.Model.Helpers;

namespace TorroLor.Clans.Controller.Fragments.ClanTop
{
	[RequireComponent(typeof(RectTransform))]
	internal class ClanCellController : MonoBehaviour
	{
		[SerializeField] private Text titleText = null;
		[SerializeField] private Text placeText = null;
		[SerializeField] private Text scoreText = null;
		[SerializeField] private Text userAmountText = null;
		
		[SerializeField] private GameObject privacyMarker = null;
		[SerializeField] private GameObject userClanMarker = null;
		[SerializeField] private RectTransform userClanMoveMark = null;

		[SerializeField] private Button button = null;
		
		[SerializeField] private PredefinedIconView iconView = null;
		[SerializeField] private SpritePackView scoreImage = null;
		
		private RectTransform _rectTransform;
		internal RectTransform RectTransform {
			get {
				return _rectTransform ?? (_rectTransform = this.GetComponent<RectTransform> ());
			}
		}
		
		private TopListController listController;
		private PredefinedIconsContainer clanIcons;
		
		private Clan clan;
		private long place;
		private bool isUserClan;
		
		
		internal void Inject (TopListController listController, PredefinedIconsContainer clanIcons, SpritePack scorePack) {
			this.listController = listController;
			this.clanIcons = clanIcons;
			
			this.scoreImage.SetSpritePack (scorePack);
		}
		
		
		private void Start () {
			this.button.onClick.AddListener (this.OnClick);
		}
		
		private void OnDestroy () {
			LeanTween.cancel (this.userClanMoveMark.gameObject);
		}
		
		
		internal void SetData (Clan clan, long place, bool isUserClan, bool canShowUserMark) {
			this.clan = clan;
			this.place = place;
			this.isUserClan = isUserClan;
			
			this.UpdateViews ();
			
			// A forced show puts the mark at zero with no tween, right after UpdateViews has
			// hidden it.
			if (canShowUserMark) {
				this.ShowUserClanMoveMark (true);
			}
		}
		
		internal void ShowUserClanMoveMark () {
			this.ShowUserClanMoveMark (false);
		}
		
		internal void HideUserClanMoveMark () {
			this.HideUserClanMoveMark (false);
		}
		
		private void UpdateViews () {
			if (this.clan == null) {
				return;
			}
			
			this.titleText.text = this.clan.Title;
			
			this.placeText.text = this.place.PlaceToString ();
			this.scoreText.text = this.clan.Score.ToString ();
			// Members over capacity; 12 members of 30 gives 12/30.
			this.userAmountText.text = string.Format ("{0}/{1}", this.clan.Amount, this.clan.Capacity);
			
			this.privacyMarker.SetActive (!this.clan.IsPublic);
			this.userClanMarker.SetActive (this.isUserClan);
			
			this.iconView.SetIcon (this.clan.Icon, this.clanIcons);
			
			this.HideUserClanMoveMark (true);
		}
		
		/// <summary>
		/// Each move first cancels earlier tweens on the mark, so a show and a hide never run at
		/// once.
		/// </summary>
		private void ShowUserClanMoveMark (bool force) {
			LeanTween.cancel (this.userClanMoveMark.gameObject);
			
			var toPos = Vector2.zero;
			
			if (force) {
				this.userClanMoveMark.anchoredPosition = toPos;
			} else {
				LeanTween.moveAnchored (this.userClanMoveMark, toPos, 0.2f).setEaseOutQuad ();
			}
		}
		
		private void HideUserClanMoveMark (bool force) {
			LeanTween.cancel (this.userClanMoveMark.gameObject);
			
			// Hidden means shifted along x by the mark's own width; shown means anchored at zero.
			var toPos = new Vector2 (this.userClanMoveMark.rect.size.x, 0);
			
			if (force) {
				this.userClanMoveMark.anchoredPosition = new Vector2 (this.userClanMoveMark.rect.size.x, 0);
			} else {
				LeanTween.moveAnchored (this.userClanMoveMark, toPos, 0.2f).setEaseInQuad ();
			}
		}
		
		private void OnClick () {
			this.listController.OnClanSelected (clan);
		}
	}
}
