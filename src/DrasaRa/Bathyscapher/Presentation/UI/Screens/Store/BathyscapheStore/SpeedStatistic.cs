/*
 * Compares the speed reported by the power parameter for the selected bathyscaphe (left) and the
 * installed one (right). The scale is refreshed whenever that parameter reports an update.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters;
using System;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public class SpeedStatistic : BaseStatistic
    {
        /// <summary>
        /// Set in the inspector and white unless changed there, unlike the detail-derived colors of
        /// the power and extraction statistics.
        /// </summary>
        public Color leftColumnColor = Color.white;

        protected override Color LeftColumnColor { get { return leftColumnColor; } }

        protected override double GetLeftColumnValue()
        {
            return SelectedBathyscaphe.PowerParam.Speed;
        }
        protected override double GetRightColumnValue()
        {
            return InstalledBathyscaphe.PowerParam.Speed;
        }

        protected override IDisposable SubscribeToBathyscaphe(Bathyscaphe bathyscaphe)
        {
            if(bathyscaphe == null)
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
