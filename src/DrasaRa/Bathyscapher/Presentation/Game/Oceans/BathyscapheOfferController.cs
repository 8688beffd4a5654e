/*
 * Offer badge bound to the journey's bathyscaphe offer processor. A non-null offer shows it and
 * null hides it. While the offer is active, each timer tick writes the remaining time as hours,
 * minutes and seconds. A click opens the bathyscaphe offer screen.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheOffer;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Common;
using Zenject;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
	public class BathyscapheOfferController : BaseOfferController
	{
		// protected:
		protected override bool IsOfferActive => processor.HasActiveOffer;
		// private:
		private BathyscapheOfferProcessor processor;

		protected override void Awake()
		{
			base.Awake();
			processor
				.OnActiveOfferChanged
				.Subscribe(ActiveOfferChanged)
				.AddTo(this);
		}
		
		/// <summary>
		/// Awake subscribes to the processor assigned here, so this must run first, through the
		/// base Inject.
		/// </summary>
		protected override void TakeModelData(IGamingManager game)
		{
			base.TakeModelData(game);
			
			processor = game.State.Journey.BathyscapheOfferProcessor;
		}
		
		protected override void OnTimerTick(Null @null)
		{
			if(!IsOfferActive)
				return;
			Text=TimeUtils.SecondsToHHMMSS(processor.TimeToEnd);
		}

		protected override void ProcessClick()
		{
			screenSystem.ShowBathyscapheOffer();
		}
		
		private void ActiveOfferChanged(BathyscapheOffer offer)
		{
			if(offer!= null)
				Show();
			else
				Hide();
		}
	}
}
