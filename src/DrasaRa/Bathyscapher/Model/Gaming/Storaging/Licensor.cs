using System;
using System.Collections.Generic;
using System.Linq;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	/// <summary>
	/// Owner of the resource licences: knows every configured licence and which of them the player
	/// has bought. A new game starts with the initial licences.
	/// </summary>
	public class Licensor : IEncodable
	{
		private const string boughtKey = "bght";

		private readonly LicenseDataContainer licenses;
		private readonly IProvidersRepository repository;
		private readonly HashSet<int> boughtIds;
		private readonly Dictionary<int, License> licensesById = new Dictionary<int, License>();

		private Subject<License> onLicenseBought = new Subject<License>();

		/// <summary>
		/// A null save means a new game. Initial licences are added to a saved set too, so licences
		/// made initial later are owned by old players as well.
		/// </summary>
		public Licensor(ResourceStorage storage, LicenseDataContainer licenses, int[] initialLicenseIds, IProvidersRepository repository, JSONNode saveData)
		{
			this.licenses = licenses;
			this.repository = repository;
			boughtIds = new HashSet<int>(initialLicenseIds);
			if (saveData != null)
			{
				boughtIds.UnionWith(saveData[boughtKey].Children.Select(id => id.AsInt));
			}
		}

		public IObservable<License> OnLicenseBought { get { return onLicenseBought; } }

		/// <summary>
		/// Null for an id without a configured licence.
		/// </summary>
		public License GetLicenseById(int id)
		{
			License license;
			if (!licensesById.TryGetValue(id, out license))
			{
				var baseData = licenses.GetById(id);
				if (baseData == null)
				{
					return null;
				}
				license = new License(baseData);
				licensesById[id] = license;
			}
			return license;
		}

		public bool IsBought(int licenseId)
		{
			return boughtIds.Contains(licenseId);
		}

		public bool IsBought(License license)
		{
			return license != null && IsBought(license.Id);
		}

		/// <summary>
		/// When soft currency is short the shop offers the licence's hard price instead.
		/// </summary>
		public void BuyLicenseBySoftCurrency(int licenseId, Block onSuccess, FailBlock onFail)
		{
			var license = GetLicenseById(licenseId);
			if (license == null || IsBought(license))
			{
				onFail.SafeInvoke();
				return;
			}
			repository.ShopingProvider.SpendSoftCurrency(license.baseData.softPrice, license.baseData.hardPrice, () =>
			{
				Buy(license);
				onSuccess.SafeInvoke();
			}, onFail);
		}

		public void BuyLicenseByHardCurrency(int licenseId, Block onSuccess, FailBlock onFail)
		{
			var license = GetLicenseById(licenseId);
			if (license == null || IsBought(license))
			{
				onFail.SafeInvoke();
				return;
			}
			repository.ShopingProvider.SpendHardCurrency(license.baseData.hardPrice, () =>
			{
				AnalyticsManager.Instance.BuyLicenseResourceByHardCurrency(license.baseData.hardPrice);
				Buy(license);
				onSuccess.SafeInvoke();
			}, onFail);
		}

		private void Buy(License license)
		{
			boughtIds.Add(license.Id);
			repository.SaveProvider.Save();
			onLicenseBought.OnNext(license);
		}

		JSONNode IEncodable.ToJSON()
		{
			return new JSONObject
			{
				[boughtKey] = boughtIds.Select(id => id.ToString()).ToJSONArray()
			};
		}
	}
}
