/*
 * Offer badge bound to the journey's lucky bonus processor. A non-null bonus shows it and null
 * hides it. While the bonus is active, each timer tick writes the remaining time as hours, minutes
 * and seconds. A click opens the lucky bonus screen.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyBonus;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Common;
using Zenject;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
	public sealed class LuckyBonusController : BaseOfferController
	{
		// protected:
		protected override bool IsOfferActive => processor.IsLuckyBonusActive;
		
		protected override void Awake()
		{
			base.Awake();
			
			processor
				.CurrentLuckyBonusChanged
				.Subscribe(CurrentLuckyBonusChanged)
				.AddTo(this);
		}
		
		/// <summary>
		/// Awake subscribes to the processor assigned here, so this must run first, through the
		/// base Inject.
		/// </summary>
		protected override void TakeModelData(IGamingManager game)
		{
			base.TakeModelData(game);
			
			processor = game.State.Journey.LuckyBonusProcessor;
		}
		
		protected override void OnTimerTick(Null @null)
		{
			if(!IsOfferActive)
				return;
			Text=TimeUtils.SecondsToHHMMSS(processor.TimeToEnd);
		}
		
		protected override void ProcessClick()
		{
			screenSystem.ShowLuckyBonus();
		}
		
		private void CurrentLuckyBonusChanged(LuckyBonus luckyBonus)
		{
			if(luckyBonus!= null)
				Show();
			else
				Hide();
		}
		
		// private:
		private LuckyBonusProcessor processor;
	}
}
