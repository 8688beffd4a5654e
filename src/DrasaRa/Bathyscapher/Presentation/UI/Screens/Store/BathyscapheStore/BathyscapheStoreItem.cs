/*
 * Shows one bathyscaphe page in the store: its name, comparison statistics, a preview model, and
 * the containers for unlocking, crafting and installing. SetData binds the item to a bathyscaphe
 * and refreshes every view. Module events for unlocks, installs and detail installs then keep the
 * views current. An unlock slides the information panel out, refreshes it while hidden, and slides
 * it back. Button streams from the containers call into the module with this item's bathyscaphe
 * id.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore;
using DrasaRa.Common.CameraUtils;
using I2.Loc;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public class BathyscapheStoreItem : MonoBehaviour
	{
		[SerializeField] Localize nameLoc;
		[SerializeField] PreviewBathyscapheController bathyscapheController;
		[SerializeField] BathyscapheBasicContainer basicContainer;
		[SerializeField] BathyscapheBlockedContainer blockedContainer;
		[SerializeField] BathyscapheLicenseContainer licenseContainer;
		[SerializeField] BathyscapheCraftContainer craftContainer;
		[SerializeField] BathyscapheInstallContainer installContainer;
		[SerializeField] MainStatisticController statisticController;
		[SerializeField] RectTransform informationTransform;
		[SerializeField] ScrollPositionBathyscaphe scrollPositionBathyscaphe;

		BathyscapheModule module;
		Bathyscaphe bathyscaphe;
		TutorialManager tutorialManager;
		IDisposable detailSubscription;
		IDisposable playerBathSubscription;
		IDisposable currentBathSubscription;
		IScreenData screenData;
		RectTransform rectTransform;
		bool isCenterItem;
		/// <summary>
		/// This emits the item itself when the module installs the bathyscaphe this page is already
		/// showing.
		/// </summary>
		readonly Subject<BathyscapheStoreItem> onInstallBathyscaphe = new Subject<BathyscapheStoreItem>();

		/// <summary>
		/// This is cleared while the information panel animates so Update stops repositioning the
		/// preview until the sequence ends.
		/// </summary>
		[NonSerialized] public bool autoMove = true;

		[SerializeField] GameObject back;
		[SerializeField] Transform topOffset;
		[SerializeField] Transform bottomOffset;

		[SerializeField] float offsetValue = 0.8f;

		public bool IsCenterItem
		{
			get { return isCenterItem; }
			set
			{
				// Becoming the centre item refreshes the containers; losing that role changes
				// nothing else.
				isCenterItem = value;
				if (isCenterItem)
				{
					UpdateAdditionalInfoViews();
				}
			}
		}

		public BathyscapheLicenseContainer LicenseContainer => licenseContainer;

		public BathyscapheCraftContainer CraftContainer => craftContainer;
		
		public RectTransform RectTransform {
			get
			{
				// The component is looked up on first use and cached.
				return rectTransform ?? (rectTransform = GetComponent<RectTransform>());
			}
		}

		public GameObject Back => back;

		public Bathyscaphe Bathyscaphe => bathyscaphe;

		public MainStatisticController StatisticController => statisticController;

		public IBathyscaphePositionProvider PositionProvider { get; set; }

		public PreviewBathyscapheController BathyscapheController => bathyscapheController;

		public RectTransform InformationTransform => informationTransform;

		public ScrollPositionBathyscaphe ScrollPositionBathyscaphe => scrollPositionBathyscaphe;

		public IObservable<BathyscapheStoreItem> OnInstallBathyscaphe => onInstallBathyscaphe;

		public IObservable<BathyscapheStoreItem> OnPreviewRequested { get; private set; }

		public Vector3 PositionName
		{
			get
			{
				return nameLoc.gameObject.transform.position;
			}
		}


		[Inject]
		void Inject(IGamingManager game, IScreenData screenData, TutorialManager tutorialManager)
		{
			module = game.State.BathyscapheModule;
			this.screenData = screenData;
			this.tutorialManager = tutorialManager;
		}

		void Awake()
		{
			// The filter reads the field when each event arrives, so it follows whatever
			// bathyscaphe SetData assigned after Awake.
			module.OnBathyscapheNextToUnlock.Merge(module.OnBathyscapheUnlocked)
				   .Where(b => b == bathyscaphe)
				   .Subscribe(_ => OnBathyscapheStateChanged())
				   .AddTo(this);

			module.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled).AddTo(this);

			// Show-button clicks are re-exposed as this item, so a listener knows which page asked
			// for a preview.
			OnPreviewRequested = basicContainer.OnShowButtonClick.Select(_ => this);
			licenseContainer.OnSoftButtonClick.Subscribe(BuyLicenseBySoftCurrency).AddTo(this);
			licenseContainer.OnHardButtonClick.Subscribe(BuyLicenseByHardCurrency).AddTo(this);
			craftContainer.OnCraftBathyscapheByResources.Subscribe(_ => CraftByResources()).AddTo(this);
			craftContainer.OnCraftByHardButtonClick.Subscribe(CraftByHardCurrency).AddTo(this);
			craftContainer.OnFastCraftHardCurButtonClick.Subscribe(OnFastCraftHardCurButtonClick).AddTo(this);
			installContainer.OnInstallButtonClick.Subscribe(InstallBathyscaphe).AddTo(this);
		}

		void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref currentBathSubscription);
			RxUtils.SafeUnsubscribe(ref playerBathSubscription);
			RxUtils.SafeUnsubscribe(ref detailSubscription);
			Destroy(Back);
		}

		void OnDisable()
		{
			back.SetActive(false);
		}

		void OnEnable()
		{
			back.SetActive(true);
		}

		public void SetData(Bathyscaphe bathyscaphe, int bathyscapheIndex, int bathyscaphesCount)
		{
			// Passing the same bathyscaphe again keeps all existing subscriptions and views
			// untouched.
			if (this.bathyscaphe == bathyscaphe)
			{
				return;
			}

			// Two detail subscriptions exist. This one refreshes the containers;
			// detailSubscription below updates the preview model only while this page shows the
			// installed bathyscaphe.
			RxUtils.SafeUnsubscribe(ref currentBathSubscription);

			this.bathyscaphe = bathyscaphe;

			BindToBathyscaphe();

			UpdateAllViews();

			// The page is stretched to the screen width, and the backdrop copies the resulting
			// size.
			RectTransform.sizeDelta = new Vector2(screenData.ScreenSize.x, RectTransform.sizeDelta.y);

			back.GetComponent<RectTransform>().sizeDelta = RectTransform.sizeDelta;

			if (detailSubscription != null)
			{
				RxUtils.SafeUnsubscribe(ref detailSubscription);
			}

			if (bathyscaphe != null)
			{
				detailSubscription = bathyscaphe.OnDetailInstalled.Subscribe(OnDetailInstalled);
			}
		}

		void Update()
		{
			// The backdrop follows the item every frame, even while autoMove is off.
			back.transform.position = transform.position;

			if (!autoMove)
			{
				return;
			}

			float newY;
			if (PositionProvider != null)
			{
				if (IsCenterItem)
				{
					if (PositionProvider.HasPositionForCenterItem)
					{
						newY = PositionProvider.Y;
					}
					else
					{
						newY = bottomOffset.position.y;
					}
				}
				else
				{
					// Items other than the centre one jump straight to the centre item's height
					// without interpolation.
					bathyscapheController.RectTransform.position = new Vector2(bathyscapheController.RectTransform.position.x, PositionProvider.CenterItemY);
					return;
				}
			}
			else
			{
				newY = bottomOffset.position.y;
			}

			// For example, with top at 5, bottom at 1 and offsetValue 0.8, the target is the base
			// height plus 3.2.
			newY += Mathf.Abs(topOffset.position.y - bottomOffset.position.y) * offsetValue;
			var curPos = bathyscapheController.RectTransform.position;
			var newPos = curPos;
			newPos.y = newY;
			// The factor 1.5 * deltaTime moves a share of the remaining distance each frame (about
			// 2.5% at 60 fps), so the preview eases toward the target.
			bathyscapheController.RectTransform.position = Vector3.Lerp(curPos, newPos, 1.5f * Time.deltaTime);
		}

		void UpdateAllViews()
		{
			// The comparison uses Unity's destroyed-object equality, so a delayed sequence
			// callback does nothing once the item is destroyed.
			if (this == null || gameObject == null)
			{
				return;
			}

			UpdateBaseInfoViews();
			UpdateAdditionalInfoViews();
			UpdateBathyscapheView();
		}

		void UpdateBathyscapheView()
		{
			bathyscapheController.SetBathyscaphe(bathyscaphe);
		}

		void UpdateBaseInfoViews()
		{
			string termLoc = null;
			if (bathyscaphe != null)
			{
				termLoc = bathyscaphe.BaseData.name;
				nameLoc.SetTerm(termLoc);
			}

			// The statistics panel is hidden on the installed bathyscaphe's own page, since it
			// would only compare the bathyscaphe with itself.
			if (bathyscaphe != module.Bathyscaphe)
			{
				statisticController.gameObject.SetActive(true);
				statisticController.Bathyscaphe = bathyscaphe;
			}
			else
			{
				statisticController.gameObject.SetActive(false);
				statisticController.Bathyscaphe = null;
			}
		}

		public void UpdateAdditionalInfoViews()
		{
			basicContainer.UpdateForBathyscaphe(module, bathyscaphe);
			blockedContainer.UpdateForBathyscaphe(module, bathyscaphe, tutorialManager);
			licenseContainer.UpdateForBathyscaphe(bathyscaphe, blockedContainer);
			craftContainer.UpdateForBathyscaphe(module, bathyscaphe);
			installContainer.UpdateForBathyscaphe(module, bathyscaphe);
		}

		void BindToBathyscaphe()
		{
			if (bathyscaphe == null)
			{
				return;
			}

			currentBathSubscription = bathyscaphe.OnDetailInstalled
												 .Subscribe(_ => OnCharacteristicsUpdated());
		}

		void OnCharacteristicsUpdated()
		{
			UpdateAdditionalInfoViews();
		}

		void OnBathyscapheStateChanged()
		{
			// The sequence runs in this order: slide the panel down by twice its height in 0.2 s,
			// refresh the views while hidden, pause 0.05 s, slide back with ease-out, then
			// re-enable autoMove.
			var sequence = LeanTween.sequence(true);
			var pos1 = Vector2.zero;
			pos1.y = -2 * informationTransform.rect.height;
			var pos2 = Vector2.zero;

			autoMove = false;

			sequence.append(LeanTween.moveAnchored(informationTransform, pos1, 0.2f));
			sequence.append(UpdateAllViews);
			sequence.append(0.05f);
			sequence.append(LeanTween.moveAnchored(informationTransform, pos2, 0.2f).setEaseOutQuart());
			sequence.append(() => autoMove = true);
		}

		void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
		{
			// The installed bathyscaphe has changed, so the subscription moves to it. Its detail
			// installs then refresh this page's containers too.
			RxUtils.SafeUnsubscribe(ref playerBathSubscription);
			playerBathSubscription = bathyscaphe.OnDetailInstalled
												.Subscribe(_ => OnCharacteristicsUpdated());

			// If this page shows the bathyscaphe that was just installed, it emits
			// onInstallBathyscaphe instead of refreshing.
			if (this.bathyscaphe != module.Bathyscaphe)
			{
				UpdateAllViews();
			}
			else
			{
				onInstallBathyscaphe.OnNext(this);
			}
		}

		void OnDetailInstalled(Detail detail)
		{
			if (bathyscaphe != module.Bathyscaphe)
			{
				return;
			}

			bathyscapheController.UpdateDetail(detail);
		}

		void BuyLicenseBySoftCurrency(Unit unit)
		{
			module.UnlockBathyscapheBySoftCurrency(bathyscaphe.Id);
		}

		void BuyLicenseByHardCurrency(Unit unit)
		{
			module.UnlockBathyscapheByHardCurrency(bathyscaphe.Id);
		}

		void CraftByResources()
		{
			// The module receives a Block wrapping BathyscapheCrafted, so the install happens only
			// if the module runs that callback.
			module.CraftBathyscapheByResources(bathyscaphe.Id, new Block(BathyscapheCrafted));
		}

		void CraftByHardCurrency(Unit unit)
		{
			module.CraftBathyscapheByHardCurrency(bathyscaphe.Id, new Block(BathyscapheCrafted));
		}

		void OnFastCraftHardCurButtonClick(Unit unit)
		{
			module.CraftBathyscapheWithPurchaseOfResources(bathyscaphe.Id, new Block(BathyscapheCrafted));
		}

		void InstallBathyscaphe(Unit unit)
		{
			// The install button follows the same path the crafting callbacks use.
			BathyscapheCrafted();
		}

		void BathyscapheCrafted()
		{
			module.InstallBathyscaphe(bathyscaphe.Id);
		}

		/// <summary>
		/// Supplies the heights Update aims for. The centre item uses Y when
		/// HasPositionForCenterItem is true; every other item uses CenterItemY.
		/// </summary>
		public interface IBathyscaphePositionProvider
		{
			bool HasPositionForCenterItem { get; }
			float Y { get; }
			float CenterItemY { get; }
		}
	}
}
