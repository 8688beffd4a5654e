/*
 * Feeds a store statistic with the extraction speed of two bathyscaphes. The left column reads the
 * selected one and the right column the installed one, and the left column uses the harvester
 * detail color converted from hex. Each value update on the watched bathyscaphe's extraction
 * parameter calls the base UpdateScale.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Common;
using System;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public sealed class ExtractionStatistic : BaseStatistic
    {
        protected override Color LeftColumnColor
        {
            get { return ColorUtils.FromHex(DetailsUtils.GetColorByDetailType(DetailType.Harvester)); }
        }

        protected override double GetLeftColumnValue()
        {
            return SelectedBathyscaphe.ExtractionSpeedParam.Value;
        }
        protected override double GetRightColumnValue()
        {
            return InstalledBathyscaphe.ExtractionSpeedParam.Value;
        }

        protected override IDisposable SubscribeToBathyscaphe(Bathyscaphe bathyscaphe)
        {
            // A null bathyscaphe gets no subscription, so null is returned in place of a
            // disposable.
            if (bathyscaphe == null)
            {
                return null;
            }
            return bathyscaphe.ExtractionSpeedParam.OnValueUpdated.Subscribe(_ => 
            {
                UpdateScale();
            });
        }
    }
}
