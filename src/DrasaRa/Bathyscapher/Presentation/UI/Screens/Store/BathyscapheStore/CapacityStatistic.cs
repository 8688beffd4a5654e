/*
 * Feeds the comparison bars with resource capacity values. The left bar shows the selected
 * bathyscaphe in the hold colour and the right bar shows the installed one. A change to either
 * capacity triggers a rescale of both bars.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Common;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public sealed class CapacityStatistic : BaseStatistic
	{
		protected override Color LeftColumnColor => ColorUtils.FromHex(DetailsUtils.GetColorByDetailType(DetailType.Hold));

		protected override double GetLeftColumnValue()
		{
			return SelectedBathyscaphe.ResourceCapacityParam.Value;
		}

		protected override double GetRightColumnValue()
		{
			return InstalledBathyscaphe.ResourceCapacityParam.Value;
		}

		/// <summary>
		/// The base class stores the returned subscription for the selected or the installed
		/// bathyscaphe; a null bathyscaphe yields no subscription.
		/// </summary>
		protected override IDisposable SubscribeToBathyscaphe(Bathyscaphe bathyscaphe)
		{
			if (bathyscaphe == null)
			{
				return null;
			}

			return bathyscaphe.ResourceCapacityParam
				.OnValueUpdated
				.Subscribe(_ => UpdateScale());
		}
	}
}
