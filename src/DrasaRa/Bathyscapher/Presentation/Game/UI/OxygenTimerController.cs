/*
 * Shows the oxygen reserve as hours, minutes and seconds. The text is refreshed each timer second,
 * on each pump and on each OnTakeLotOfAir event. Subscriptions exist only while TimerEnabled is
 * true. A change made before Start is only stored, and Start applies it through CheckSubscription.
 */
using UnityEngine;
using UnityEngine.UI;

using UniRx;

using Zenject;

using DrasaRa.Bathyscapher.Model.Gaming;

using DrasaRa.Common;
using I2.Loc;
using TorroLor;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI
{
	public class OxygenTimerController : MonoBehaviour
	{
		[SerializeField]
		private bool autoHide = false;

		[SerializeField]
		private Text text = null;
		[SerializeField]
		private LocalizationParamsManager textL10nParams = null;

		private GlobalDiscreteTimer timer = null;
		private OxygenStorage storage = null;
		private bool started = false;
		private CompositeDisposable subscription = null;

		private bool timerEnabled = true;


		public bool TimerEnabled
		{
			get => timerEnabled;
			set
			{
				if (timerEnabled == value)
				{
					return;
				}

				timerEnabled = value;
				if (!started)
				{
					return;
				}

				CheckSubscription();
			}
		}




		[Inject]
		private void Inject(GlobalDiscreteTimer timer, IGamingManager game)
		{
			this.timer = timer;
			storage = game.State.BathyscapheModule.OxygenStorage;
		}

		private void Start()
		{
			started = true;
			CheckSubscription();
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref subscription);
		}

		public void SetName()
		{
			// Writes the hour count derived from the storage's extendAirCapacity into localization
			// parameter 0.
			TimedMessage message = TimeUtils.SecondsToHourTimedMessage(storage.baseData.extendAirCapacity);
			textL10nParams.SetParameterValue("0", message.valueCount.ToString(), true);
		}

		private void CheckSubscription()
		{
			// Old subscriptions are always dropped first, so toggling never doubles the handlers.
			// When the timer is disabled, the text keeps whatever was last written.
			RxUtils.SafeUnsubscribe(ref subscription);
			if (!TimerEnabled)
			{
				return;
			}

			subscription = new CompositeDisposable();

			timer.OnSecondPassed.Subscribe(OnSecondPassed).AddTo(subscription);
			storage.OnPumping.Subscribe(OnPumping).AddTo(subscription);
			storage.OnTakeLotOfAir.Subscribe(_ => UpdateTimer()).AddTo(subscription);
			UpdateTimer();
		}

		public void ForceCheck()
		{
			UpdateTimer();
		}

		private void UpdateTimer()
		{
			float reserve = storage.Reserve;
			text.text = TimeUtils.SecondsToHHMMSS(reserve);

			if (autoHide)
			{
				// The subscriptions are not tied to the object's active state. A later tick or
				// pump while the object is inactive can therefore show it again once the reserve
				// is above zero.
				gameObject.SetActive(reserve > 0);
			}
		}


		private void OnSecondPassed(global::TorroLor.Null @null)
		{
			UpdateTimer();
		}

		private void OnPumping(float reserve)
		{
			UpdateTimer();
		}
	}
}
