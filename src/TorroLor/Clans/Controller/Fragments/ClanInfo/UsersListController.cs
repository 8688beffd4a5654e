/*
 * Manages the clan member list inside a scroll view. The Users setter keeps only clan members,
 * sorts them by role and then by score, and rebuilds the rows. UpdateViews reuses, creates or
 * destroys rows so there is one per user, each with its 1-based place and cached profile. When the
 * current player is listed, the edge marks get their profile and place, and scrolling shows a top
 * or bottom mark while that row is out of view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorroLor.Clans.Controller.Common;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.Clans.View.Icons;
using TorroLor.GameCore.Configurations;
using TorroLor.GameCore.Views;
using TorroLor.Resolutor;
using TorroLor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanInfo
{
	internal class UsersListController : MonoBehaviour
	{
		[SerializeField] private ScrollRect scroll = null;
		[SerializeField] private UserCellController cellPrefab = null;
		[SerializeField] private EdgeAnchoredMark userTopMark = null;
		[SerializeField] private EdgeAnchoredMark userBottomMark = null;
		[SerializeField] private UserMarkController[] markControllers = null;
		
		private ClanCore core;
		private PredefinedIconsContainer profileIcons;
		private SpritePack scoreIcon;
		private SubscriptionSpritesContainer subsSprites;
		private ClanInfoFragment fragment;
		/// <summary>
		/// Rows in display order; after UpdateViews, index i shows users[i].
		/// </summary>
		private List<UserCellController> items = new List<UserCellController> ();
		private List<ClanUser> users = new List<ClanUser> ();
		
		/// <summary>
		/// The current player's row, or null when the player is not listed; CheckMarkForShow does
		/// nothing while it is null.
		/// </summary>
		private UserCellController userItem;
		
		
		/// <summary>
		/// Assigning null clears the list, so UpdateViews destroys every row.
		/// </summary>
		internal IList<ClanUser> Users {set {
			this.users.Clear ();
			if (value != null) {
				foreach (var user in value) {
					if (user.Role.IsClanMember ()) {
						this.users.Add (user);
					}
				}
				
				this.users.Sort (SortUsers);
			}
			
			UpdateViews ();
		}}	
		
		internal void Inject (ClanCore core, PredefinedIconsContainer profileIcons, SpritePack scoreIcon, SubscriptionSpritesContainer subsSprites, ClanInfoFragment fragment) {
			this.core = core;
			this.profileIcons = profileIcons;
			this.scoreIcon = scoreIcon;
			this.subsSprites = subsSprites;

			this.fragment = fragment;
			
			foreach (var mark in this.markControllers) {
				mark.Inject (this.profileIcons);
			}
		}
		
		/// <summary>
		/// Adds the content's scroll offset to the row's anchored y. For example, a row at -500
		/// with content at 100 gives -400; with a viewport 300 high, -400 &lt; -300, so the bottom
		/// mark shows. Any sum above zero shows the top mark.
		/// </summary>
		internal void CheckMarkForShow () {
			if (this.userItem == null) {
				return;
			}
			
			var pos = this.userItem.RectTransform.anchoredPosition;
			pos.y += this.scroll.content.anchoredPosition.y;
			if (pos.y > 0) {
				this.userTopMark.Show (false);
			} else {
				this.userTopMark.Hide (false);
			}
			
			if (pos.y < -this.scroll.viewport.rect.height) {
				this.userBottomMark.Show (false);
			} else {
				this.userBottomMark.Hide (false);
			}
		}
		
		private void Start () {
			this.scroll.onValueChanged.AddListener (_ => {
				this.CheckMarkForShow ();
			});
		}
		
		
		internal void OnItemSelected (UserCellController cell, Vector2 position, Camera cam) {
			if (cell != null) {
				this.fragment.OnUserSelected (cell.User, cell.Profile, position, cam);
			}
		}
		
		internal void UpdateViews () {
			var totalCount = users.Count;
			
			UserCellController playerCell = null;
			
			for (int i = 0; i < totalCount; i++) {
				// New rows are created only when the pool is shorter than the user list, and they
				// are appended as the last child of the scroll content.
				if (this.items.Count <= i) {
					var cell = Instantiate (this.cellPrefab);
					cell.Inject (this, this.profileIcons, this.scoreIcon, this.subsSprites);
					cell.RectTransform.SetParent (this.scroll.content, false);
					cell.RectTransform.SetAsLastSibling ();
					
					this.items.Add (cell);
				}
				
				var user = this.users [i];
				var isPlayer = core.State.IsCurrentUser (user);
				var place = i + 1;
				
				var profile = this.core.State.ProfileCache.GetCachedPlayer (user.Id);
				
				this.items [i].SetData (user, place, isPlayer, profile);
				
				if (isPlayer) {
					playerCell = this.items [i];
					foreach (var mark in this.markControllers) {
						mark.SetUser (profile, place);
					}
				}
			}
			
			this.userItem = playerCell;
			
			this.userTopMark.Hide (true);
			this.userBottomMark.Hide (true);
			
			// With five rows and three users, rows 3 and 4 are destroyed and then removed from the
			// pool.
			for (int i = totalCount; i < this.items.Count; i++) {
				Destroy (this.items [i].gameObject);
			}
			this.items.RemoveRange (totalCount, this.items.Count-totalCount);
			
			if (playerCell != null) {
				// Waits for the end of the frame, so the player row's position is read after this
				// frame's UI update and not right after the row was filled.
				StartCoroutine (this.CheckMarkForShowAsync ());
			}
		}
		
		internal void LostFocus () {
			if (this.userItem != null) {
				this.userItem.HidePlayerMark ();
			}
		}
		
		private IEnumerator CheckMarkForShowAsync () {
			yield return new WaitForEndOfFrame ();
			this.CheckMarkForShow ();
		}
		
		/// <summary>
		/// Higher role values come first, then higher scores; equal pairs return 0, and List.Sort
		/// does not keep their input order.
		/// </summary>
		private int SortUsers (ClanUser x, ClanUser y) {
			if (x.Role > y.Role) {
				return -1;
			} else if (x.Role < y.Role) {
				return 1;
			} else if (x.Score > y.Score) {
				return -1;
			} else if (x.Score < y.Score) {
				return 1;
			} else {
				return 0;
			}
		}
	}
}
