/*
 * Drives a lucky-wheel screen that draws the wheel as two columns of reward items. The columns
 * scroll in opposite directions and pass items to each other, so the strip loops. A spin bought
 * with an ad or hard currency calls back into PutDownRoot, which lowers the wheel and waits for
 * the player to flick a column. A fast enough release runs TwistLuckyWheel, which tweens one
 * fractional position through whole laps onto the outcome the manager already chose, and
 * UpdateItemsPosition turns that position into column offsets and item moves. When the tweens end,
 * the reward is shown and applied, and RaiseRoot returns the screen to rest. WheelState decides
 * which input is accepted at each step.
 */
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Views.Buttons;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using DrasaRa.Bathyscapher.ViewModel.UI;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using DrasaRa.Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.LuckyWheel
{
	public class LuckyWheelScreen : Screen, INavigationBarHandler
	{
		/// <summary>
		/// Distance in UI units that the root moves down in PutDownRoot and back up in RaiseRoot;
		/// both use the same value, so the root returns to where it started.
		/// </summary>
		[SerializeField] private int activeOffset = 72;

		[SerializeField] private RectTransform root;
		[SerializeField] private CanvasGroup helpTwistText;

		[SerializeField] private TextButton adsButton;
		[SerializeField] private I2.Loc.Localize adsButtonLocalize;

		[SerializeField] private CurrencyButton hardCurrencyButton;
		[SerializeField] private CurrencyButton hardCurrencyButtonCenter;
		[SerializeField] private CanvasGroup buttonsGroup;

		[SerializeField] private List<ParticleSystem> particles;
		[SerializeField] private List<ParticleSystem> startParticles;

		[SerializeField] private LuckyWheelItemController luckyWheelItemPrefab;

		[SerializeField] private RectTransform leftContentColumn;
		[SerializeField] private RectTransform rightContentColumn;

		[SerializeField] private CanvasGroup blackout;
		[SerializeField] private CanvasGroup hintItem;

		[SerializeField] private LuckyWheelHandAnimation handAnimation;

		/// <summary>
		/// Number of items created under the left column. The same number, halved, is the centre
		/// index used to turn an item index into a wheel position.
		/// </summary>
		[SerializeField] private int maxItemsInLeftColumn = 8;

		/// <summary>
		/// Both values are scaled by the spin speed factor (0.5 to 2) in TwistLuckyWheel, giving
		/// the main tween's duration and its count of whole laps.
		/// </summary>
		[SerializeField] private float averageTimeAnimation = 10f;
		[SerializeField] private float averageNumberOfLaps = 10f;

		/// <summary>
		/// Scales drag deviation into wheel fractions, e.g. a deviation of 500 moves the wheel 0.05
		/// of a lap.
		/// </summary>
		private const float dragSlowdownCoefficient = 0.0001f;
		/// <summary>
		/// Releases slower than this snap back; faster ones start a spin. Speeds above
		/// maxScrollSpeed are clamped before being turned into a factor.
		/// </summary>
		private const float minScrollSpeed = 1000f;
		private const float maxScrollSpeed = 4000f;
		/// <summary>
		/// Largest random landing offset from an item's centre, as a share of one item's height.
		/// </summary>
		private const float itemMaxCenterOffset = 0.35f;

		/// <summary>
		/// Every item in creation order; index i shows outcome i % outcomes.Count. Its count is the
		/// number of slots in one lap.
		/// </summary>
		private List<LuckyWheelItemController> itemsControllers = new List<LuckyWheelItemController>();
		/// <summary>
		/// Current top-to-bottom order of each column. UpdateItemsPosition rotates items between
		/// the two lists as the wheel turns.
		/// </summary>
		private LinkedList<LuckyWheelItemController> itemsInLeftColumn = new LinkedList<LuckyWheelItemController>();
		private LinkedList<LuckyWheelItemController> itemsInRightColumn = new LinkedList<LuckyWheelItemController>();

		/// <summary>
		/// Height of one full lap, i.e. itemHeight times the number of items; position 1.0 maps to
		/// this height.
		/// </summary>
		private float itemsTotalHeight;
		private float itemHeight;
		/// <summary>
		/// Controller for the first copy of the chosen outcome, set in PutDownRoot, emptied in
		/// FinishTwist and cleared in RaiseRoot.
		/// </summary>
		private LuckyWheelItemController currentItemController;

		private float leftColumnStartY;
		private float rightColumnStartY;

		/// <summary>
		/// Item index the columns are currently rotated to, kept equal to the index computed from
		/// the last position passed to UpdateItemsPosition.
		/// </summary>
		private int currentIndexItem;
		/// <summary>
		/// Resting wheel position in laps (only its fraction matters). The second field holds the
		/// live, unwrapped position while the player drags in the Wait state.
		/// </summary>
		private float currentPosition;
		private float currentPositionWithDeviation;
		/// <summary>
		/// Total number of items created, not the number of distinct outcomes.
		/// </summary>
		private int numberOfOutcomes;

		private WheelState wheelState;

		private TorroLor.Resolutor.Atlas atlas;

		private LuckyWheelManager luckyWheelManager;
		private MessagingManager messagingManager;
		private IGamingManager gamingManager;
		private GlobalDiscreteTimer globalDiscreteTimer;

		private LuckyWheelViewModelContainer luckyWheelOutcomesContainer;
		private ResourceIconContainer resourceIconContainer;

		private INavigationBar navigationBar;

		private SoundManager soundManager;
		private DiContainer container;

		/// <summary>
		/// Gives access to the explicitly implemented NavigationBar property from inside the class.
		/// </summary>
		private INavigationBarHandler Handler => this;

		private CompositeDisposable subscription = new CompositeDisposable();

		public override ScreenType Type => ScreenType.LuckyWheel;
		public override bool IsHeavyScreen => true;
		/// <summary>
		/// Setting the bar stores it and makes it visible right away; UpdateNavigationBar does
		/// nothing until a bar has been assigned.
		/// </summary>
		INavigationBar INavigationBarHandler.NavigationBar
		{
			get => navigationBar;
			set
			{
				navigationBar = value;
				UpdateNavigationBar(true);
			}
		}
		NavigationBarType INavigationBarHandler.NavBarType => NavigationBarType.Close;
		bool INavigationBarHandler.HoldEnabled => false;

		/// <summary>
		/// The wheel manager is read from the gaming manager's state once, at injection time, and
		/// is not refreshed afterwards.
		/// </summary>
		[Inject]
		private void Inject(MessagingManager messagingManager,
			IGamingManager gamingManager,
			LuckyWheelViewModelContainer luckyWheelOutcomesContainer,
			GlobalDiscreteTimer globalDiscreteTimer,
			ResourceIconContainer resourceIconContainer,
			SoundManager soundManager,
			DiContainer container)
		{
			this.luckyWheelOutcomesContainer = luckyWheelOutcomesContainer;
			this.luckyWheelManager = gamingManager.State.LuckyWheelManager;
			this.messagingManager = messagingManager;
			this.gamingManager = gamingManager;
			this.globalDiscreteTimer = globalDiscreteTimer;
			this.resourceIconContainer = resourceIconContainer;
			this.soundManager = soundManager;
			this.container = container;
		}

		protected override void Awake()
		{
			base.Awake();
			// Wheel icons for non-resource rewards are looked up in this atlas in ShowReward.
			atlas = TorroLor.GameCore.Graphic.UICache.Instance.TakeAtlas("game");
		}

		protected override void Start()
		{
			base.Start();
			// Outcomes are filtered before the buttons are set up and before CreateItems builds
			// the strip from them. OnDestroy resets them again.
			luckyWheelManager.FilterOutcomes();

			wheelState = WheelState.Rest;
			// UpdateScreen can close the screen here if the manager reports the last outcome,
			// before any items are created.
			UpdateScreen();
			CreateItems();

			adsButton.OnClickAsObservable().Subscribe(OnAdsButtonClick).AddTo(subscription);
			hardCurrencyButton.OnClickAsObservable().Subscribe(OnHardCurrencyButtonClick).AddTo(subscription);
			hardCurrencyButtonCenter.OnClickAsObservable().Subscribe(OnHardCurrencyButtonClick).AddTo(subscription);

			luckyWheelManager.OnWheelReady.Subscribe(UpdateScreen).AddTo(subscription);
			globalDiscreteTimer.OnSecondPassed.Subscribe(OnTimerTick).AddTo(subscription);
			messagingManager.OnClose.Subscribe(OnCloseMessage).AddTo(subscription);

			// Each column carries its own event trigger, and both feed the same drag handlers.
			var rightColumnEventTrigger = leftContentColumn.GetComponent<LuckyWheelEventTrigger>();
			rightColumnEventTrigger.OnUp.Subscribe(OnPointerUp).AddTo(subscription);
			rightColumnEventTrigger.OnDeviation.Subscribe(OnDrag).AddTo(subscription);
			rightColumnEventTrigger.OnDown.Subscribe(OnPointerDown).AddTo(subscription);

			var leftColumnEventTrigger = rightContentColumn.GetComponent<LuckyWheelEventTrigger>();
			// Set on the right column's trigger; that column scrolls opposite to the left one in
			// UpdateItemsPosition.
			leftColumnEventTrigger.reversed = true;
			leftColumnEventTrigger.OnUp.Subscribe(OnPointerUp).AddTo(subscription);
			leftColumnEventTrigger.OnDeviation.Subscribe(OnDrag).AddTo(subscription);
			leftColumnEventTrigger.OnDown.Subscribe(OnPointerDown).AddTo(subscription);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			RxUtils.SafeUnsubscribe(ref subscription);
			LeanTween.cancel(gameObject);
			// Cancels any running wheel tweens so no callback touches the screen after
			// destruction, then resets the filtered outcomes.
			luckyWheelManager.ResetOutcomes();
		}

		public override void Show()
		{
			base.Show();
			Showed();
		}

		public override void Hide(bool remove)
		{
			base.Hide(remove);
			Hided();
		}

		public void ShowChestRewardScreen(IChest chest)
		{
			screenSystem.ShowChestReward(chest, QueueType.Extra, OnCloseReward);
		}

		/// <summary>
		/// While the wheel is anywhere but at rest, the back press is consumed without reaching the
		/// base handling, so the screen cannot be left mid-spin or mid-reward.
		/// </summary>
		protected override bool HandleBackPress()
		{
			switch (wheelState)
			{
				case WheelState.Rest:
					return base.HandleBackPress();
				default:
					return true;
			}
		}

		void INavigationBarHandler.NavigationBarCloseRequest()
		{
			CloseCurrentScreen();
		}

		private void OnAdsButtonClick(Unit unit)
		{
			// The manager calls PutDownRoot once the spin has been granted; the screen itself does
			// not change state until then.
			luckyWheelManager.SpinForAdvertise(PutDownRoot, null);
		}

		private void OnHardCurrencyButtonClick(Unit unit)
		{
			luckyWheelManager.SpinForHardCurrency(PutDownRoot, null);
		}

		/// <summary>
		/// Runs every second. It only refreshes the countdown label while the ad spin is
		/// unavailable, and it clamps negative remaining time to zero.
		/// </summary>
		private void OnTimerTick(Null @null)
		{
			if (adsButton.Pressable)
			{
				return;
			}

			var time = Mathf.Max(0, luckyWheelManager.State.timeToAdvertiseSpin);
			adsButton.Label = TimeUtils.SecondsToHHMMSS(time);
		}

		/// <summary>
		/// Chest rewards are applied at once and shown on the chest screen, whose close calls
		/// OnCloseReward. Teleports finish the twist first and then apply the teleport with a zero
		/// currency amount. Every other type is shown as a message; the reward is applied when the
		/// messaging manager reports a close.
		/// </summary>
		private void ShowReward()
		{
			var currentOutcome = luckyWheelManager.State.CurrentOutcome;

			switch (currentOutcome.Reward.Type)
			{
				case TypeReward.Chest:
					gamingManager.ApplyLuckyWheelReward(currentOutcome.Reward, ShowChestRewardScreen);
					break;
				case TypeReward.Teleport:
					OnCloseReward();
					var reward = luckyWheelManager.State.CurrentOutcome.Reward;
					gamingManager.ApplyTeleport(new TeleportData(reward.TeleportTime, CurrencyAmount.zero, reward.TeleportRewardCount, reward.TeleportRewardBetweenTime));
					break;
				default:
					var resourceLuckyWheel = luckyWheelOutcomesContainer.GetByType(currentOutcome.Reward.Type);

					Sprite icon = null;

					// Non-resource rewards use the big icon from the wheel view-model. Resource
					// rewards use a random UI sprite of the last non-empty resource in the pack,
					// or no icon if none is registered.
					if (currentOutcome.Reward.Type != TypeReward.Resource)
					{
						icon = atlas[resourceLuckyWheel.BigIcon];
					}
					else
					{
						var list = currentOutcome.Reward.ResourcePack.NotEmptyResources;
						var lastResource = (list.Count > 0) ? list[list.Count - 1] : null;
						if (resourceIconContainer.TryGetResourceIcons(lastResource.Id,
							out ResourceIconContainer.ResourceIcons ri))
						{
							if (atlas != null)
							{
								icon = ri.GetRandomInUiSprite();
							}
						}
						else
						{
							icon = null;
						}
					}

					var message = new Message(
						MessageType.Neutral,
						GetRewardDesc(),
						I2.Loc.ScriptLocalization.Get("TAKE"),
						icon
					);

					messagingManager.AddMessage(message);
					break;
			}
		}

		/// <summary>
		/// Fills each reward type's localized description template with its value. Teleport yields
		/// a placeholder text because teleports never show a message, and types without a case
		/// yield an empty string.
		/// </summary>
		private string GetRewardDesc()
		{
			var reward = luckyWheelManager.State.CurrentOutcome.Reward;

			var result = string.Empty;

			var resourceLuckyWheel = luckyWheelOutcomesContainer.GetByType(reward.Type);

			switch (reward.Type)
			{
				case TypeReward.Effect:
					var stringTime = LocalizationUtils.Instance.GetTimeString(reward.EffectTime);
					result = LocalizationUtils.Instance.GetStringWithValue(resourceLuckyWheel.Description, stringTime);
					break;
				case TypeReward.HardCurrency:
					result = LocalizationUtils.Instance.GetStringWithValue(resourceLuckyWheel.Description, reward.HardCurrency.ToPrettyString());
					break;
				case TypeReward.Keys:
					// The key count is first formatted as a plural phrase and then inserted into
					// the description.
					var strKeys = LocalizationUtils.Instance.GetStringWithValue("PLURAL_KEYS", reward.Keys.ToString(), "0");
					result = LocalizationUtils.Instance.GetStringWithValue(resourceLuckyWheel.Description, strKeys);
					break;
				case TypeReward.Resource:
					var list = reward.ResourcePack.NotEmptyResources;
					var last = (list.Count > 0) ? list[list.Count - 1] : null;
					var str = last.CaptionKey;

					result = LocalizationUtils.Instance.GetLuckyWheelResourceDesc(resourceLuckyWheel.Description,
						reward.ResourcePack.TotalAmount.ToPrettyString(), str);
					break;
				case TypeReward.Sale:
					// Shows the sale multiplier's excess over one as a percentage, e.g. a power of
					// 2 gives 100.
					var salePower = (reward.SalePower - 1) / (2 - 1) * 100;
					result = LocalizationUtils.Instance.GetStringWithValue(resourceLuckyWheel.Description, salePower.ToString());
					break;
				case TypeReward.SoftPPS:
					var currency = reward.SoftCurrency;
					result = LocalizationUtils.Instance.GetStringWithValue(resourceLuckyWheel.Description, currency.ToPrettyString());
					break;
				case TypeReward.Teleport:
					result = "<none>";
					break;
			}

			return result;
		}

		private void OnCloseMessage(Null @null = null)
		{
			// Applies the reward before leaving the Message state, so the reward is granted when
			// its message closes.
			gamingManager.ApplyLuckyWheelReward(luckyWheelManager.State.CurrentOutcome.Reward);
			OnCloseReward();
		}

		/// <summary>
		/// Moves to EndTwist; UpdateScreen sees that state and raises the wheel back to rest.
		/// </summary>
		private void OnCloseReward()
		{
			wheelState = WheelState.EndTwist;
			ShowHintItem();
			UpdateScreen();
		}

		/// <summary>
		/// Touch input is only handled in Wait, i.e. after PutDownRoot's move has finished and
		/// before a spin starts.
		/// </summary>
		private void OnPointerDown(Null @null)
		{
			if (wheelState != WheelState.Wait)
			{
				return;
			}

			HideHintItem();
			handAnimation.StopAnimation();
		}

		private void OnDrag(float deviation)
		{
			if (wheelState != WheelState.Wait)
			{
				return;
			}

			// The position is always the rest position plus the scaled deviation, so
			// currentPosition itself does not change while dragging; UpdateItemsPosition records
			// the live value.
			UpdateItemsPosition(currentPosition + deviation * dragSlowdownCoefficient);
		}

		private void OnPointerUp(float speed)
		{
			if (wheelState != WheelState.Wait)
			{
				return;
			}
			
			var currentOutcome = luckyWheelManager.State.CurrentOutcome;

			// A slow release springs the wheel back from the dragged position to the rest position
			// over 0.5 s and shows the hints again. The state stays Wait, so the player can try
			// again.
			if (Mathf.Abs(speed) < minScrollSpeed)
			{
				handAnimation.StartAnimation();
				ShowHintItem();
				LeanTween.value(gameObject, currentPositionWithDeviation, currentPosition, 0.5f)
					.setOnUpdate(UpdateItemsPosition)
					.setEaseOutBack();
			}
			else
			{
				handAnimation.StopAnimation();
				HideHintItem();
				// Cancels the snap-back tween, if one is running, so it cannot fight the spin. The
				// spin then starts from where the drag left the wheel.
				LeanTween.cancel(gameObject);
				wheelState = WheelState.Twist;
				currentPosition = currentPositionWithDeviation;
				TwistLuckyWheel(speed);
			}
		}

		/// <summary>
		/// Any running fade on the hint is cancelled first, so an earlier opposite fade cannot
		/// override this one.
		/// </summary>
		private void ShowHintItem()
		{
			LeanTween.cancel(hintItem.gameObject);
			LeanTween.alphaCanvas(hintItem, 1f, 0.2f);
		}

		private void HideHintItem()
		{
			LeanTween.cancel(hintItem.gameObject);
			LeanTween.alphaCanvas(hintItem, 0f, 0.2f);
		}

		/// <summary>
		/// Возвращает позицию
		/// </summary>
		/// <returns>позицию необходимого итема в постоянном барабане в процентах</returns>
		private float GetPositionOfRequiredItem()
		{
			// Converts the chosen outcome's index into a wheel fraction using its first copy, e.g.
			// index 3 with 8 left items and 18 items gives (3 + 2 − 4) / 18 ≈ 0.056.
			var currentOutcome = luckyWheelManager.State.CurrentOutcome;

			const float processCenter = 2;

			var snaplessCenter = maxItemsInLeftColumn / 2f;

			var positionFirstPart = luckyWheelManager.State.Outcomes.IndexOf(currentOutcome) - 0;

			var position = (positionFirstPart + processCenter - snaplessCenter) / itemsControllers.Count;

			return position;
		}

		/// <summary>
		/// Collects the chosen index plus the run of empty items just before it, stepping against
		/// the spin direction with wraparound over the whole strip. It then picks one of them at
		/// random and converts it with the same formula as GetPositionOfRequiredItem. The main
		/// tween can therefore stop on an empty slot before the real outcome.
		/// </summary>
		private float GetPositionRandomItem(int route)
		{
			var currentIndex = luckyWheelManager.State.Outcomes.IndexOf(luckyWheelManager.State.CurrentOutcome);

			var indexes = new List<int> {currentIndex};

			var previousIndex = currentIndex - route;

			if (previousIndex == -1)
			{
				previousIndex = itemsControllers.Count - 1;
			}

			if (previousIndex == itemsControllers.Count)
			{
				previousIndex = 0;
			}
			
			while (itemsControllers[previousIndex].IsEmpty)
			{
				indexes.Add(previousIndex);
				previousIndex = previousIndex - route;
				
				if (previousIndex == -1)
				{
					previousIndex = itemsControllers.Count - 1;
				}

				if (previousIndex == itemsControllers.Count)
				{
					previousIndex = 0;
				}
			}

			var constCenter = maxItemsInLeftColumn / 2f;

			var index = indexes[UnityEngine.Random.Range(0, indexes.Count)];

			var prePosition = index - constCenter + 2;
			var position = prePosition / itemsControllers.Count;

			return position;
		}

		/// <summary>
		/// A non-positive speed spins backwards (direction −1). A zero speed also gets a random
		/// strength between 1500 and 2500.
		/// </summary>
		private void TwistLuckyWheel(float startSpeed = 0f)
		{
			var added = startSpeed <= 0 ? -1 : 1;
			startSpeed = Mathf.Abs(startSpeed);
			var positionRequiredOutcome = GetPositionOfRequiredItem();
			var positionRandomOutcome = GetPositionRandomItem(added);

			if (startSpeed == 0f)
			{
				startSpeed = UnityEngine.Random.Range(1500f, 2500f);
			}

			// Turns the speed into a factor, e.g. 3000 gives 1.5, which with the default fields
			// means 15 whole laps in 15 seconds.
			startSpeed = Mathf.Min(startSpeed, maxScrollSpeed) / 2000f;

			// A random offset of up to 35% of one item's height either way, so the wheel does not
			// always stop dead centre.
			var randomInItemOffset = UnityEngine.Random.Range(itemMaxCenterOffset / itemsControllers.Count,
				-itemMaxCenterOffset / itemsControllers.Count);

			// Whole laps are truncated to an integer and signed by direction, so the main tween
			// ends on the random item's slot plus the offset.
			var highEnd = positionRandomOutcome + ((int) (averageNumberOfLaps * startSpeed * added)) + randomInItemOffset;

			var turnTime = averageTimeAnimation * startSpeed;

			// The remaining distance to the real outcome. The loops shift it by whole laps until
			// its sign matches the spin direction, so the follow-up tween keeps turning the same
			// way.
			var diff = positionRequiredOutcome - positionRandomOutcome - randomInItemOffset;

			while (added == 1 && diff < 0)
			{
				diff++;
			}

			while (added == -1 && diff > 0)
			{
				diff--;
			}

			var sequence = LeanTween.sequence(true);
			// This tween captures currentPosition as its start now, before the field is
			// overwritten with the landing position below.
			sequence.append(LeanTween
				.value(gameObject, currentPosition, highEnd, turnTime)
				.setOnUpdate(x =>
				{
					UpdateItemsPosition(x);
				})
				.setEaseOutCubic());

			// Looping particles run for as long as the main turn lasts.
			foreach (var particleSystem in particles)
			{
				var main = particleSystem.main;
				main.duration = turnTime;
				particleSystem.Play();
			}

			foreach (var particleSystem in startParticles)
			{
				particleSystem.Play();
			}

			// When the wheel stopped on an empty slot, it pauses for 1 s and then creeps by diff
			// onto the real outcome; highEnd + diff equals the required position plus whole laps.
			// Otherwise it pauses for 0.5 s and removes the random offset to centre the item.
			if (positionRequiredOutcome != positionRandomOutcome)
			{
				var time = 1f + Mathf.Abs(positionRequiredOutcome - positionRandomOutcome + diff);

				sequence.append(1f);
				sequence.append(LeanTween
					.value(gameObject, highEnd, highEnd + diff, time)
					.setOnUpdate(x =>
					{
						UpdateItemsPosition(x);
					})
					.setEaseInOutQuad());
			}
			else
			{
				var time = 1f + (itemMaxCenterOffset / itemsControllers.Count - Mathf.Abs(randomInItemOffset));

				sequence.append(0.5f);
				sequence.append(LeanTween
					.value(gameObject, highEnd, highEnd - randomInItemOffset, time)
					.setOnUpdate(x =>
					{
						UpdateItemsPosition(x);
					})
					.setEaseInOutQuad());
			}

			// Stores the landing spot as the new rest position, reduced to a fraction of a lap.
			// Only the fraction matters, because UpdateItemsPosition wraps every position modulo
			// 1.
			currentPosition = positionRequiredOutcome;

			if (positionRequiredOutcome == positionRandomOutcome)
			{
				currentPosition += randomInItemOffset;
			}

			currentPositionWithDeviation = currentPosition;
			// Runs after every tween in the sequence, so the reward appears only once the wheel
			// has stopped.
			sequence.append(FinishTwist);
		}

		private void FinishTwist()
		{
			wheelState = WheelState.Message;
			// Empties the first copy of the outcome, which GetPositionRandomItem may later choose
			// as a stopping slot.
			currentItemController.MakeEmpty();
			ShowReward();
		}

		/// <summary>
		/// Wraps the position into [0, 1) (e.g. −0.2 becomes 0.8) and turns it into a height along
		/// one lap. Whole items of that height become item moves between the columns; the remainder
		/// shifts the left column up and the right column down.
		/// </summary>
		private void UpdateItemsPosition(float positionPercent)
		{
			if (wheelState == WheelState.Wait)
			{
				currentPositionWithDeviation = positionPercent;
			}

			positionPercent %= 1;

			if (positionPercent < 0)
			{
				positionPercent += 1;
			}

			var height = itemsTotalHeight * positionPercent;
			var index = (int) (height / itemHeight);

			leftContentColumn.anchoredPosition =
				new Vector2(leftContentColumn.anchoredPosition.x, leftColumnStartY + height % itemHeight);

			rightContentColumn.anchoredPosition =
				new Vector2(rightContentColumn.anchoredPosition.x, rightColumnStartY - height % itemHeight);

			// Picks the shorter way round the loop, e.g. with 16 items, going from index 2 to 4
			// takes 2 steps forward rather than 14 back. Each step plays one click.
			var distForward = index - currentIndexItem;
			distForward = distForward < 0 ? distForward + itemsControllers.Count : distForward;
			var distBackward = currentIndexItem - index;
			distBackward = distBackward < 0 ? distBackward + itemsControllers.Count : distBackward;

			if (distForward < distBackward)
			{
				while (currentIndexItem != index)
				{
					soundManager.Play(TypesOfSound.LuckyWheelClick);

					// A forward step moves the left column's top item to the top of the right
					// column and the right column's bottom item to the bottom of the left column.
					// Both the linked lists and the sibling order are updated, so the two stay in
					// step.
					var fromLeft = itemsInLeftColumn.First.Value;
					var fromRight = itemsInRightColumn.Last.Value;

					itemsInRightColumn.AddFirst(fromLeft);
					itemsInLeftColumn.Remove(fromLeft);

					itemsInLeftColumn.AddLast(fromRight);
					itemsInRightColumn.Remove(fromRight);

					fromLeft.transform.SetParent(rightContentColumn);
					fromLeft.transform.SetAsFirstSibling();

					fromRight.transform.SetParent(leftContentColumn);
					fromRight.transform.SetAsLastSibling();

					currentIndexItem++;
					if (currentIndexItem == itemsControllers.Count)
					{
						currentIndexItem = 0;
					}
				}
			}
			else
			{
				while (currentIndexItem != index)
				{
					soundManager.Play(TypesOfSound.LuckyWheelClick);

					var fromLeft = itemsInLeftColumn.Last.Value;
					var fromRight = itemsInRightColumn.First.Value;

					itemsInRightColumn.AddLast(fromLeft);
					itemsInLeftColumn.Remove(fromLeft);

					itemsInLeftColumn.AddFirst(fromRight);
					itemsInRightColumn.Remove(fromRight);

					fromLeft.transform.SetParent(rightContentColumn);
					fromLeft.transform.SetAsLastSibling();

					fromRight.transform.SetParent(leftContentColumn);
					fromRight.transform.SetAsFirstSibling();

					currentIndexItem--;
					if (currentIndexItem == -1)
					{
						currentIndexItem = itemsControllers.Count - 1;
					}
				}
			}

			currentIndexItem = index;
		}

		/// <summary>
		/// Finds the first controller showing the chosen outcome. If none matches, nothing changes
		/// and the wheel stays at rest.
		/// </summary>
		private void PutDownRoot()
		{
			for (int i = 0; i < itemsControllers.Count; i++)
			{
				if (itemsControllers[i].Outcome.Id == luckyWheelManager.State.CurrentOutcome.Id)
				{
					currentItemController = itemsControllers[i];
					break;
				}
			}

			if (currentItemController == null)
			{
				return;
			}

			UpdateNavigationBar(false);

			var sequence = LeanTween.sequence(true);
			sequence.append(LeanTween.alphaCanvas(buttonsGroup, 0f, 0.2f));
			sequence.append(() =>
			{
				buttonsGroup.gameObject.SetActive(false);
				helpTwistText.gameObject.SetActive(true);
			});
			handAnimation.StartAnimation();
			LeanTween.alphaCanvas(blackout, 0f, 0.2f);
			sequence.append(LeanTween.alphaCanvas(helpTwistText, 1f, 0.2f));
			// Input is accepted only once this move finishes and the state becomes Wait.
			LeanTween
				.moveAnchored(root, root.anchoredPosition + new Vector2(0, -activeOffset), 0.5f)
				.setEaseOutBack()
				.setOnComplete(() => { wheelState = WheelState.Wait; }); 
		}
		
		private void RaiseRoot()
		{
			currentItemController = null;
			UpdateNavigationBar(true);
			buttonsGroup.gameObject.SetActive(true);
			// Once any outcome is disabled, only the centred hard-currency button is offered.
			if (luckyWheelManager.State.GetDisabledOutcomesCount() > 0)
			{
				adsButton.gameObject.SetActive(false);
				hardCurrencyButton.gameObject.SetActive(false);
				hardCurrencyButtonCenter.gameObject.SetActive(true);
			}
			
			var sequence = LeanTween.sequence(true);
			sequence.append(LeanTween.alphaCanvas(helpTwistText, 0f, 0.2f));
			sequence.append(() =>
			{
				helpTwistText.gameObject.SetActive(false);
			});
			sequence.append(LeanTween.alphaCanvas(buttonsGroup, 1f, 0.2f));
			LeanTween.alphaCanvas(blackout, 1f, 0.2f);
			LeanTween
				.moveAnchored(root, root.anchoredPosition + new Vector2(0, activeOffset), 0.5f)
				.setEaseOutBack()
				.setOnComplete(() => { wheelState = WheelState.Rest; });
		}

		/// <summary>
		/// Closes the screen when the manager reports the last outcome. In EndTwist it raises the
		/// wheel instead of laying out the buttons. Ads are offered only at rest while no outcome
		/// is disabled.
		/// </summary>
		private void UpdateScreen(Null @null = null)
		{
			if (luckyWheelManager.State.IsLastOutcome)
			{
				CloseCurrentScreen();
				return;
			}

			hardCurrencyButton.Amount = luckyWheelManager.State.GetSpinPrice();
			hardCurrencyButtonCenter.Amount = luckyWheelManager.State.GetSpinPrice();
			
			
			if (wheelState == WheelState.EndTwist)
			{
				RaiseRoot();
				return;
			}

			if (luckyWheelManager.State.GetDisabledOutcomesCount() == 0 && wheelState == WheelState.Rest)
			{
				if (luckyWheelManager.State.IsAdvertisementSpinReady)
				{
					adsButton.Pressable = true;
					adsButtonLocalize.SetTerm("TWIST");
				}
				else
				{
					adsButton.Pressable = false;
					adsButton.Label = TimeUtils.SecondsToHHMMSS(luckyWheelManager.State.timeToAdvertiseSpin);
				}

				hardCurrencyButton.gameObject.SetActive(true);
				hardCurrencyButtonCenter.gameObject.SetActive(false);
			}
			else
			{
				adsButton.gameObject.SetActive(false);
				hardCurrencyButton.gameObject.SetActive(false);
				hardCurrencyButtonCenter.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Builds enough items for both columns: the outcome count times the smallest multiple that
		/// reaches twice the left column, e.g. 8 left items and 6 outcomes give 3 × 6 = 18. The
		/// first items fill the left column in order; the rest are pushed to the top of the right
		/// column, so that column runs in reverse.
		/// </summary>
		private void CreateItems()
		{
			luckyWheelManager.CreateRewards(gamingManager);
			var outcomes = luckyWheelManager.State.Outcomes;
			// Item height comes from the prefab and column start heights come from the layout;
			// UpdateItemsPosition offsets from both.
			itemHeight = luckyWheelItemPrefab.GetComponent<RectTransform>().sizeDelta.y;

			leftColumnStartY = leftContentColumn.anchoredPosition.y;
			rightColumnStartY = rightContentColumn.anchoredPosition.y;

			numberOfOutcomes = Mathf.CeilToInt((maxItemsInLeftColumn * 2) / (float) outcomes.Count) * outcomes.Count;

			itemsTotalHeight = itemHeight * numberOfOutcomes;
			for (var i = 0; i < numberOfOutcomes; i++)
			{
				// Repeated copies of one outcome share the Clones list of the first controller
				// made for it. The last argument shows the divider on the copies of the first outcome,
				// where each round of outcomes starts.
				var outcome = outcomes[i % outcomes.Count];
				var parent = i < maxItemsInLeftColumn
					? leftContentColumn.transform
					: rightContentColumn.transform;

				var item = container.InstantiatePrefabForComponent<LuckyWheelItemController>(luckyWheelItemPrefab, parent);

				List<LuckyWheelItemController> clones = null;
				foreach (var controller in itemsControllers)
				{
					if (controller.Outcome != outcome)
						continue;
					
					clones = controller.Clones;
					break;
				}
				
				item.SetParams(outcome, 
					luckyWheelOutcomesContainer, 
					resourceIconContainer,
					clones, 
					i % outcomes.Count == 0);
				itemsControllers.Add(item);

				if (i < maxItemsInLeftColumn)
				{
					itemsInLeftColumn.AddLast(item);
				}
				else
				{
					itemsInRightColumn.AddFirst(item);
					item.transform.SetSiblingIndex(0);
				}
			}


			// The strip starts at position 0 with no items rotated, matching the layout just
			// built.
			currentIndexItem = 0;
			currentPosition = 0;
		}

		private void UpdateNavigationBar(bool value)
		{
			if (Handler.NavigationBar != null)
			{
				Handler.NavigationBar.Visible = value;
			}
		}

		/// <summary>
		/// Cycle: Rest until a spin is granted, Wait while lowered for the flick, Twist while
		/// tweening, Message while the reward is shown, EndTwist until RaiseRoot returns to Rest.
		/// </summary>
		private enum WheelState
		{
			Rest,
			Wait,
			Twist,
			Message,
			EndTwist
		}
	}
}
