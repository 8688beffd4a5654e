/*
 * Keeps modal UI screens in one stack per QueueType and works out which screen is visible. Each
 * Show method either reuses a queued screen of the same type or asks the hub for a screen.
 * ShowScreen then puts it on top of its queue, parents it under that queue's full-size container,
 * prepares it with a data dictionary and hides the previous top. CloseScreen removes a screen and
 * reveals the one below it, or else the top of the nearest lower queue. Changes go out through
 * onScreenChanged only when no higher queue holds a screen, and a subscription on that stream
 * registers or clears this object as a surfacing blocker with the SceneChanger. As the alerting
 * listener, it turns currency and chest alerts into shop and chest screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroLor;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Alerting;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Presentation.Game;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.LuckyWheel;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.OxygenPumping;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using UniRx;
using UnityEngine;
using Zenject;
using Null = TorroLor.Null;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens
{
	[RequireComponent(typeof(RectTransform))]
	public class ScreenSystem : MonoBehaviour, IAlertingListener
	{
		/// <summary>
		/// One list per QueueType index. The last node is the top (visible) screen of that queue,
		/// and earlier nodes are screens hidden beneath it.
		/// </summary>
		private List<LinkedList<Screen>> screenQueues = new List<LinkedList<Screen>>();
		private DiContainer container;
		private IScreenHub hub;
		private SceneChanger sceneChanger;
		private AlertingManager alertingManager;

		/// <summary>
		/// Containers indexed by QueueType. ShowScreen reparents each screen under the container
		/// for its queue.
		/// </summary>
		private RectTransform[] queueRectTransforms = new RectTransform[3];
		/// <summary>
		/// Carries the newly visible screen, or null when a close leaves nothing to show. Changes
		/// that happen beneath an occupied higher queue are not sent.
		/// </summary>
		private Subject<Screen> onScreenChanged = new Subject<Screen>();
		private IObservable<Screen> onScreenOnTop;
		private IObservable<Null> onAllScreenClosed;
		/// <summary>
		/// Updated on every show and top close, even when the change was not emitted because a
		/// higher queue is occupied.
		/// </summary>
		private Screen currentScreen;
		/// <summary>
		/// Set in OnDestroy so GetScreenByType stops asking the hub for screens once this object is
		/// torn down.
		/// </summary>
		private bool destroyed;

		public bool IsHasAnyScreen
		{
			get
			{
				foreach (var queue in screenQueues)
				{
					if (queue.Count > 0)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Checks every queued screen, including those hidden beneath a top screen, not just the
		/// visible ones.
		/// </summary>
		public bool IsHasAnyHeavyScreen
		{
			get
			{
				foreach (var queue in screenQueues)
				{
					foreach (var screen in queue)
					{
						if (screen.IsHeavyScreen)
							return true;
					}
				}

				return false;
			}
		}

		public bool IsHasScreenInShopQueue
		{
			get
			{
				var queue = GetQueueByType(QueueType.Shop);
				return queue.Count > 0;
			}
		}

		public IObservable<Screen> OnScreenOnTop
		{
			get
			{
				// Built once and cached. Null emissions are dropped, so subscribers only see
				// actual screens.
				return onScreenOnTop ?? (onScreenOnTop = onScreenChanged.Where(screen => screen != null));
			}
		}

		public IObservable<Null> OnAllScreenClosed
		{
			get
			{
				if (onAllScreenClosed == null)
				{
					// Passes a null emission only if every queue is also empty at that moment, and
					// maps it to a Null unit value.
					onAllScreenClosed = onScreenChanged
						.Where(screen => screen == null && !IsHasAnyScreen)
						.Select(_ => (Null) null); 
				}

				return onAllScreenClosed;
			}
		}

		public IObservable<Screen> OnScreenChanged { get { return onScreenChanged; } }

		public Screen CurrentScreen { get { return currentScreen; } }

		/// <summary>
		/// Called through Zenject injection. Registering as the alert manager's listener routes
		/// game alerts into the Show methods below, and OnDestroy clears it again.
		/// </summary>
		[Inject]
		private void Init(DiContainer container, IScreenHub hub, SceneChanger surfacingController, GameController game)
		{
			this.container = container;
			this.hub = hub;
			sceneChanger = surfacingController;
			alertingManager = game.AlertingManager;
			alertingManager.SetListener(this);
		}

		/// <summary>
		/// The alert callbacks forward their arguments unchanged: hard-currency shortages open the
		/// purchase shop, soft-currency shortages open the soft variant, and chests go to the Extra
		/// queue.
		/// </summary>
		void IAlertingListener.NotEnoughHardCurrency(CurrencyAmount needed, Block onSuccess, FailBlock onFail) => ShowPurchase(needed, onSuccess, onFail);

		void IAlertingListener.NotEnoughSoftCurrency(CurrencyAmount neededSoftCurrency, CurrencyAmount hardCost, Block onSuccess, Block onSoftPlusHardPurchase, FailBlock onFail) => ShowNotEnoughSoftCurrency(neededSoftCurrency, hardCost, onSuccess, onSoftPlusHardPurchase, onFail);

		void IAlertingListener.TakeChest(IChest chest, Block onSuccess) => ShowChestReward(chest, QueueType.Extra, onSuccess);

		/// <summary>
		/// Creates as many lists as QueueType.QueueAmount, so casting a QueueType to int indexes
		/// the matching list in GetQueueByType.
		/// </summary>
		private void Awake()
		{
			// Inititing lists
			for (int i = 0; i < (int) QueueType.QueueAmount; i++)
			{
				screenQueues.Add(new LinkedList<Screen>());
			}

			// Initiating queue rect transforms
			var rectTransform = GetComponent<RectTransform>();
			// Each container is named after the QueueType for its index. Because the containers
			// are created in index order, a higher-index container is a later sibling and is drawn
			// above lower ones.
			for (int i = 0; i < queueRectTransforms.Length; i++)
			{
				var go = new GameObject(string.Format("{0}_Queue", (QueueType) i));
				queueRectTransforms[i] = go.AddComponent<RectTransform>();
				// Passing false to SetParent ignores the world position. Anchors 0..1 with a zero
				// sizeDelta then stretch the container over the whole parent.
				queueRectTransforms[i].SetParent(rectTransform, false);
				queueRectTransforms[i].localScale = Vector3.one;
				queueRectTransforms[i].anchorMin = Vector2.zero;
				queueRectTransforms[i].anchorMax = Vector2.one;
				queueRectTransforms[i].sizeDelta = Vector2.zero;
			}
		}

		private void Start()
		{
			onScreenChanged.Subscribe(_ => { CheckSurfacing(); });

			// если хотя бы один скрин уже показан, то нужно проверить что холсты скроллинга и подводного мира заблочены
			// именно сдесь, потому что каллбэк выше вызается асинхронно, и заблочить вовремя не успевает
			if (IsHasAnyScreen)
				CheckSurfacing();
		}

		/// <summary>
		/// The null-conditional guards against Init never having run, in which case there is no
		/// manager to unregister from.
		/// </summary>
		private void OnDestroy()
		{
			destroyed = true;
			alertingManager?.SetListener(null);
		}

		public int GetScreenCount(QueueType type)
		{
			return GetQueueByType(type).Count;
		}

		/// <summary>
		/// Reuse pattern: if the Standart queue already holds a Landing screen anywhere, its node
		/// is moved to the top instead of asking the hub for another screen. In the reuse branch
		/// the cast value is not checked.
		/// </summary>
		public void ShowLanding()
		{
			var screenType = ScreenType.Landing;
			var queueType = QueueType.Standart;
			var queue = GetQueueByType(queueType);
			var node = FindNodeForScreenWithType(queue, screenType);

			var landingScreen = node != null ? node.Value as Landing.LandingScreen : GetScreenByType(container, screenType);
			if (node != null)
				ShowScreen(node, queueType);
			else if (landingScreen != null)
				ShowScreen(landingScreen, queueType);
		}

		/// <summary>
		/// Same reuse pattern as ShowLanding. The detail type and tab flag travel to the store
		/// screen under the keys "dtk" and "onl_bts".
		/// </summary>
		public void ShowBathyscapheStore(DetailType detailType = DetailType.None, bool showSelectedTab = false)
		{
			var screenType = ScreenType.Store;
			var queueType = QueueType.Standart;
			var queue = GetQueueByType(queueType);
			var node = FindNodeForScreenWithType(queue, screenType);

			var bathScreen = node != null ? node.Value as StoreScreen : GetScreenByType(container, screenType);
			var data = new Dictionary<string, object>();
			data["dtk"] = detailType;
			data["onl_bts"] = showSelectedTab;
			if (node != null)
				ShowScreen(node, queueType, data);
			else if (bathScreen != null)
				ShowScreen(bathScreen, queueType, data);
		}

		public void ShowHold()
		{
			var screenType = ScreenType.Hold;
			var queueType = QueueType.Standart;
			var queue = GetQueueByType(queueType);
			var node = FindNodeForScreenWithType(queue, screenType);

			var holdScreen = node != null ? node.Value as HoldScreen : GetScreenByType(container, screenType);
			var data = new Dictionary<string, object>();
			// Read before the hold screen is queued. It is true only when nothing is open. Opening
			// from an empty stack gives true; opening over the Store, or reopening an already
			// queued Hold, gives false.
			data["is_called_from_ocean"] = !IsHasAnyScreen;

			if (node != null)
				ShowScreen(node, queueType, data);
			else if (holdScreen != null)
				ShowScreen(holdScreen, queueType, data);
		}

		public void ShowOxygenPumping()
		{
			var screenType = ScreenType.OxygenPumping;
			var queueType = QueueType.Standart;
			var queue = GetQueueByType(queueType);
			var node = FindNodeForScreenWithType(queue, screenType);

			var oxygenScreen = node != null ? node.Value as OxygenPumpingScreen : GetScreenByType(container, screenType);
			if (node != null)
				ShowScreen(node, queueType);
			else if (oxygenScreen != null)
				ShowScreen(oxygenScreen, queueType);
		}

		/// <summary>
		/// A null chest invokes onComplete at once and opens no screen. If the hub returns no
		/// screen for a valid chest, onComplete is not invoked by this method.
		/// </summary>
		public void ShowChestReward(IChest chest, QueueType queueType = QueueType.Extra, Block onComplete = null)
		{
			if (chest == null)
			{
				if (onComplete != null)
					TorroLor.DelegateUtils.SafeInvoke(onComplete);
				return;
			}

			var screenType = ScreenType.ChestReward;
			// There is no lookup for an existing chest screen, so each call appends whatever the
			// hub returns on top of the chosen queue.
			var chestScreen = GetScreenByType(container, screenType);
			var data = new Dictionary<string, object>();
			data["chest"] = chest;
			data["success_callback"] = onComplete;

			if (chestScreen != null)
				ShowScreen(chestScreen, queueType, data);
		}

		/// <summary>
		/// Opens the Shop screen type with no data. ShowPurchase and ShowNotEnoughSoftCurrency open
		/// the same type with purchase parameters.
		/// </summary>
		public void ShowShop()
		{
			var screenType = ScreenType.Shop;
			var queueType = QueueType.Shop;
			var shopScreen = GetScreenByType(container, screenType);
			if (shopScreen != null)
				ShowScreen(shopScreen, queueType);
		}

		/// <summary>
		/// Like most Show methods below, there is no lookup for an existing screen of this type, so
		/// repeated calls stack another hub-provided screen in the queue.
		/// </summary>
		public void ShowShipsWheel()
		{
			var screenType = ScreenType.ShipsWheel;
			var queueType = QueueType.Standart;
			var screen = GetScreenByType(container, screenType);
			if (screen != null)
				ShowScreen(screen, queueType);
		}

		public void ShowStormHelp()
		{
			ScreenType screenType = ScreenType.StormHelp;
			QueueType queueType = QueueType.Standart;
			Screen screen = GetScreenByType(container, screenType);
			if (screen != null)
				ShowScreen(screen, queueType);
		}

		/// <summary>
		/// Goes into the Shop queue, so it stacks with purchase screens rather than with Standart
		/// screens.
		/// </summary>
		public void ShowSubscriptionAlert(SubscriptionFeature neededSubFeature = SubscriptionFeature.EMPTY, Block onSuccess = null,
			FailBlock onFail = null)
		{
			var screenType = ScreenType.Subscription;
			var queueType = QueueType.Shop;
			var screen = GetScreenByType(container, screenType);
			if (screen == null)
				return;

			var data = new Dictionary<string, object>();
			data["needed_sub"] = neededSubFeature;
			data["fail_callback"] = onFail;
			data["success_callback"] = onSuccess;

			ShowScreen(screen, queueType, data);
		}

		public void ShowPurchase(CurrencyAmount neededHardCurrency, Block onSuccess = null, FailBlock onFail = null)
		{
			var screenType = ScreenType.Shop;
			var queueType = QueueType.Shop;
			var purchaseScreen = GetScreenByType(container, screenType);
			if (purchaseScreen == null)
				return;

			var data = new Dictionary<string, object>();
			data["ndd_cr"] = neededHardCurrency;
			// The false flag separates a plain hard-currency purchase from the soft-currency
			// variant, which sets the same key to true.
			data["nt_engh_sft_cr"] = false;
			data["fl_cllbck"] = onFail;
			data["sccss_cllbck"] = onSuccess;

			ShowScreen(purchaseScreen, queueType, data);
		}


		/// <summary>
		/// Passes needed soft currency under the same key ShowPurchase uses for hard currency. The
		/// shop tells them apart by "nt_engh_sft_cr" and gets the hard cost plus a third callback
		/// for the combined purchase.
		/// </summary>
		public void ShowNotEnoughSoftCurrency(CurrencyAmount neededSoftCurrency, CurrencyAmount hardCost, 
			Block onSuccess = null, Block onSoftPlusHardSuccess = null, FailBlock onFail = null)
		{
			var screenType = ScreenType.Shop;
			var queueType = QueueType.Shop;
			var purchaseScreen = GetScreenByType(container, screenType);
			if (purchaseScreen == null)
				return;

			var data = new Dictionary<string, object>();
			data["nt_engh_sft_cr"] = true;
			data["hrd_cst"] = hardCost;
			data["ndd_cr"] = neededSoftCurrency;
			data["fl_cllbck"] = onFail;
			data["sccss_cllbck"] = onSuccess;
			data["sft_hrd_sccss_cllbck"] = onSoftPlusHardSuccess;

			ShowScreen(purchaseScreen, queueType, data);
		}

		public void ShowEffectsScreen()
		{
			var screenType = ScreenType.Artifacts;
			var queueType = QueueType.Standart;
			var queue = GetQueueByType(queueType);
			var node = FindNodeForScreenWithType(queue, screenType);

			// Same reuse pattern as ShowLanding, keyed on ScreenType.Artifacts.
			var effectScreen = node != null ? node.Value as ArtifactsScreen : GetScreenByType(container, screenType);
			if (node != null)
				ShowScreen(node, queueType);
			else if (effectScreen != null)
				ShowScreen(effectScreen, queueType);
		}

		public void ShowLuckyWheel()
		{
			var screenType = ScreenType.LuckyWheel;
			var queueType = QueueType.Standart;
			var queue = GetQueueByType(queueType);
			var node = FindNodeForScreenWithType(queue, screenType);

			// Same reuse pattern as ShowLanding, keyed on ScreenType.LuckyWheel.
			var luckyWheelScreen = node != null ? node.Value as LuckyWheelScreen : GetScreenByType(container, screenType);
			if (node != null)
				ShowScreen(node, queueType);
			else if (luckyWheelScreen != null)
				ShowScreen(luckyWheelScreen, queueType);
		}

		/// <summary>
		/// The location id is the only payload. Like the other Extra screens, it sits above
		/// Standart screens only if Extra has the higher index.
		/// </summary>
		public void ShowNewLocation(int locationId)
		{
			var screenType = ScreenType.NewLocation;
			var queueType = QueueType.Extra;
			var NewLocationScreen = GetScreenByType(container, screenType);

			if (NewLocationScreen == null)
				return;

			var data = new Dictionary<string, object>();
			data["id_location"] = locationId;

			ShowScreen(NewLocationScreen, queueType, data);
		}

		public void ShowStatistic(bool showNewMark = false)
		{
			var screenType = ScreenType.Statistic;
			var queueType = QueueType.Standart;
			var statisticScreen = GetScreenByType(container, screenType);

			// The dictionary is built before the null check, so it is simply dropped when the hub
			// returns nothing.
			var data = new Dictionary<string, object>();
			data["show_new_mark"] = showNewMark;

			if (statisticScreen != null)
				ShowScreen(statisticScreen, queueType, data);
		}

		public void ShowStormBegan()
		{
			var screenType = ScreenType.StormBegan;
			var queueType = QueueType.Extra;
			var stormScreen = GetScreenByType(container, screenType);
			if (stormScreen != null)
				ShowScreen(stormScreen, queueType);
		}

		public void ShowStormEnded()
		{
			var screenType = ScreenType.StormEnded;
			var queueType = QueueType.Extra;
			var stormEndedScreen = GetScreenByType(container, screenType);
			if (stormEndedScreen != null)
				ShowScreen(stormEndedScreen, queueType);
		}

		public void ShowStormTow()
		{
			var screenType = ScreenType.StormTow;
			var queueType = QueueType.Extra;
			var screen = GetScreenByType(container, screenType);
			if (screen != null)
				ShowScreen(screen, queueType);
		}

		public void ShowOdometerReset()
		{
			var screenType = ScreenType.OdometerReset;
			var queueType = QueueType.Extra;
			var screen = GetScreenByType(container, screenType);
			if (screen != null)
				ShowScreen(screen, queueType);
		}

		public void ShowLuckyBonus()
		{
			var screenType = ScreenType.LuckyBonus;
			var queueType = QueueType.Standart;
			var luckyBonusScreen = GetScreenByType(container, screenType);
			if (luckyBonusScreen != null)
				ShowScreen(luckyBonusScreen, queueType);
		}

		public void ShowBathyscapheOffer()
		{
			var screenType = ScreenType.BathyscapheOffer;
			var queueType = QueueType.Standart;
			var screen = GetScreenByType(container, screenType);
			if (screen != null)
				ShowScreen(screen, queueType);
		}

		/// <summary>
		/// Tutorial screens pass their completion callback under "callback". This method neither
		/// calls it nor calls it on failure, so when the hub returns no screen the callback is
		/// never run.
		/// </summary>
		public void ShowTutorialMessage(List<string> text, Block callback)
		{
			var screenType = ScreenType.TutorialMessage;
			var queueType = QueueType.Extra;
			var screen = GetScreenByType(container, screenType);

			if (screen == null)
				return;

			var data = new Dictionary<string, object>();

			data["string"] = text;
			data["callback"] = callback;

			ShowScreen(screen, queueType, data);
		}

		/// <summary>
		/// The target button object is passed unchanged under "button" for the pointer screen to
		/// locate.
		/// </summary>
		public void ShowTutorialPointer(GameObject button, Block callback)
		{
			var screenType = ScreenType.TutorialPointer;
			var queueType = QueueType.Extra;
			var screen = GetScreenByType(container, screenType);

			if (screen == null)
				return;

			var data = new Dictionary<string, object>();

			data["button"] = button;
			data["callback"] = callback;

			ShowScreen(screen, queueType, data);
		}

		public void ShowIOSPushNotifications()
		{
			var screenType = ScreenType.IOSPushNotifications;
			var queueType = QueueType.Extra;
			var pushScreen = GetScreenByType(container, screenType);
			if (pushScreen != null)
				ShowScreen(pushScreen, queueType);
		}

		public void ShowMap()
		{
			var screenType = ScreenType.Map;
			var queueType = QueueType.Standart;
			var mapScreen = GetScreenByType(container, screenType);
			if (mapScreen != null)
				ShowScreen(mapScreen, queueType);
		}

		public void ShowProgressNotPreserved()
		{
			var screenType = ScreenType.ProgressNotPreserved;
			var queueType = QueueType.Standart;
			var screen = GetScreenByType(container, screenType);
			if (screen != null)
				ShowScreen(screen, queueType);
		}

		/// <summary>
		/// Detail and bathyscaphe default to null and are stored as null entries, so the screen
		/// sees the keys even when no value was given.
		/// </summary>
		public void ShowPurchaseOfResources(int resourceId, Detail detail = null, Bathyscaphe bathyscaphe = null)
		{
			var screenType = ScreenType.PurchaseOfResources;
			var queueType = QueueType.Extra;
			var BuildingScreen = GetScreenByType(container, screenType);
			var data = new Dictionary<string, object>();

			if (BuildingScreen == null)
				return;

			data["resource_id"] = resourceId;
			data["detail"] = detail;
			data["bathyscaphe_key"] = bathyscaphe;

			ShowScreen(BuildingScreen, queueType, data);
		}

		public void ShowTutorialNewBathyscapheGift()
		{
			var screenType = ScreenType.TutorialNewBathyscapheGift;
			var queueType = QueueType.Extra;
			var tutorialNewBathyscapheScreen = GetScreenByType(container, screenType);
			if (tutorialNewBathyscapheScreen != null)
				ShowScreen(tutorialNewBathyscapheScreen, queueType);
		}

		public void ShowRepeller()
		{
			var screenType = ScreenType.Repeller;
			var queueType = QueueType.Standart;
			var repellerScreen = GetScreenByType(container, screenType);
			if (repellerScreen != null)
				ShowScreen(repellerScreen, queueType);
		}

		public void ShowRocket()
		{
			var screenType = ScreenType.Rocket;
			var queueType = QueueType.Extra;
			var rocketScreen = GetScreenByType(container, screenType);
			if (rocketScreen != null)
				ShowScreen(rocketScreen, queueType);
		}

		/// <summary>
		/// Clears queues in index order and then emits null, which reaches OnAllScreenClosed and
		/// lets CheckSurfacing clear the blocker. currentScreen is reset after the emission, so
		/// subscribers still read the old value during OnNext.
		/// </summary>
		public void CloseAllScreens()
		{
			foreach (var queue in screenQueues)
				CloseAllScreensForQueue(queue);

			onScreenChanged.OnNext(null);
			currentScreen = null;
		}

		/// <summary>
		/// Only the top screen can be showing. It is taken out of the list before Hide(true), so if
		/// it is later reported to ScreenHided it is no longer queued and gets destroyed. The rest
		/// are destroyed at once. Emits nothing by itself.
		/// </summary>
		public void CloseAllScreensForQueue(LinkedList<Screen> queue)
		{
			if (queue.Count == 0)
				return;

			var lastScreen = queue.Last.Value;
			if (lastScreen.IsShowed)
			{
				queue.RemoveLast();
				lastScreen.Hide(true);
			}

			foreach (var screen in queue)
				Destroy(screen.gameObject);

			queue.Clear();
			ResourceUnloadManager.RequestUnload();
		}

		/// <summary>
		/// Toggles GameObject activity only. Queues, currentScreen and the change stream are left
		/// untouched, and ShowAllScreens reverses it.
		/// </summary>
		public void HideAllScreens()
		{
			foreach (var queue in screenQueues)
			{
				foreach (var screen in queue)
					screen.gameObject.SetActive(false);
			}
		}

		public void ShowAllScreens()
		{
			foreach (var queue in screenQueues)
			{
				foreach (var screen in queue)
					screen.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Screens still in their queue, such as those hidden beneath a new top by Hide(false), are
		/// kept. Only screens already removed from their queue are destroyed.
		/// </summary>
		public void ScreenHided(Screen screen)
		{
			if (screen == null)
				return;

			var queue = GetQueueByType(screen.QueueType);
			if (queue.Contains(screen))
				return;

			DestroyScreen(screen);
		}
		/// <summary>
		/// Trace for queue [A,B,C] when closing top C: ShowScreen on B's node gives [A,C,B] and
		/// hides C with Hide(false). Removing C's node then gives [A,B]. Closing a non-top A in
		/// [A,B] just removes it and emits nothing.
		/// </summary>
		public void CloseScreen(Screen screen)
		{
			if (screen == null)
				return;

			var queueRemoved = false;
			var queue = GetQueueByType(screen.QueueType);
			if (queue.Count > 0)
			{
				var node = FindNodeForScreen(queue, screen);
				if (node != null)
				{
					var nextScreenShowed = false;
					// Only closing the top changes what is visible. Below-top removals leave the
					// top screen and currentScreen as they were.
					var closingTop = node == queue.Last;
					if (closingTop)
					{
						var previousQueueNode = node.Previous;
						if (previousQueueNode != null)
						{
							ShowScreen(previousQueueNode, screen.QueueType);
							nextScreenShowed = true;
						}
					}

					queue.Remove(node);
					queueRemoved = true;

					// Ищем актуальный скрин для отображения
					// As in ShowScreen, a change under an open higher-queue screen is not reported.
					if (!nextScreenShowed && closingTop)
					{
						// Happens when the queue had only this screen. The top of the nearest
						// non-empty lower queue becomes current, or null if every lower queue is
						// empty.
						var nextScreen = GetScreenFromLowerQueue(screen.QueueType);
						if (!HasScreenInHigherQueues(screen.QueueType))
							onScreenChanged.OnNext(nextScreen);
						currentScreen = nextScreen;
					}
				}
			}

			// A screen not found in its queue, or not currently showing, is destroyed at once. A
			// visible screen that was dequeued is hidden instead, and its later ScreenHided report
			// destroys it.
			if (!queueRemoved || !screen.IsShowed)
				DestroyScreen(screen);
			else
				screen.Hide(true);
		}

		/// <summary>
		/// `this == null` uses Unity's overloaded equality, which is true for a destroyed
		/// component. Every caller treats a null result as "show nothing".
		/// </summary>
		private Screen GetScreenByType(DiContainer container, ScreenType type)
		{
			if (this == null || gameObject == null || destroyed)
				return null;

			return hub.GetScreenByType(container, type);
		}

		/// <summary>
		/// Walks downward from the queue just below. Example: closing the only screen in queue 2
		/// while queue 1 is empty and queue 0 holds [A,B] returns B.
		/// </summary>
		private Screen GetScreenFromLowerQueue(QueueType queueType)
		{
			// Ищем скин в более низкой очереди
			for (int i = (int) queueType - 1; i >= 0; i--)
			{
				var loweQueue = GetQueueByType((QueueType) i);
				if (loweQueue.Count == 0)
					continue;

				return loweQueue.Last.Value;
			}

			return null;
		}

		/// <summary>
		/// Every destruction also asks ResourceUnloadManager to unload resources the destroyed
		/// screen may have held.
		/// </summary>
		private void DestroyScreen(Screen screen)
		{
			Destroy(screen.gameObject);
			ResourceUnloadManager.RequestUnload();
		}

		/// <summary>
		/// Linear scan from the bottom that returns the first node holding this exact screen.
		/// </summary>
		private LinkedListNode<Screen> FindNodeForScreen(LinkedList<Screen> queue, Screen screen)
		{
			for (LinkedListNode<Screen> node = queue.First; node != null; node = node.Next)
			{
				if (node.Value == screen)
					return node;
			}

			return null;
		}

		/// <summary>
		/// Returns the lowest node whose screen has the given type. Show methods use it to avoid a
		/// second screen of a reusable type.
		/// </summary>
		private LinkedListNode<Screen> FindNodeForScreenWithType(LinkedList<Screen> queue, ScreenType type)
		{
			for (LinkedListNode<Screen> node = queue.First; node != null; node = node.Next)
			{
				if (node.Value.Type == type)
					return node;
			}

			return null;
		}

		/// <summary>
		/// The previous top is captured before appending, because after AddLast the last node is
		/// the new screen itself.
		/// </summary>
		private void ShowScreen(Screen screen, QueueType queueType, Dictionary<string,object> data = null)
		{
			var queue = GetQueueByType(queueType);
			var lastNode = queue.Last;
			var previousScreen = lastNode != null ? lastNode.Value : null;

			// Добавляем в очередь новый скрин
			queue.AddLast(screen);

			// Переназначаем родителя
			var queueRectTransform = queueRectTransforms[(int) queueType];
			// Reparented before PrepareForShowing, so preparation already runs under the queue
			// container. SetAsLastSibling then draws the screen above the other screens in that
			// container.
			screen.RectTransform.SetParent(queueRectTransform, false);

			// Запускаем инициализацию и показывание
			screen.PrepareForShowing(this, queueType, data);
			screen.RectTransform.SetAsLastSibling();

			// A screen shown beneath an occupied higher queue is not emitted, yet still becomes
			// currentScreen.
			if (!HasScreenInHigherQueues(queueType))
				onScreenChanged.OnNext(screen);

			currentScreen = screen;

			// Прячем предыдущий
			if (previousScreen != null)
				previousScreen.Hide(false);

			// Отображаем
			screen.Show();
		}

		/// <summary>
		/// The node is removed first so the screen is not queued twice. Re-appending it makes it
		/// the top, and the screen that was top before becomes the one hidden.
		/// </summary>
		private void ShowScreen(LinkedListNode<Screen> node, QueueType queueType, Dictionary<string, object> data = null)
		{
			var screen = node.Value;
			var queue = GetQueueByType(queueType);
			queue.Remove(node);

			ShowScreen(screen, queueType, data);
		}

		/// <summary>
		/// A higher QueueType index means higher priority. Any screen in a later queue covers this
		/// one.
		/// </summary>
		private bool HasScreenInHigherQueues(QueueType queueType)
		{
			for (int i = (int) queueType + 1; i < (int) QueueType.QueueAmount; i++)
			{
				var higherQueue = GetQueueByType((QueueType) i);
				if (higherQueue.Count > 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Relies on Awake having added one list per QueueType value; without it the index would be
		/// out of range.
		/// </summary>
		private LinkedList<Screen> GetQueueByType(QueueType type)
		{
			return screenQueues[(int) type];
		}
		
		/// <summary>
		/// Runs on every emitted change, so the SceneChanger may receive the same register or
		/// unregister call repeatedly for this object.
		/// </summary>
		private void CheckSurfacing()
		{

			if (IsHasAnyScreen)
			{
				sceneChanger.RegisterSurfacingBlocker(this);
			}
			else
			{
				sceneChanger.UnregisterSurfacingBlocker(this);
			}
		}
	}
}
