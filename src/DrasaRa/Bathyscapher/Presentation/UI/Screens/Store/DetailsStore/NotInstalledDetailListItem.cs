/*
 * Shows one list entry for a detail, using one of five child controllers picked from the detail's
 * state on the bathyscaphe. SetData stores the detail and computes its state, UpdateView maps the
 * state to a controller, and SwitchController swaps it in, fading and resizing when Animated is
 * set or snapping otherwise. Undefined and Installed map to no controller, so the entry collapses
 * to zero height. Child controllers ask for updates through one merged stream. Only the current
 * controller is honoured, and the item then publishes itself on OnDetailStateChanged unless it has
 * just switched to the Crafting view.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
	[RequireComponent(typeof(LayoutElement))]
	public class NotInstalledDetailListItem : MonoBehaviour
	{
		/// <summary>
		/// The numeric order matters: DetailsListController sorts by it, with higher values first.
		/// </summary>
		public enum ItemState
		{
			Undefined,
			Old,
			License,
			Craft,
			Crafting,
			Crafted,
			Installed,
		}

		[SerializeField] private LicenseDetailController licenseController;
		[SerializeField] private CraftDetailController craftController;
		[SerializeField] private CraftingDetailController craftingController;
		[SerializeField] private CraftedDetailController craftedController;
		[SerializeField] private OldDetailController oldController;

		private RectTransform rect;
		private LayoutElement layout;
		private BaseDetailController currentController;
		private DetailsListController detailsListController;
		private IDisposable commonSub;

		public float fadeTime = 0.2f;
		public float resizeTime = 0.15f;
		private Subject<NotInstalledDetailListItem> onDetailStateChanged = new Subject<NotInstalledDetailListItem>();

		/// <summary>
		/// Chooses between the faded, resized switch and the instant one in SwitchController.
		/// </summary>
		public bool Animated { get; set; }

		public Detail Detail { get; private set; }
		public Bathyscaphe Bathyscaphe { get; private set; }
		public ItemState State { get; private set; }
		
		public IObservable<NotInstalledDetailListItem> OnDetailStateChanged { get { return onDetailStateChanged; } }
		public LicenseDetailController LicenseController { get { return licenseController; } }
		public CraftDetailController CraftController { get { return craftController; } }
		public CraftedDetailController CraftedController { get { return craftedController; } }

		private RectTransform Rect { get { return rect ?? (rect = GetComponent<RectTransform>()); } }
		private LayoutElement Layout { get { return layout ?? (layout = GetComponent<LayoutElement>()); } }
		
		private void Awake()
		{
			commonSub = Observable.Merge(
				licenseController.OnRequestUpdate,
				craftController.OnRequestUpdate,
				craftingController.OnRequestUpdate,
				craftedController.OnRequestUpdate, 
				oldController.OnRequestUpdate			).Subscribe(RequestUpdate);
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref commonSub);
			onDetailStateChanged.OnCompleted();
		}

		public void SetData(Bathyscaphe bathyscaphe, Detail detail, DetailsListController listController)
		{
			detailsListController = listController;

			Detail = detail;
			Bathyscaphe = bathyscaphe;

			// With either value null the item is hidden and its State is left unchanged.
			if (Detail == null || Bathyscaphe == null)
			{
				gameObject.SetActive(false);
			}
			else
			{
				State = DetectItemState();
				UpdateView();
			}
		}
		
		/// <summary>
		/// Redraws only when the state changed; otherwise the current controller just refreshes its
		/// views.
		/// </summary>
		public void CheckForUpdate()
		{
			ItemState newState = DetectItemState();
			if (newState != State)
			{
				State = newState;
				UpdateView();
			}
			else if (currentController != null)
			{
				currentController.UpdateViews();
			}
		}

		private void UpdateView()
		{
			if (Detail == null || Bathyscaphe == null)
			{
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);
			
			BaseDetailController newController;
			switch (State)
			{
				case ItemState.License: newController = licenseController; break;
				case ItemState.Craft: newController = craftController; break;
				case ItemState.Crafting: newController = craftingController; break;
				case ItemState.Crafted: newController = craftedController; break;
				case ItemState.Old: newController = oldController; break;
				default: newController = null; break;
			}
			
			SwitchController(newController);
		}

		private void SwitchController(BaseDetailController newController)
		{
			// The new height is read from the new controller before the switch; no controller
			// gives 0, which collapses the entry.
			float newHeigh = newController != null ? newController.RectTransform.sizeDelta.y : 0;

			var oldController = currentController;
			currentController = newController;

			if (currentController != null)
			{
				currentController.transform.SetAsLastSibling();
			}
			
			if (Animated)
			{
				if (oldController != null)
				{
					// The old controller keeps its detail until its fade ends, so it does not go
					// blank while fading out.
					LeanTween.alphaCanvas(oldController.CanvasGroup, 0, fadeTime).setOnComplete(() => { oldController.Detail = null; });
				}
						
				if (newController != null)
				{
					newController.CanvasGroup.alpha = 0;
					newController.DetailsListController = detailsListController;
					newController.Detail = Detail;
					LeanTween.alphaCanvas(newController.CanvasGroup, 1, fadeTime);
				}

				// Tweens the LayoutElement's minimum height, so the list reflows smoothly around
				// the resized entry.
				LeanTween.sizeMin(Layout, new Vector2(Rect.sizeDelta.x, newHeigh), resizeTime).setEaseInOutQuad();
			}
			else
			{
				if (oldController != null)
				{
					oldController.Detail = null;
				}

				if (newController != null)
				{
					newController.DetailsListController = detailsListController;
					newController.Detail = Detail;
					newController.RectTransform.SetAsLastSibling();
					newController.CanvasGroup.alpha = 1;
				}

				Layout.minHeight = newHeigh;
			}
		}

		private void RequestUpdate(BaseDetailController controller)
		{
			// Requests from controllers that are no longer shown are ignored.
			if (controller != currentController)
			{
				return;
			}

			// Leaving Craft always goes to Crafting without asking the model.
			if (currentController is CraftDetailController)
			{
				State = ItemState.Crafting;
			}
			else
			{
				State = DetectItemState();
			}

			UpdateView();

			// The check runs after UpdateView, so Craft to Crafting raises no event, while
			// Crafting to a newly detected Crafted does.
			if (!(currentController is CraftingDetailController))
			{
				onDetailStateChanged.OnNext(this);
			}
		}

		/// <summary>
		/// Checks run in a fixed order: a locked detail is License only if it is the one offered
		/// for unlocking, else Undefined and hidden. Old is checked before Installed, so a detail
		/// reported as both shows as Old.
		/// </summary>
		private ItemState DetectItemState()
		{
			if (IsLockedDetail())
			{
				if (IsCanBeUnlocked())
				{
					return ItemState.License;
				}

				return ItemState.Undefined;
			}

			if (IsOldDetail())
			{
				return ItemState.Old;
			}

			if (IsInstalledDetail())
			{
				return ItemState.Installed;
			}

			if (IsCraftedDetail())
			{
				return ItemState.Crafted;
			}

			return ItemState.Craft;
		}

		private bool IsLockedDetail()
		{
			return Bathyscaphe.IsLockedDetail(Detail);
		}

		private bool IsCanBeUnlocked()
		{
			Detail detail = Bathyscaphe.GetDetailToUnlockWithType(Detail.Type);
			// Only the single detail the bathyscaphe offers to unlock for this type passes.
			return detail != null && detail.Id == Detail.Id;
		}

		private bool IsOldDetail()
		{
			return Bathyscaphe.IsOldDetail(Detail);
		}

		private bool IsInstalledDetail()
		{
			return Bathyscaphe.IsDetailInstalled(Detail);
		}

		private bool IsCraftedDetail()
		{
			return Bathyscaphe.IsDetailCrafted(Detail);
		}
	}
}
