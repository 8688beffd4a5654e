/*
 * Links a Bathyscaphe to the shared economy. It checks and spends resource packs keyed by int,
 * spends soft and hard currency through callbacks, prices detail crafting in hard currency, and
 * saves the bathyscaphe. The CanSpendResources, CanUnlockDetailBySoftCurrency and
 * AllLicensesAreAvailable checks return a bool without spending anything, so they can gate a later
 * spend call.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using System.Collections.Generic;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
	public interface IBathyscapheCoreConnector
	{
		void SpendSoftCurrency(Bathyscaphe bathyscaphe, CurrencyAmount softCurrenctAmount, CurrencyAmount hardCurrenctAmount, Block onSuccess, FailBlock onFail);
		bool CanUnlockDetailBySoftCurrency(Detail detail);
		void SpendHardCurrency(Bathyscaphe bathyscaphe, CurrencyAmount amount, Block onSuccess, FailBlock onFail);
		bool SpendResources(Bathyscaphe bathyscaphe, IDictionary<int, ResourceAmount> pack, bool withoutСhecking = false);
		bool CanSpendResources(Bathyscaphe bathyscaphe, IDictionary<int, ResourceAmount> pack);
		bool AllLicensesAreAvailable(Bathyscaphe bathyscaphe, IDictionary<int, ResourceAmount> pack);
		CurrencyAmount GetPriceCraftDetailByHardCurrency(Bathyscaphe bathyscaphe, Detail detail);
		void Save(Bathyscaphe bathyscaphe);
	}
}
