/*
 * Base class for an oxygen button. Its fill image tracks an amount that the subclass supplies
 * through GetReserverAmount, and its clicks go to the subclass's OnClick. A subclass must call
 * Init before Start runs, because Start subscribes to the timer tick and the pumping event and
 * then snaps the image to the current amount. Each event recomputes the target. Small gaps are
 * closed at once; larger ones enable Update, which eases the image toward the target.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using UniRx;

using DrasaRa.Bathyscapher.Model.Gaming;


namespace DrasaRa.Bathyscapher.Presentation.Game.UI
{
	public abstract class OxygenButtonController : MonoBehaviour
	{
		[Tooltip("Процент заполнености воздуха")]
		[SerializeField] private Image fillImage = null;
		[Tooltip("Кнопка, которая отвечает за заполнение")]
		[SerializeField] private Button button = null;

		[Header("Настройки заполнения")]
		[SerializeField] private float minDeltaAmount = 0.005f;
		[SerializeField] private float fillLerpCoefficient = 0.05f;

		private GlobalDiscreteTimer globalTimer = null;
		private OxygenStorage storage = null;
		private float targetFillAmount = 0.0f;

		protected OxygenStorage Storage => storage;
		protected Button Button => button;

		private CompositeDisposable subscription = new CompositeDisposable();

		protected abstract float GetReserverAmount();
		protected abstract void OnClick(Unit unit);

		protected void Init(GlobalDiscreteTimer globalTimer, IGamingManager game)
		{
			this.globalTimer = globalTimer;
			storage = game.State.BathyscapheModule.OxygenStorage;
		}

		private void Awake()
		{
			if (button != null)
			{
				button.OnClickAsObservable().Subscribe(OnClick).AddTo(subscription);
			}
		}

		protected virtual void Start()
		{
			globalTimer.OnSecondPassed.Subscribe(OnSecondPassed).AddTo(subscription);
			storage.OnPumping.Subscribe(OnOxygenPump).AddTo(subscription);
			UpdateFillRate(true);
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref subscription);
		}

		private void Update()
		{
			// The target has been reached, so the component disables itself until UpdateFillRate
			// finds a gap wider than minDeltaAmount.
			if (fillImage.fillAmount == targetFillAmount)
			{
				enabled = false;
				return;
			}

			if (CheckAmountForDelta())
			{
				fillImage.fillAmount = targetFillAmount;
			}
			else
			{
				// The easing depends on frame rate. With a coefficient of 0.05, fill 0.2 and
				// target 0.6, the next frame gives 0.22. The snap above ends the easing once the
				// gap is 0.005 or less.
				fillImage.fillAmount = Mathf.Lerp(fillImage.fillAmount, targetFillAmount, fillLerpCoefficient);
			}
		}

		private void UpdateFillRate(bool force = false)
		{
			float amount = GetReserverAmount();
			// A forced refresh, as Start uses, sets the image and the target together without
			// animating.
			if (force)
			{
				targetFillAmount = amount;
				fillImage.fillAmount = amount;
			}
			else if (targetFillAmount != amount)
			{
				targetFillAmount = amount;
				if (CheckAmountForDelta())
				{
					fillImage.fillAmount = targetFillAmount;
				}
				else
				{
					enabled = true;
				}
			}
		}

		private bool CheckAmountForDelta()
		{
			float delta = Mathf.Abs(fillImage.fillAmount - targetFillAmount);
			return delta <= minDeltaAmount;
		}

		private void OnSecondPassed(global::TorroLor.Null @null)
		{
			UpdateFillRate();
		}

		private void OnOxygenPump(float value)
		{
			UpdateFillRate();
		}
	}
}
