/*
 * Draws two bars comparing a selected bathyscaphe with the installed one, sized relative to the
 * larger of the two values. Subclasses choose the values and which change event to watch. The base
 * class holds three subscriptions: one for the selected bathyscaphe, one for the installed one,
 * and one to the module's install events. Injection runs before Start, and Start subscribes to
 * installs and does the first rescale. Selections made earlier only swap subscriptions, because
 * the started flag suppresses redrawing until then.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Common;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public abstract class BaseStatistic : MonoBehaviour
	{
		[SerializeField] Image leftColumn;
		[SerializeField] Image rightColumn;

		/// <summary>
		/// This colour is used for any column whose colour a subclass does not override.
		/// </summary>
		[SerializeField] Color columnBaseColor = ColorUtils.FromHex(0xD8D8D866);

		/// <summary>
		/// This is the lower bound for each normalised bar height, so a zero or tiny value still
		/// leaves a visible stub.
		/// </summary>
		[SerializeField, Range(0, 1)] float minValue = 0.1f;

		float scaleFactor = 1;
		/// <summary>
		/// These are normalised left and right heights before ScaleFactor is applied, in the same
		/// order as columnTransforms.
		/// </summary>
		float[] scales = {1, 1};
		Transform[] columnTransforms;

		Bathyscaphe selectedBathyscaphe;

		public Bathyscaphe SelectedBathyscaphe
		{
			get { return selectedBathyscaphe; }
			set
			{
				if (selectedBathyscaphe == value)
				{
					return;
				}

				selectedBathyscaphe = value;
				OnBathyscapheSelected(selectedBathyscaphe);
			}
		}

		protected Bathyscaphe InstalledBathyscaphe => module.Bathyscaphe;

		BathyscapheModule module;
		bool started;
		IDisposable moduleSub;
		IDisposable selectedSub;
		IDisposable installedSub;

		public float ScaleFactor
		{
			get { return scaleFactor; }
			set
			{
				if (scaleFactor == value)
				{
					return;
				}

				scaleFactor = value;
				// ScaleFactor only multiplies the stored scales, so changing it redraws without
				// re-reading any values.
				UpdateView();
			}
		}

		protected virtual Color LeftColumnColor => columnBaseColor;
		protected virtual Color RightColumnColor => columnBaseColor;

		[Inject]
		void Inject(IGamingManager gaming)
		{
			module = gaming.State.BathyscapheModule;
		}

		void Awake()
		{
			leftColumn.color = LeftColumnColor;
			rightColumn.color = RightColumnColor;
			columnTransforms = new[] {leftColumn.transform, rightColumn.transform};
		}

		void Start()
		{
			moduleSub = module.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled);
			started = true;
			UpdateScale();
		}

		protected void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref moduleSub);
			RxUtils.SafeUnsubscribe(ref selectedSub);
			RxUtils.SafeUnsubscribe(ref installedSub);
		}

		protected void UpdateScale()
		{
			var columnValues = GetColumnValues();
			for (int i = 0, len = scales.Length; i < len; i++)
			{
				scales[i] = columnValues[i];
			}

			UpdateView();
		}

		void UpdateView()
		{
			for (int i = 0, len = columnTransforms.Length; i < len; i++)
			{
				columnTransforms[i].localScale = new Vector3(1, scales[i] * ScaleFactor, 1);
			}
		}

		/// <summary>
		/// Until both bathyscaphes are known, both values stay 0. For example, left 30 and right 60
		/// give max 60 and heights 0.5 and 1. Left 0 and right 0 fall back to max 1, giving 0 and
		/// 0, which are then raised to minValue (0.1).
		/// </summary>
		Vector2 GetColumnValues()
		{
			double left = 0;
			double right = 0;

			if (SelectedBathyscaphe != null && InstalledBathyscaphe != null)
			{
				left = GetLeftColumnValue();
				right = GetRightColumnValue();
			}

			double max = Math.Max(left, right);
			// This avoids dividing by zero when both values are zero.
			max = max != 0 ? max : 1;

			var values = new Vector2((float)(left / max), (float)(right / max));

			for (int i = 0; i < 2; i++)
			{
				values[i] = Math.Max(values[i], minValue);
			}

			return values;
		}

		protected abstract IDisposable SubscribeToBathyscaphe(Bathyscaphe bathyscaphe);
		protected abstract double GetLeftColumnValue();
		protected abstract double GetRightColumnValue();

		void OnBathyscapheSelected(Bathyscaphe bathyscaphe)
		{
			RxUtils.SafeUnsubscribe(ref selectedSub);
			selectedSub = SubscribeToBathyscaphe(bathyscaphe);

			// Start performs the first rescale itself, so updates that arrive before it only
			// record the subscription.
			if (started)
			{
				UpdateScale();
			}
		}

		void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
		{
			RxUtils.SafeUnsubscribe(ref installedSub);
			installedSub = SubscribeToBathyscaphe(bathyscaphe);

			if (started)
			{
				UpdateScale();
			}
		}
	}
}
