/*
 * Feeds the comparison bars with accelerator values. The left bar shows the selected bathyscaphe
 * in the booster colour and the right bar shows the installed one. Any change to either value asks
 * the base class to rescale both bars.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Common;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public sealed class AccelerationStatistic : BaseStatistic
	{
		protected override Color LeftColumnColor => ColorUtils.FromHex(DetailsUtils.GetColorByDetailType(DetailType.Booster));

		protected override double GetLeftColumnValue()
		{
			return SelectedBathyscaphe.AcceleratorParam.Value;
		}

		protected override double GetRightColumnValue()
		{
			return InstalledBathyscaphe.AcceleratorParam.Value;
		}

		/// <summary>
		/// The base class calls this once for the selected bathyscaphe and once for the installed
		/// one, so each keeps its own subscription.
		/// </summary>
		protected override IDisposable SubscribeToBathyscaphe(Bathyscaphe bathyscaphe)
		{
			if (bathyscaphe == null)
			{
				return null;
			}

			return bathyscaphe.AcceleratorParam
				.OnValueUpdated
				.Subscribe(_ => UpdateScale());
		}
	}
}
