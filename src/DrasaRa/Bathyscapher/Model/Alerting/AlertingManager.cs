using TorroLor;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;

namespace DrasaRa.Bathyscapher.Model.Alerting
{
	/// <summary>
	/// Passes the model's alert requests to the listener the presentation registers. Without a
	/// listener a currency alert fails at once and a chest counts as taken, so the caller's flow
	/// goes on.
	/// </summary>
	public class AlertingManager : IAlertingProvider
	{
		private IAlertingListener listener;

		public AlertingManager()
		{
		}

		/// <summary>
		/// One listener at a time; null removes it.
		/// </summary>
		public void SetListener(IAlertingListener listener)
		{
			this.listener = listener;
		}

		void IAlertingProvider.RequestNotEnoughHardCurrencyAlert(CurrencyAmount neededHardCurrency, Block onPurchase, FailBlock onFail)
		{
			if (listener == null)
			{
				onFail.SafeInvoke();
				return;
			}
			listener.NotEnoughHardCurrency(neededHardCurrency, onPurchase, onFail);
		}

		void IAlertingProvider.RequestNotEnoughSoftCurrencyAlert(CurrencyAmount needeSoftCurrency, CurrencyAmount hardCost, Block onPurchase, Block onSoftPlusHardPurchase, FailBlock onFail)
		{
			if (listener == null)
			{
				onFail.SafeInvoke();
				return;
			}
			listener.NotEnoughSoftCurrency(needeSoftCurrency, hardCost, onPurchase, onSoftPlusHardPurchase, onFail);
		}

		void IAlertingProvider.TakeChest(IChest chest, Block onSuccess)
		{
			if (listener == null)
			{
				onSuccess.SafeInvoke();
				return;
			}
			listener.TakeChest(chest, onSuccess);
		}
	}
}
