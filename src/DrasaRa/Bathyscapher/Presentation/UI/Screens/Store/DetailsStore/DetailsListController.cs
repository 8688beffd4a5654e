/*
 * Builds and keeps the scrollable list of detail items for one detail type of the current
 * bathyscaphe, and loads the preview sprites those items use from an asset bundle. Setting
 * DetailType reloads the list: it starts a bundle load if none is held, refreshes the
 * installed-detail header, reuses or creates one item per matching detail, destroys leftovers and
 * sorts the rest. When an item reports a state change, the controller sets itemUpdated, refreshes
 * the header and the other items, and re-sorts; OnScrollToItem animates only after such a change.
 * The header's height is folded into the content's top padding, either at once or on the next
 * LateUpdate.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens.Store;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
	[RequireComponent(typeof(ScrollRect))]
	public class DetailsListController : MonoBehaviour
	{
		/// <summary>
		/// Both placeholders take the same visual id, so the folder and the file share it.
		/// </summary>
		private const string detailsPathTemplate = "Assets/Atlases/PreviewDetails/bathyscaphe_{0}/bathyscaphe_{0}.png";
		
		/// <summary>
		/// SortItems puts the item at position i at sibling index startItemIndex + i, so children
		/// before that index keep their places.
		/// </summary>
		public int startItemIndex;
		[SerializeField] private int contentLayoutPaddingTopOffset = -12;
		[SerializeField] private InstalledDetailListItem installedDetail;
		[SerializeField] private NotInstalledDetailListItem prefab;
		[SerializeField] private VerticalLayoutGroup contentLayout;
		/// <summary>
		/// Added to the tween target in OnScrollToItem: pos 900, viewport height 600 and the
		/// default 124 give a target y of 424.
		/// </summary>
		[SerializeField] private float craftItemScrollOffset = 124;

		/// <summary>
		/// Set by OnItemUpdated and cleared when the scroll tween ends; while false, OnScrollToItem
		/// does nothing.
		/// </summary>
		private bool itemUpdated;

		public DetailType DetailType
		{
			get { return detailType; }
			// The setter reloads even when the value is unchanged.
			set
			{
				detailType = value;
				ReloadList();
			}
		}

		private List<NotInstalledDetailListItem> detailItems = new List<NotInstalledDetailListItem>();
		private ReactiveProperty<ItemInstallState> installState = new ReactiveProperty<ItemInstallState>();

		public IObservable<ItemInstallState> OnInstallStateChanged { get { return installState; } }
		public IObservable<Vector2> OnUpdateScroll { get { return onUpdateScroll; } }
		public IObservable<List<NotInstalledDetailListItem>> OnDetailItemsListFilled { get { return onDetailItemsListFilled; } }

		private Subject<Vector2> onUpdateScroll = new Subject<Vector2>();
		private Subject<List<NotInstalledDetailListItem>> onDetailItemsListFilled = new Subject<List<NotInstalledDetailListItem>>();

		private CompositeDisposable subscription = new CompositeDisposable();

		private DiContainer container;
		private BathyscapheModule module;
		private GameConfiguration gameConfiguration;

		public ScrollRect Scroll { get { return scroll ?? (scroll = GetComponent<ScrollRect>()); } }

		private ScrollRect scroll;
		/// <summary>
		/// Top padding as authored, captured in Awake; padding is always recomputed from this base,
		/// so the header height is never added twice.
		/// </summary>
		private int contentOffset;
		/// <summary>
		/// Requests a padding rebuild on the next LateUpdate, after the frame's layout changes have
		/// been made.
		/// </summary>
		private bool rebuildOffset;

		private BundlerManager bundler;
		private BundleConfiguration bathyscaphesBundleConfig;
		private BundleInfo currentBundleInfo;
		private IBundleProxy currentBundle;

		private bool disposed;

		private Sprite[] sprites;

		[Inject]
		private void Inject(DiContainer container, SceneContext context, GameController game, BundlerManager bundler, IBundleConfiguration bundleConfig, GameConfiguration gameConfiguration)
		{
			this.bundler = bundler;
			this.bathyscaphesBundleConfig = bundleConfig.BathyscapheConfiguration;
			this.container = container;
			this.module = game.GamingManager.State.BathyscapheModule;
			this.gameConfiguration = gameConfiguration;
		}

		private void Awake()
		{
			contentOffset = contentLayout.padding.top;

			// Dropping the bundle leaves currentBundle null, so the next ReloadList loads the
			// bundle for the newly installed bathyscaphe.
			module.OnBathyscapheInstalled.Subscribe(_ => UnloadBundle()).AddTo(subscription);
		}	

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref subscription);
			installState.Dispose();
			// Dispose marks the controller, so a bundle load that finishes later is unloaded
			// instead of kept.
			Dispose();
		}

		public void DetailInstallClosing()
		{
			rebuildOffset = true;
			installState.Value = ItemInstallState.Closing;
		}

		public void DetailInstalled()
		{
			installState.Value = ItemInstallState.Installed;
		}

		public void OnScrollToItem(float pos)
		{
			if (!itemUpdated)
				return;

			// Disabling the ScrollRect keeps its dragging and inertia from moving the content
			// during the 0.2 s tween.
			Scroll.enabled = false;
			LeanTween.value(gameObject, UpdateScroll, Scroll.content.anchoredPosition.y, pos - Scroll.viewport.rect.height + craftItemScrollOffset, 0.2f).setOnComplete(() =>
			{
				itemUpdated = false;
				Scroll.enabled = true;
			});
		}

		private void UpdateScroll(float value)
		{
			Scroll.content.anchoredPosition = new Vector2(0, value);
			// Tweened positions are republished so subscribers such as DetailsStorePanel can react
			// as they would to a user scroll.
			onUpdateScroll.OnNext(new Vector2(0, value));
		}

		private void OnEnable()
		{
			rebuildOffset = true;
		}

		private void LateUpdate()
		{
			if (!rebuildOffset)
				return;

			rebuildOffset = false;
			RebuildContentOffset();
		}

		public virtual void Dispose()
		{
			if (disposed)
				return;

			disposed = true;
			UnloadBundle();
		}

		/// <summary>
		/// Builds a sprite name from the visual id of the detail's own bathyscaphe, the numeric
		/// type and the level, e.g. visual 3, type 2, level 1 gives "3-2-1", then searches the
		/// loaded sprites linearly; returns null before the sprites are loaded or when nothing
		/// matches.
		/// </summary>
		public Sprite GetSpritePrewievDetail(Detail detail)
		{
			var bathyscaphe = gameConfiguration.collections.bathyscaphes.GetById(detail.baseData.bathyscapheId);
			int visualId = bathyscaphe.visualId;
			var name = $"{visualId}-{(int) detail.Type}-{detail.baseData.level}";

			if (sprites == null)
				return null;

			foreach (var sprite in sprites)
			{
				if (sprite.name == name)
				{
					return sprite;
				}
			}

			return null;
		}
		
		private void LoadBundle()
		{
			int visualId = module.Bathyscaphe.BaseData.visualId;
			// No bundle is configured for this visual id when this is null, so nothing loads and
			// sprites stay as they were.
			currentBundleInfo = bathyscaphesBundleConfig[visualId];
			if (currentBundleInfo == null)
				return;

			// The load reports back through OnBundleLoadFinished, which may run after ReloadList
			// has already filled the list.
			bundler.LoadAssetBundle(currentBundleInfo, OnBundleLoadFinished);
		}

		private void OnBundleLoadFinished(BundleLoadInfo loadInfo)
		{
			var fail = loadInfo == null || !loadInfo.Success;
			if (fail)
				return;

			// The result is stale if the controller was disposed or a newer LoadBundle replaced
			// currentBundleInfo, so the bundle is released at once.
			if (disposed || loadInfo.info != currentBundleInfo)
			{
				bundler.UnloadAssetBundle(loadInfo.bundle);
				return;
			}

			// Releases any bundle held before, so only one is kept at a time.
			UnloadBundle();
			currentBundle = loadInfo.bundle;
			
			int visualId = module.Bathyscaphe.BaseData.visualId;
			var path = string.Format(detailsPathTemplate, visualId);
			
			sprites = currentBundle.LoadAssetsWithSubAssets<Sprite>(path);
			// The installed-detail view gets this controller only once sprites are set.
			installedDetail.DetailsListController = this;
		}

		private void UnloadBundle()
		{
			if (currentBundle != null)
			{
				bundler.UnloadAssetBundle(currentBundle);
			}

			currentBundle = null;
		}
		
		private void ReloadList()
		{
			if (currentBundle == null)
			{
				LoadBundle();
			}

			var bathyscaphe = module.Bathyscaphe;

			SetupInstalledDetail();
			FillList(bathyscaphe);

			ResourceUnloadManager.RequestUnload();
		}

		private void FillList(Bathyscaphe bathyscaphe)
		{
			// Items beyond the number of matching details are destroyed and removed; with five
			// items and three matches, items at positions 3 and 4 go.
			var count = FillListWithDetails(bathyscaphe, bathyscaphe.AllDetails);

			if (count < detailItems.Count)
			{
				foreach (var item in detailItems.GetRange(count, detailItems.Count - count))
				{
					Destroy(item.gameObject);
				}

				detailItems.RemoveRange(count, detailItems.Count - count);
			}

			SortItems();

			onDetailItemsListFilled.OnNext(detailItems);
		}

		/// <summary>
		/// Reuses existing items by position and creates new ones only past the end of detailItems.
		/// Animated is switched off while setting data so each item snaps to its view, and
		/// SetAsLastSibling keeps the items in detail order before sorting.
		/// </summary>
		private int FillListWithDetails(Bathyscaphe bathyscaphe, IEnumerable<Detail> details)
		{
			int counter = 0;
			if (details == null)
				return counter;

			foreach (var detail in details)
			{
				if (detail.Type != DetailType)
					continue;

				NotInstalledDetailListItem item;

				if (detailItems.Count <= counter)
				{
					item = CreateItem();
				}
				else
				{
					item = detailItems[counter];
				}

				item.Animated = false;
				item.SetData(bathyscaphe, detail, this);
				item.Animated = true;

				item.transform.SetAsLastSibling();
				counter++;
			}

			return counter;
		}
		
		private NotInstalledDetailListItem CreateItem()
		{
			var instance = container.InstantiatePrefabForComponent<NotInstalledDetailListItem>(prefab, Scroll.content);
			// Every created item reports its state changes to OnItemUpdated.
			instance.OnDetailStateChanged.Subscribe(OnItemUpdated);
			detailItems.Add(instance);
			return instance;
		}

		private DetailType detailType;

		private void OnItemUpdated(NotInstalledDetailListItem updated)
		{
			itemUpdated = true;

			if (updated.State == NotInstalledDetailListItem.ItemState.Installed)
			{
				// Only an item that reached Installed moves the install state to Showing.
				installState.Value = ItemInstallState.Showing;
			}

			SetupInstalledDetail();

			for (int i = 0; i < detailItems.Count; i++)
			{
				var item = detailItems[i];
				// The updated item is skipped, since it has already refreshed itself.
				if (item == updated)
					continue;
				item.CheckForUpdate();
			}

			SortItems();
		}

		private void SetupInstalledDetail()
		{
			installedDetail.Detail = module.Bathyscaphe.GetInstalledDetail(detailType);
			RebuildContentOffset();
		}

		/// <summary>
		/// The header is rebuilt first so its height is current, then the padding is set, then the
		/// content is rebuilt to apply it.
		/// </summary>
		private void RebuildContentOffset()
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(installedDetail.RectTransform);
			// Authored padding 10, header height 200 and the default offset -12 give a top padding
			// of 198.
			contentLayout.padding.top = contentOffset + (int) installedDetail.RectTransform.sizeDelta.y + contentLayoutPaddingTopOffset;
			LayoutRebuilder.ForceRebuildLayoutImmediate(contentLayout.GetComponent<RectTransform>());
		}

		private void SortItems()
		{
			// Higher State comes first (Installed 6 before Crafted 5 before Craft 3); within the
			// same state, lower level comes first.
			detailItems.Sort((x, y) =>
			{
				var result = y.State - x.State;
				if (result == 0)
				{
					result = x.Detail.Level - y.Detail.Level;
				}

				return result;
			});

			for (int i = 0; i < detailItems.Count; i++)
			{
				detailItems[i].transform.SetSiblingIndex(startItemIndex + i);
			}
		}
	}
}
