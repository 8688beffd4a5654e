/*
 * Shows a one-off summary of offline progress: oxygen time, miles passed, resources collected and
 * storage fill time. Start makes the canvas transparent and calls CheckMessageShow after
 * checkDelay seconds. The summary appears only after the basic tutorial is completed and only when
 * the statistic has offline info. Each Prepare method toggles its own row and reports whether the
 * row has content. If any row does, the canvas fades in, holds, and fades out, while the Showed
 * flag drives the OnStatisticShowed and OnStatisticHided streams.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UniRx;
using TorroLor;
using System.Linq;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Common;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using Zenject;
using DrasaRa.Bathyscapher.Model.Tutorial;

namespace DrasaRa.Bathyscapher.Presentation.UI.OfflineStatistic
{
	[RequireComponent(typeof(CanvasGroup))]
	public class OfflineStatisticController : MonoBehaviour
	{
		[SerializeField]
		private GameObject oxygenRoot = null;
		[SerializeField]
		private Localize oxygenLocalize = null;
		[SerializeField]
		private LocalizationParamsManager oxygenL10nParams = null;
		[SerializeField]
		private GameObject milesRoot = null;
		[SerializeField]
		private Text milesText = null;
		[SerializeField]
		private GameObject resourceAmountRoot = null;
		[SerializeField]
		private Text resourceAmountText = null;
		[SerializeField]
		private GameObject storageFillRoot = null;
		[SerializeField]
		private Localize storageLocalize = null;
		[SerializeField]
		private LocalizationParamsManager storageL10nParams = null;
		

		public float checkDelay = 1.5f;
		public float showMessageTime = 6.0f;
		public BoolReactiveProperty showed = new BoolReactiveProperty();

		private CanvasGroup canvas;

		private IGamingManager gaming;
		private TutorialManager tutorialManager;


		public bool Showed
		{
			get => showed.Value;
			private set => showed.Value = value;
		}

		public IObservable<Null> OnStatisticShowed { get; private set; }
		public IObservable<Null> OnStatisticHided { get; private set; }


		private CanvasGroup Canvas
		{
			get => canvas ?? (canvas = GetComponent<CanvasGroup>());
		}

		[Inject]
		private void Inject(IGamingManager gaming, TutorialManager tutorialManager)
		{
			this.gaming = gaming;
			this.tutorialManager = tutorialManager;
		}

		private void Awake()
		{
			// These streams are built in Awake so that other components' Start can subscribe to
			// them. A reactive property replays its current value, so a subscription to
			// OnStatisticHided made while nothing is shown fires at once.
			OnStatisticShowed = showed.Where(v => v).Select(v => (Null)null);
			OnStatisticHided = showed.Where(v => !v).Select(v => (Null)null);
		}

		private void Start()
		{
			Canvas.alpha = 0.0f;
			LeanTween.delayedCall(gameObject, checkDelay, CheckMessageShow);
		}

		private void OnDestroy()
		{
			LeanTween.cancel(gameObject);
			showed.Dispose();
		}

		private void CheckMessageShow()
		{
			if (!tutorialManager.State.BasicTutorialCompleted)
			{
				return;
			}

			IOfflineStatistic statistic = gaming.State.OfflineStatistic;
			if (!statistic.HasOfflineInfo)
			{
				return;
			}
			// The statistic is marked as shown before the rows are counted, so it is marked even
			// when every row turns out empty.
			statistic.Showed();


			int count = 0;

			count += PrepareOxygen(statistic) ? 1 : 0;
			count += PrepareMiles(statistic) ? 1 : 0;
			count += PrepareResourceAmount(statistic) ? 1 : 0;
			count += PrepareResourceFill(statistic) ? 1 : 0;

			// No row has content, so the canvas stays transparent and Showed stays false.
			if (count == 0)
			{
				return;
			}
			Showed = true;
			// The total visible time is 0.2 + showMessageTime + 0.2 seconds, which is 6.4 with the
			// default. Showed turns false only after the fade-out ends.
			LTSeq sequence = LeanTween.sequence(true);
			sequence.append(LeanTween.alphaCanvas(Canvas, 1.0f, 0.2f));
			sequence.append(showMessageTime);
			sequence.append(LeanTween.alphaCanvas(Canvas, 0.0f, 0.2f));
			sequence.append(gameObject, () =>
			{
				Showed = false;
			});
		}


		private bool PrepareOxygen(IOfflineStatistic statistic)
		{
			// A zero or negative time hides the row. Otherwise SecondsToTimedMessage supplies the
			// localization key and the count placed in parameter 0, and the term is upper-cased.
			if (statistic.OxygenEndTime <= 0)
			{
				oxygenRoot.SetActive(false);
				return false;
			}

			oxygenRoot.SetActive(true);
			TimedMessage timedMessage = TimeUtils.SecondsToTimedMessage(statistic.OxygenEndTime, false);
			oxygenL10nParams.SetParameterValue("0", timedMessage.valueCount.ToString(), false);
			oxygenLocalize.PrimaryTermModifier = Localize.TermModification.ToUpper;
			oxygenLocalize.SetTerm(timedMessage.key);
			return true;
		}

		private bool PrepareMiles(IOfflineStatistic statistic)
		{
			if (statistic.MilesPassed <= 0)
			{
				milesRoot.SetActive(false);
				return false;
			}

			milesRoot.SetActive(true);
			milesText.text = statistic.MilesPassed.ToString();
			return true;
		}

		private bool PrepareResourceAmount(IOfflineStatistic statistic)
		{
			// Both the test and the displayed text use the floored amount.
			ResourceAmount res = statistic.ResourceCollected.Floor();
			if (res <= 0)
			{
				resourceAmountRoot.SetActive(false);
				return false;
			}

			resourceAmountRoot.SetActive(true);
			resourceAmountText.text = AmountUtils.ToPrettyString(res, false);
			return true;
		}

		private bool PrepareResourceFill(IOfflineStatistic statistic)
		{
			// This follows the same pattern as PrepareOxygen, but for the storage fill time.
			if (statistic.StorageFillTime <= 0)
			{
				storageFillRoot.SetActive(false);
				return false;
			}

			storageFillRoot.SetActive(true);
			TimedMessage timedMessage = TimeUtils.SecondsToTimedMessage(statistic.StorageFillTime, false);
			storageL10nParams.SetParameterValue("0", timedMessage.valueCount.ToString(), false);
			storageLocalize.PrimaryTermModifier = Localize.TermModification.ToUpper;
			storageLocalize.SetTerm(timedMessage.key);
			return true;
		}
	}
}
