/*
 * Drives the crafting panel of the bathyscaphe store for a bathyscaphe that has not been crafted
 * yet. UpdateForBathyscaphe binds the module and the bathyscaphe, fills the resource presenters
 * from the craft pack and resets the panel to its main buttons. CheckCraftButton then refreshes
 * prices and button states on that call and on every fifth timer tick while the panel is enabled.
 * Pressing the resource button either raises OnCraftBathyscapheByResources or, when resources fall
 * short, cross-fades to the fast-craft buttons; CloseFastButtonClick reverses that fade. Both
 * fades share the animationShow flag, so only one runs at a time.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore;
using DrasaRa.Bathyscapher.Views.Buttons;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public class BathyscapheCraftContainer : MonoBehaviour
	{
		[SerializeField] private TextButton craftResourceButton;
		[SerializeField] private GameObject craftResourceButtonDescription;
		[SerializeField] private CurrencyButton craftHardCurButton;
		[SerializeField] private CurrencyButton fastCraftHardCurButton;
		[SerializeField] private Button closeFastButton;
		[SerializeField] private CanvasGroup buttons;
		[SerializeField] private CanvasGroup fastCraftButtons;
		[SerializeField] private ResourcePresenter[] resources;

		private GlobalDiscreteTimer timer;
		private BathyscapheModule module;
		private Bathyscaphe bathyscaphe;
		private ScreenSystem screenSystem;

		/// <summary>
		/// Raised with null when crafting by resources is allowed or the tutorial forces it;
		/// whoever listens performs the craft.
		/// </summary>
		private readonly Subject<Null> onCraftBathyscapheByResources = new Subject<Null>();
		/// <summary>
		/// Holds the button subscriptions made in Awake and is disposed in OnDestroy.
		/// </summary>
		private CompositeDisposable subscription = new CompositeDisposable();

		private IObservable<Unit> onCraftButtonClick;
		private IObservable<Unit> onCraftByHardButtonClick;
		private IObservable<Unit> onFastCraftHardCurButtonClick;
		private IDisposable timerSubscription;

		public Button CraftResourceButton => craftResourceButton;
		public IObservable<Null> OnCraftBathyscapheByResources => onCraftBathyscapheByResources;
		/// <summary>
		/// Created on first read and cached, so every subscriber shares one click observable.
		/// </summary>
		public IObservable<Unit> OnCraftByHardButtonClick => onCraftByHardButtonClick ??
		                                                     (onCraftByHardButtonClick = craftHardCurButton
			                                                     .OnClickAsObservable());
		public IObservable<Unit> OnFastCraftHardCurButtonClick => onFastCraftHardCurButtonClick ??
		                                                          (onFastCraftHardCurButtonClick =
			                                                          fastCraftHardCurButton.OnClickAsObservable());

		private TutorialManager tutorialManager;

		[Inject]
		private void Inject(GlobalDiscreteTimer timer, ScreenSystem screenSystem, TutorialManager tutorialManager)
		{
			this.timer = timer;
			this.screenSystem = screenSystem;
			this.tutorialManager = tutorialManager;
		}

		private void Awake()
		{
			craftResourceButton.OnClickAsObservable().Subscribe(OnCraftByResourceRequest).AddTo(subscription);
			closeFastButton.OnClickAsObservable().Subscribe(_ => CloseFastButtonClick()).AddTo(subscription);

			foreach (var resource in resources)
			{
				// Bound with AddTo(this), so these resource-click subscriptions end with the game
				// object rather than with the subscription field.
				resource.OnClick.Subscribe(OnClickResource).AddTo(this);
			}
		}

		private void OnDestroy()
		{
			subscription.SafeUnsubscribe();
			timerSubscription.SafeUnsubscribe();
		}

		/// <summary>
		/// True while a cross-fade between the two button groups runs, and set back to false in the
		/// last fade's completion callback.
		/// </summary>
		private bool animationShow = false;

		public void UpdateForBathyscaphe(BathyscapheModule module, Bathyscaphe bathyscaphe)
		{
			this.module = module;
			this.bathyscaphe = bathyscaphe;

			// An absent or already crafted bathyscaphe hides the panel, but module and bathyscaphe
			// are still stored first.
			if (bathyscaphe == null || !module.NotCraftedBathyscaphes.Contains(bathyscaphe))
			{
				gameObject.SetActive(false);
				return;
			}

			// CheckCraftButton reads module and bathyscaphe, so it must run after they are
			// assigned.
			CheckCraftButton();

			int i = 0;
			var resourcesAmount = bathyscaphe.BaseData.craftPack;
			foreach (var item in resourcesAmount)
			{
				// Craft pack entries beyond the number of presenters are not shown.
				if (i >= resources.Length)
				{
					break;
				}

				resources[i].SetResourceData(item.Key, item.Value, false);
				i++;
			}

			// Presenters left over after the craft pack are cleared, so resources from a
			// previously shown bathyscaphe do not remain.
			for (; i < resources.Length; i++)
			{
				resources[i].SetNoResource();
			}

			// Presenters with a negative id go last and the rest sort ascending by id, so ids 5,
			// -1, 3 become 3, 5, -1.
			Array.Sort(resources, (l, r) =>
			{
				if (l.ResourceId < 0)
					return 1;

				if (r.ResourceId < 0)
					return -1;

				return l.ResourceId - r.ResourceId;
			});
			// Sibling indices follow the sorted array, so the layout shows the same order.
			for (int j = 0; j < resources.Length; j++)
			{
				resources[j].transform.SetSiblingIndex(j);
			}

			// Resets to the main buttons with no fade, in case the fast-craft group was left open.
			fastCraftButtons.gameObject.SetActive(false);
			fastCraftButtons.alpha = 0f;
			buttons.gameObject.SetActive(true);
			buttons.alpha = 1f;

			gameObject.SetActive(true);
		}

		private void OnEnable()
		{
			// The Where index counts ticks since this subscription, so the check runs on ticks 0,
			// 5, 10 and so on, starting with the first second after enabling; timer must already
			// be injected.
			timerSubscription = timer.OnSecondPassed.Where((_, index) => index % 5 == 0)
				.Subscribe(_ => { CheckCraftButton(); });
		}

		private void OnDisable()
		{
			timerSubscription.SafeUnsubscribe();
		}

		private void CheckCraftButton()
		{
			// During this tutorial step the resource button is always usable and its hint is
			// hidden, whatever the stock.
			if (tutorialManager.ShowNewBathyscapheResourcesCraft)
			{
				craftResourceButton.interactable = true;
				craftResourceButtonDescription.SetActive(false);
			}
			else
			{
				// If the fast-craft group is open but resources have since become sufficient, it
				// is closed automatically.
				if (fastCraftButtons.gameObject.activeSelf && module.CanCraftBathyscapheByResources(bathyscaphe))
				{
					CloseFastButtonClick();
				}
				craftHardCurButton.Amount = bathyscaphe.BaseData.craftHardCost;
				fastCraftHardCurButton.Amount =
					module.ResourceStorage.GetPricePurchaseResurces(bathyscaphe.BaseData.craftPack, true);
				craftResourceButtonDescription.SetActive(!module.CanCraftBathyscapheByResources(bathyscaphe));
				// Interactable when either resources or hard currency can pay for the craft, and
				// disabled only when neither can.
				craftResourceButton.interactable = !(!module.CanCraftBathyscapheByResources(bathyscaphe) && !module.CanCraftBathyscapheByHardCurrency(bathyscaphe));
			}
		}

		private void OnCraftByResourceRequest(Unit unit)
		{
			if (module.CanCraftBathyscapheByResources(bathyscaphe) || tutorialManager.ShowNewBathyscapheResourcesCraft)
			{
				onCraftBathyscapheByResources.OnNext(null);
			}
			else
			{
				// Presses are ignored while a fade is in progress.
				if (animationShow) return;

				animationShow = true;
				// Cancels delayed calls still pending on this object, such as emptying steps from
				// a previous close.
				LeanTween.cancel(this.gameObject);
				LeanTween.alphaCanvas(buttons, 0.0f, 0.2f).setOnComplete((e) =>
				{
					buttons.gameObject.SetActive(false);
					fastCraftButtons.gameObject.SetActive(true);
					LeanTween.alphaCanvas(fastCraftButtons, 1.0f, 0.2f).setOnComplete(() =>
					{
						animationShow = false;
					});
				});

				// Presenters are marked Full one after another, 0.1 s apart, so the third one
				// fills after 0.2 s.
				for (int i = 0; i < resources.Length; i++)
				{
					var resource = resources[i];
					LeanTween.delayedCall(this.gameObject, 0.1f*i, () => { resource.Full = true; });
				}
			}
		}

		private void CloseFastButtonClick()
		{
			if (animationShow) return;

			animationShow = true;
			LeanTween.cancel(this.gameObject);
			LeanTween.alphaCanvas(fastCraftButtons, 0.0f, 0.2f).setOnComplete((e) =>
			{
				fastCraftButtons.gameObject.SetActive(false);
				buttons.gameObject.SetActive(true);
				LeanTween.alphaCanvas(buttons, 1.0f, 0.2f).setOnComplete(() =>
				{
					animationShow = false;
				});
			});
			int n = 0;
			// Walks presenters from last to first and skips empty ones (id -1). n counts only the
			// non-empty ones, so the delays have no gaps: for ids 3, 5, -1, presenter 5 empties at
			// 0 s and presenter 3 at 0.1 s.
			for (int i = 1; i <= resources.Length; i++)
			{
				var resource = resources[resources.Length - i];

				if (resource.ResourceId == -1)
				{
					continue;
				}
				LeanTween.delayedCall(this.gameObject, 0.1f*n, () => { resource.Full = false; });
				n++;
			}
		}

		private void OnClickResource(ResourcePresenter resource)
		{
			// Ids of zero or below, or a panel with no bound bathyscaphe, open nothing.
			if (resource.ResourceId <= 0 || bathyscaphe == null)
			{
				return;
			}

			module.ResourceStorage.GetResource(resource.ResourceId);
			// Opens the purchase screen for that resource, with the bathyscaphe as context.
			screenSystem.ShowPurchaseOfResources(resource.ResourceId, null, bathyscaphe);
		}
	}
}
