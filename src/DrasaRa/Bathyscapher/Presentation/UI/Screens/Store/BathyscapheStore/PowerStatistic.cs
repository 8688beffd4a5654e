/*
 * Compares engine power between the selected bathyscaphe (left column) and the installed one
 * (right column). The left column is colored with the engine detail color, converted from hex. Any
 * update on the watched bathyscaphe's power parameter calls the base UpdateScale.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Common;
using UnityEngine;
using UniRx;
using System;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public sealed class PowerStatistic : BaseStatistic
    {
        protected override Color LeftColumnColor
        {
            get { return ColorUtils.FromHex(DetailsUtils.GetColorByDetailType(DetailType.Engine)); }
        }

        protected override double GetLeftColumnValue()
        {
            return SelectedBathyscaphe.PowerParam.Power;
        }
        protected override double GetRightColumnValue()
        {
            return InstalledBathyscaphe.PowerParam.Power;
        }

        protected override IDisposable SubscribeToBathyscaphe(Bathyscaphe bathyscaphe)
        {
            // With no bathyscaphe there is nothing to watch, so null is returned instead of a
            // subscription.
            if (bathyscaphe == null)
            {
                return null;
            }
            return bathyscaphe.PowerParam.OnParametersUpdated.Subscribe(_ => 
            {
                UpdateScale();
            });
        }
    }
}
