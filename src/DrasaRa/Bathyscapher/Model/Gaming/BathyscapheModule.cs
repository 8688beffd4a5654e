/*
 * Tracks a fixed set of bathyscaphes as they move from locked, to unlocked but not crafted, to
 * crafted, to installed as the current one, and finally to old, shifting each instance between
 * private lists as currency or resources are spent. The constructor builds the resource and oxygen
 * storages, rebuilds the lists from the current bathyscaphe's id plus any saved ids, and then
 * merges four observables into one state-change stream. Purchases go through the shopping provider
 * with callbacks; only after a charge succeeds do the private UnlockBathyscaphe and
 * CraftBathyscaphe move lists and fire their subjects, and InstallBathyscaphe swaps the current
 * bathyscaphe and saves. Installing a bathyscaphe, or a detail on it, raises NeedRecalculate,
 * which ApplyParameters clears. ToJSON writes the same keys the constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheOffer;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using SimpleJSON;
using UniRx;
using TorroLor.Utils.Collections;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Analytics;

namespace DrasaRa.Bathyscapher.Model.Gaming {
	public class BathyscapheModule : IBathyscapheCoreConnector, ITickable, IEncodable {
		/// <summary>
		/// These short keys are shared by ToJSON and the constructor path; bathyscapheKey and
		/// unlockNextBathyscapheKey are also read by ReplaceBasicParameters.
		/// </summary>
		private const string notCraftedKey = "nt_crftd";
		private const string craftedKey = "crftd";
		private const string bathyscapheKey = "bthscph";
		private const string resourceStorageKey = "rsrc_strg";
		private const string oxygenStorageKey = "oxgn_strg";
		private const string unlockNextBathyscapheKey = "unlck_nxt_bthscph";

		#region Fields
		public readonly Base baseData;

		/// <summary>
		/// The current bathyscaphe is held in the bathyscaphe property and not in these lists. At
		/// setup, lower ids go to old and higher ids go to locked. Saved ids then move entries from
		/// locked into not crafted or crafted.
		/// </summary>
		private List<Bathyscaphe> lockedBathyscaphes = new List<Bathyscaphe>();
		private List<Bathyscaphe> notCraftedBathyscaphes = new List<Bathyscaphe>();
		private List<Bathyscaphe> craftedBathyscaphes = new List<Bathyscaphe>();
		private List<Bathyscaphe> oldBathyscaphes = new List<Bathyscaphe>();

		private IProvidersRepository repository;

		private BathyscapheDataMediator paramsProvider;
		private GameConfiguration config;

		private Subject<Bathyscaphe> onBathyscapheUnlocked = new Subject<Bathyscaphe>();
		private Subject<Bathyscaphe> onBathyscapheCrafted = new Subject<Bathyscaphe>();

		/// <summary>
		/// Holds the first locked bathyscaphe only while the not-crafted and crafted lists are both
		/// empty, and null otherwise, so at most one license is offered at a time.
		/// </summary>
		private ReactiveProperty<Bathyscaphe> bathyscapheToUnlock;
		private ReactiveProperty<Bathyscaphe> bathyscaphe;
		/// <summary>
		/// Subscription to the current bathyscaphe's detail installs; it is disposed and replaced
		/// on every install.
		/// </summary>
		private IDisposable bathyscapheSubscription;
		#endregion

		#region Constructors
		public BathyscapheModule(
			IGamingState gamingState,
			IProvidersRepository repository,
			GameConfiguration config,
			ResourceFactory resourceFactory,
			EffectProcessor effectProcessor,
			JSONNode saveData
		) {
			this.config = config;
			baseData = config.data.bathyscapheModule;

			paramsProvider = new BathyscapheDataMediator(this, effectProcessor);
			this.repository = repository;

			// On a fresh game saveData is null, so both storages receive null instead of a saved
			// node.
			ResourceStorage = new ResourceStorage(gamingState, this, resourceFactory, repository, config, saveData != null ? saveData[resourceStorageKey] : null);
			OxygenStorage = new OxygenStorage(baseData.airBase, saveData != null ? saveData[oxygenStorageKey] : null, repository);

			// This must run before the subscription below, because it creates the
			// ReactiveProperty. Since a UniRx ReactiveProperty replays its value on subscribe, the
			// subscription calls OnBathyscapheChange at once and sets NeedRecalculate at startup.
			SetupBathyscaphes(config.collections.bathyscaphes, config.collections.details, config.collections.accelerators, saveData);

			OnBathyscapheInstalled.Subscribe(OnBathyscapheChange);
			// Two of the merged sources are ReactiveProperties, so a new subscriber first receives
			// their current values, and assigning an equal value does not emit.
			OnBathyscapheStateChanged = Observable.Merge(
				OnBathyscapheNextToUnlock,
				OnBathyscapheUnlocked,
				OnBathyscapheCrafted,
				OnBathyscapheInstalled
			);
		}
		#endregion

		#region Specification
		public Bathyscaphe Bathyscaphe => bathyscaphe.Value;
		public Bathyscaphe BathyscapheToUnlock => bathyscapheToUnlock.Value;
		#endregion

		#region Properties
		public IList<Bathyscaphe> NotCraftedBathyscaphes => notCraftedBathyscaphes.ToImmutable();
		public IList<Bathyscaphe> CraftedBathyscaphes => craftedBathyscaphes.ToImmutable();
		public IList<Bathyscaphe> OldBathyscaphes => oldBathyscaphes.ToImmutable();
		/// <summary>
		/// Assigned only in SetupBathyscaphes, already sorted. It holds the same instance as
		/// Bathyscaphe for the current id.
		/// </summary>
		public IList<Bathyscaphe> AllBathyscaphes { get; private set; }
		#endregion

		#region Observable properties
		public IObservable<Bathyscaphe> OnBathyscapheNextToUnlock => bathyscapheToUnlock;
		public IObservable<Bathyscaphe> OnBathyscapheUnlocked => onBathyscapheUnlocked;
		public IObservable<Bathyscaphe> OnBathyscapheCrafted => onBathyscapheCrafted;
		public IObservable<Bathyscaphe> OnBathyscapheInstalled => bathyscaphe;
		public IObservable<Bathyscaphe> OnBathyscapheStateChanged { get; private set; }
		#endregion

		#region Storages
		public ResourceStorage ResourceStorage { get; private set; }
		public OxygenStorage OxygenStorage { get; private set; }
		#endregion

		#region Calculated
		public bool NeedRecalculate { get; private set; }

		/// <summary>
		/// The speed falls linearly with storage fullness. For example, a speed of 10 per second at
		/// 50% full with a factor of 0.4 gives 10 × (1 − 0.2) = 8.
		/// </summary>
		public double ResultingSpeed {
			get {
				double output = Bathyscaphe != null ? Bathyscaphe.PowerParam.SpeedInSecond : 0f;
				float fullness = ResourceStorage.FillPercentage;

				return output * (1 - fullness * baseData.storageSlowdownFactor);
			}
		}

		public double SpeedInSecondOrigin {
			get {
				return Bathyscaphe != null ? Bathyscaphe.PowerParam.SpeedInSecondOrigin : 0f;
			}
		}

		/// <summary>
		/// Unlike ResultingSpeed, this ignores storage fullness and applies only the offline
		/// factor.
		/// </summary>
		public double OfflineSpeed {
			get {
				double currSpeed = Bathyscaphe != null ? Bathyscaphe.PowerParam.SpeedInSecond : 0f;
				return currSpeed * baseData.offlineSlowdownFactor;
			}
		}

		/// <summary>
		/// Bathyscaphe is assigned in the constructor and replaced only with non-null values by
		/// InstallBathyscaphe, so this and the next property read it directly.
		/// </summary>
		public float CoefficientOfReward {
			get {
				return Bathyscaphe.Harvester.baseData.coefficientOfReward;
			}
		}
		public float CoefficientOfPurchase {
			get {
				return Bathyscaphe.Harvester.baseData.coefficientOfPurchase;
			}
		}
		#endregion

		#region Functionality
		public float CalculateTimeToProcess(float range) {
			return Bathyscaphe.CalculateTimeToProcess(range);
		}
		#endregion

		#region ITickable implementation
		/// <summary>
		/// Only the installed bathyscaphe is ticked; the bathyscaphes in the lists do not advance.
		/// </summary>
		public void Tick(float dt) {
			Bathyscaphe.Tick(dt);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns the plain soft cost with no detail discount, or zero when nothing is pending
		/// unlock.
		/// </summary>
		public CurrencyAmount GetUnlockSoftPrice() {
			if (BathyscapheToUnlock == null) {
				return CurrencyAmount.zero;
			}

			var result = BathyscapheToUnlock.BaseData.softCost;
			return result;
		}

		/// <summary>
		/// Each upgraded detail of the current bathyscaphe lowers the license price, with a floor
		/// of 1. For example, a hard cost of 50 with two level-3 details at an unlockHardPrice of
		/// 20 each gives 10; three such details would give −10, which is raised to 1.
		/// </summary>
		public CurrencyAmount GetUnlockHardPrice() {
			if (BathyscapheToUnlock == null) {
				return CurrencyAmount.zero;
			}

			var result = BathyscapheToUnlock.BaseData.hardCost;

			result = CalculateUnlockDiscontByDetails(result, Bathyscaphe.OldDetails);
			result = CalculateUnlockDiscontByDetails(result, Bathyscaphe.InstalledDetails);
			result = CalculateUnlockDiscontByDetails(result, Bathyscaphe.CraftedDetails);

			if (result < (CurrencyAmount) 1) {
				result = (CurrencyAmount) 1;
			}

			return result;
		}

		/// <summary>
		/// Details still at level 1 give no discount. The discount is summed across whichever
		/// detail list is passed.
		/// </summary>
		private CurrencyAmount CalculateUnlockDiscontByDetails(CurrencyAmount price, IList<Detail> details) {
			foreach (var detail in details) {
				if (detail.Level == 1) {
					continue;
				}

				price -= detail.baseData.unlockHardPrice;
			}

			return price;
		}

		/// <summary>
		/// Only the single pending bathyscaphe can be unlocked. Any other id fails before anything
		/// is charged.
		/// </summary>
		public void UnlockBathyscapheBySoftCurrency(
			int bathyscapheId, Block onSuccess = null, FailBlock onFail = null
		) {
			if (!CanUnlockBathyscaphe(bathyscapheId)) {
				onFail.SafeInvoke();
				return;
			}

			// In the tutorial window after the gift step and before the license step, the unlock
			// is granted without charging.
			if (repository.TutorialManager.State.NewBathyscapheGiftCompleted &&
				!repository.TutorialManager.State.NewBathyscapheLicenseCompleted
			) {
				UnlockBathyscaphe(() => {
					AnalyticsManager.Instance.UnlockBathyscaphe(bathyscapheId, false);
					onSuccess.SafeInvoke();
				});
				return;
			}

			// Both computed prices are handed to the provider, and the unlock runs only in its
			// success callback.
			repository.ShopingProvider.SpendSoftCurrency(GetUnlockSoftPrice(), GetUnlockHardPrice(), () => {
				UnlockBathyscaphe(() => {
					AnalyticsManager.Instance.UnlockBathyscaphe(bathyscapheId, false);
					onSuccess.SafeInvoke();
				});
			}, onFail);
		}

		/// <summary>
		/// This requires a balance strictly above the price, so a balance of 100 against a price of
		/// 100 returns false.
		/// </summary>
		public bool CanUnlockBathyscapheBySoftCurrency() {
			return repository.ShopingProvider.CurrentSoftCurrency > GetUnlockSoftPrice();
		}

		/// <summary>
		/// Unlike the soft path, there is no tutorial bypass here, and analytics records the unlock
		/// as a hard-currency one.
		/// </summary>
		public void UnlockBathyscapheByHardCurrency(
			int bathyscapheId, Block onSuccess = null, FailBlock onFail = null
		) {
			if (!CanUnlockBathyscaphe(bathyscapheId)) {
				onFail.SafeInvoke();
				return;
			}

			repository.ShopingProvider.SpendHardCurrency(GetUnlockHardPrice(), () => {
				UnlockBathyscaphe(() => {
					AnalyticsManager.Instance.UnlockBathyscaphe(bathyscapheId, true);
					onSuccess.SafeInvoke();
				});
			}, onFail);
		}

		/// <summary>
		/// Crafting with resources needs both enough stock and every license for the pack, while
		/// the hard-currency check below needs only the licenses.
		/// </summary>
		public bool CanCraftBathyscapheByResources(Bathyscaphe bathyscaphe) {
			if (bathyscaphe == null) {
				return false;
			}

			return ResourceStorage.CanSpendResourcePack(bathyscaphe.BaseData.craftPack) &&
				ResourceStorage.AllLicensesAreAvailable(bathyscaphe.BaseData.craftPack);
		}

		public bool CanCraftBathyscapheByHardCurrency(Bathyscaphe bathyscaphe) {
			if (bathyscaphe == null) {
				return false;
			}

			return ResourceStorage.AllLicensesAreAvailable(bathyscaphe.BaseData.craftPack);
		}

		public void CraftBathyscapheByResources(
			int bathyscapheId, Block onSuccess = null, FailBlock onFail = null
		) {
			var outputBathyscaphe = FindBathyscapheWithIdInList(bathyscapheId, notCraftedBathyscaphes);
			// In the tutorial window after the license step and before the craft step, crafting
			// happens without spending resources.
			if (repository.TutorialManager.State.NewBathyscapheLicenseCompleted &&
				!repository.TutorialManager.State.NewBathyscapheCraftCompleted
			) {
				CraftBathyscaphe(outputBathyscaphe, () => {
					AnalyticsManager.Instance.CraftBathyscaphe(bathyscapheId, AnalyticsManager.CraftingType.ForResources);
					onSuccess.SafeInvoke();
				});
				return;
			}

			// The pack is spent with checking enabled, and crafting happens only if the spend
			// reports success; an unknown id goes straight to onFail.
			if (outputBathyscaphe != null &&
				ResourceStorage.SpendResourcePack(outputBathyscaphe.BaseData.craftPack, false)
			) {
				CraftBathyscaphe(outputBathyscaphe, () => {
					AnalyticsManager.Instance.CraftBathyscaphe(bathyscapheId, AnalyticsManager.CraftingType.ForResources);
					onSuccess.SafeInvoke();
				});
			} else {
				onFail.SafeInvoke();
			}
		}

		public void CraftBathyscapheByHardCurrency(
			int bathyscapheId, Block onSuccess = null, FailBlock onFail = null
		) {
			var outputBathyscaphe = FindBathyscapheWithIdInList(bathyscapheId, notCraftedBathyscaphes);
			if (outputBathyscaphe == null) {
				onFail.SafeInvoke();
				return;
			}

			// The charge uses the bathyscaphe's fixed craftHardCost rather than a price derived
			// from its resources.
			repository.ShopingProvider.SpendHardCurrency(outputBathyscaphe.BaseData.craftHardCost, () => {
				CraftBathyscaphe(outputBathyscaphe, () => {
					AnalyticsManager.Instance.CraftBathyscaphe(bathyscapheId, AnalyticsManager.CraftingType.ForHardCurrency);
					onSuccess.SafeInvoke();
				});
			}, onFail);
		}

		public void CraftBathyscapheWithPurchaseOfResources(int bathyscapheId, Block onSuccess = null, FailBlock onFail = null) {
			var outputBathyscaphe = FindBathyscapheWithIdInList(bathyscapheId, notCraftedBathyscaphes);
			if (outputBathyscaphe == null) {
				onFail.SafeInvoke();
				return;
			}

			var price = ResourceStorage.GetPricePurchaseResurces(outputBathyscaphe.BaseData.craftPack, true);

			// The resources are spent once the hard currency charge succeeds, so a failed charge
			// keeps them.
			repository.ShopingProvider.SpendHardCurrency(price, () => {
				ResourceStorage.SpendResourcePack(outputBathyscaphe.BaseData.craftPack, true);
				CraftBathyscaphe(outputBathyscaphe, () => {
					AnalyticsManager.Instance.CraftBathyscaphe(bathyscapheId, AnalyticsManager.CraftingType.PurchaseOfAllResources);
					onSuccess.SafeInvoke();
				});
			}, onFail);
		}

		/// <summary>
		/// A null offer, or an offer without a bathyscaphe, is ignored, and the result of the
		/// forced install is discarded.
		/// </summary>
		internal void ApplyOffer(BathyscapheOffer.BathyscapheOffer offer) {
			if (offer?.Bathyscaphe == null) {
				return;
			}

			ForceInstallBathyscaphe(offer.Bathyscaphe.Id);
		}

		/// <summary>
		/// This only moves forward: an offer for an id at or below the current one does nothing.
		/// The three checks run in sequence, so a locked target is unlocked, crafted and installed
		/// in one call. For example, with a current id of 3 and an offer for 5, bathyscaphe 5
		/// passes through all three steps and 4 moves to old.
		/// </summary>
		private bool ForceInstallBathyscaphe(int bathyscapheId) {
			if (Bathyscaphe.Id >= bathyscapheId) {
				return false;
			}

			var outputBathyscaphe = AllBathyscaphes.Where(b => b.Id == bathyscapheId).FirstOrDefault();
			if (outputBathyscaphe == null) {
				return false;
			}

			if (lockedBathyscaphes.Contains(outputBathyscaphe)) {
				// UnlockBathyscaphe always unlocks whatever is pending, so the target is made
				// pending first.
				bathyscapheToUnlock.Value = outputBathyscaphe;
				UnlockBathyscaphe(null);
			}
			if (notCraftedBathyscaphes.Contains(outputBathyscaphe)) {
				CraftBathyscaphe(outputBathyscaphe, null);
			}
			if (CraftedBathyscaphes.Contains(outputBathyscaphe)) {
				InstallBathyscaphe(outputBathyscaphe.Id, null, null);
			}

			ToOldBathyscaphesBelowId(outputBathyscaphe.Id);
			UpdateBathyscapheToUnlock();

			return true;
		}

		/// <summary>
		/// Only a crafted bathyscaphe with a higher id than the current one can be installed. Lower
		/// ids in the other lists move to old, and the previous current one is appended to old.
		/// </summary>
		public void InstallBathyscaphe(int bathyscapheId, Block onSuccess = null, FailBlock onFail = null) {
			Bathyscaphe outputBathyscaphe = null;

			outputBathyscaphe = craftedBathyscaphes.Where(b => b.Id == bathyscapheId).FirstOrDefault();

			if (outputBathyscaphe != null &&
				(Bathyscaphe == null || Bathyscaphe.Id < outputBathyscaphe.Id)
			) {
				craftedBathyscaphes.Remove(outputBathyscaphe);
				ToOldBathyscaphesBelowId(outputBathyscaphe.Id);
				if (bathyscaphe.Value != null) {
					oldBathyscaphes.Add(bathyscaphe.Value);
				}
				// Assigning this fires OnBathyscapheInstalled, which rewires the detail
				// subscription and raises NeedRecalculate before the save.
				bathyscaphe.Value = outputBathyscaphe;
				repository.SaveProvider.Save();

				onSuccess.SafeInvoke();
				return;
			}

			onFail.SafeInvoke();
		}

		public void PrepareForRecalculate() {
			Bathyscaphe.PrepareForRecalculate();
			ResourceStorage.PrepareForRecalculate();
		}

		/// <summary>
		/// After the bathyscaphe's parameters are applied, the storage capacity is taken from its
		/// capacity parameter, and the recalculation flag is cleared.
		/// </summary>
		public void ApplyParameters() {
			Bathyscaphe.ApplyParameters();
			ResourceStorage.ApplyParameters();

			ResourceStorage.Capacity = (ResourceAmount) Bathyscaphe.ResourceCapacityParam.Value;
			NeedRecalculate = false;
		}

		/// <summary>
		/// This gives the speed at a full storage. For example, a speed of 10 with a factor of 0.4
		/// gives 6. It uses PowerParam.Speed, not the per-second value.
		/// </summary>
		public double CalculateBathyscapheMinSpeed(Bathyscaphe bathyscaphe) {
			return bathyscaphe != null ? bathyscaphe.PowerParam.Speed * (1 - baseData.storageSlowdownFactor) : 0f;
		}

		/// <summary>
		/// The result is a new instance that is not added to any list or made current, so the
		/// connector methods below reject requests from it.
		/// </summary>
		public Bathyscaphe CopyBathyscapheWithDeatils(Bathyscaphe bathyscaphe, List<Detail> details) {
			var output = new Bathyscaphe(bathyscaphe, details, config.collections.details, config.collections.accelerators, this, paramsProvider);
			output.FastRecalculate();

			return output;
		}

		/// <summary>
		/// The current bathyscaphe is advanced one id at a time by unlocking, crafting the next id
		/// and installing it, which relies on consecutive ids. For example, going from a current id
		/// of 2 to a target of 4 runs the loop twice.
		/// </summary>
		public void ReplaceBasicParameters(JSONNode data) {
			if (data[bathyscapheKey].Tag != JSONNodeType.None &&
				bathyscaphe.Value.BaseData.Id < data[bathyscapheKey].AsInt
			) {
				while (bathyscaphe.Value.BaseData.Id < data[bathyscapheKey].AsInt) {
					UnlockBathyscaphe(null);
					var nextBathyscapheId = bathyscaphe.Value.BaseData.Id + 1;
					var nextBathyscaphe = FindBathyscapheWithIdInList(nextBathyscapheId, notCraftedBathyscaphes);

					CraftBathyscaphe(nextBathyscaphe, null);
					InstallBathyscaphe(nextBathyscapheId, null, null);
				}
			}

			// An optional flag unlocks the pending bathyscaphe without payment.
			if (data[unlockNextBathyscapheKey].Tag != JSONNodeType.None &&
				data[unlockNextBathyscapheKey].AsBool
			) {
				UnlockBathyscaphe(null);
			}

			bathyscaphe.Value.ReplaceBasicParameters(data);
		}

		#region Private methods
		/// <summary>
		/// The properties must exist before CreateCurrentBathyscaphe writes the current value into
		/// them.
		/// </summary>
		private void SetupBathyscaphes(
			BathyscaphesDataContainer bathyscaphesData,
			DetailsDataContainer detailsData,
			Boosting.AcceleratorDataContainer acceleratorsData,
			JSONNode saveData
		) {
			bathyscaphe = new ReactiveProperty<Bathyscaphe>();
			bathyscapheToUnlock = new ReactiveProperty<Bathyscaphe>();

			CreateCurrentBathyscaphe(bathyscaphesData, detailsData, acceleratorsData, saveData != null ? saveData[bathyscapheKey] : null);

			var list = new List<Bathyscaphe>();

			foreach (var baseData in bathyscaphesData) {

				Bathyscaphe b;
				// The current instance is reused, so AllBathyscaphes and Bathyscaphe refer to the
				// same object.
				if (baseData.Id == Bathyscaphe.Id) {
					b = Bathyscaphe;
				} else {
					b = new Bathyscaphe(baseData, detailsData, acceleratorsData, this, paramsProvider);
					b.FastRecalculate();
				}

				list.Add(b);

				if (b.Id < Bathyscaphe.Id) {
					oldBathyscaphes.Add(b);
				}
				else
				if (b.Id > Bathyscaphe.Id) {
					lockedBathyscaphes.Add(b);
				}
			}
			// This sort relies on Bathyscaphe's own comparison.
			list.Sort();
			AllBathyscaphes = list.ToImmutable();

			// Saved ids move entries out of locked; the pending bathyscaphe is computed only after
			// that.
			if (saveData != null) {
				PutFromSaveToList(saveData[notCraftedKey].Children, notCraftedBathyscaphes);
				PutFromSaveToList(saveData[craftedKey].Children, craftedBathyscaphes);
			}

			UpdateBathyscapheToUnlock();
		}

		private void CreateCurrentBathyscaphe(
			BathyscaphesDataContainer bathyscaphesData,
			DetailsDataContainer detailsData,
			Boosting.AcceleratorDataContainer acceleratorsData,
			JSONNode saveData
		) {
			Bathyscaphe output;

			// Falls back to the first configured bathyscaphe when there is no save or the saved id
			// is not in the configuration, and in that case the saved prototype is dropped.
			var prototype = Bathyscaphe.PrototypeFromJSON(saveData);
			var baseData = prototype != null ? bathyscaphesData.GetById(prototype.Id) : null;
			if (prototype == null || baseData == null) {
				baseData = bathyscaphesData.FirstEntity;
				output = new Bathyscaphe(baseData, detailsData, acceleratorsData, this, paramsProvider);
			} else {
				output = new Bathyscaphe(prototype, baseData, detailsData, acceleratorsData, this, paramsProvider);
			}

			output.FastRecalculate();
			bathyscaphe.Value = output;
		}

		/// <summary>
		/// Ids that are missing from the configuration or lower than the current id are skipped.
		/// Matches are removed from locked so that no bathyscaphe sits in two lists.
		/// </summary>
		private void PutFromSaveToList(IEnumerable<JSONNode> save, List<Bathyscaphe> list) {
			foreach (var ids in save) {
				var 	id = ids.AsInt;
				var 	b = AllBathyscaphes.Where(bathyscaphe => bathyscaphe.Id == id).FirstOrDefault();

				if (b == null) {
					continue;
				}
				if (b.Id < Bathyscaphe.Id) {
					continue;
				}

				lockedBathyscaphes.Remove(b);
				list.Add(b);
			}
		}

		/// <summary>
		/// A new license is offered only once every unlocked bathyscaphe has been crafted and
		/// installed. For example, while bathyscaphe 4 is still not crafted, the pending value
		/// stays null.
		/// </summary>
		private void UpdateBathyscapheToUnlock() {
			if (NotCraftedBathyscaphes.Count == 0 && CraftedBathyscaphes.Count == 0) {
				bathyscapheToUnlock.Value = lockedBathyscaphes.Count > 0 ? lockedBathyscaphes[0] : null;
			} else {
				bathyscapheToUnlock.Value = null;
			}
		}

		private bool IsBathyscapheLicenseOverpriced() {
			var result = Bathyscaphe.Id < BathyscapheToUnlock.Id - 1;
			if (!result) {
				result = !(
					(Bathyscaphe.GetInstalledDetailMaxLevel() >= baseData.nextBathyscapheUnlockLevel) ||
					(Bathyscaphe.IsAllDetailsFullyUpgraded())
				);
			}
			return result;
		}

		/// <summary>
		/// Lower ids are swept out of all three lists into old, old is re-sorted, and then the
		/// pending unlock is refreshed.
		/// </summary>
		private void ToOldBathyscaphesBelowId(int id) {
			ToOldBathyscaphesBelowId(lockedBathyscaphes, id);
			ToOldBathyscaphesBelowId(notCraftedBathyscaphes, id);
			ToOldBathyscaphesBelowId(craftedBathyscaphes, id);

			oldBathyscaphes.Sort();

			UpdateBathyscapheToUnlock();
		}

		private void ToOldBathyscaphesBelowId(List<Bathyscaphe> list, int id) {
			// The loop iterates backward so that RemoveAt does not shift entries that have not
			// been visited yet.
			for (int i = list.Count - 1; i >= 0; i--) {
				var b = list[i];
				if (b.Id >= id) {
					continue;
				}
				list.RemoveAt(i);
				oldBathyscaphes.Add(b);
			}
		}

		private bool IsBathyscapheUnlocked(int bathyscapheId) {
			if (bathyscaphe.Value.Id == bathyscapheId) {
				return true;
			}

			if (HasBathyscapheWithIdInList(bathyscapheId, oldBathyscaphes)) {
				return true;
			}

			if (HasBathyscapheWithIdInList(bathyscapheId, notCraftedBathyscaphes)) {
				return true;
			}

			if (HasBathyscapheWithIdInList(bathyscapheId, craftedBathyscaphes)) {
				return true;
			}

			return false;
		}

		private bool HasBathyscapheWithIdInList(int id, List<Bathyscaphe> bathyscaphes) {
			foreach (var b in bathyscaphes) {
				if (b.Id == id) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns false when nothing is pending.
		/// </summary>
		private bool CanUnlockBathyscaphe(int bathyscapheId) {
			return BathyscapheToUnlock != null && BathyscapheToUnlock.Id == bathyscapheId;
		}

		/// <summary>
		/// Callers make sure a bathyscaphe is pending: the purchase paths check
		/// CanUnlockBathyscaphe, and ForceInstallBathyscaphe sets the pending value. Once the
		/// not-crafted list is non-empty, the refresh clears the pending value, and the subject
		/// fires after the lists are consistent.
		/// </summary>
		private void UnlockBathyscaphe(Block onSuccess) {
			var outputBathyscaphe = BathyscapheToUnlock;
			notCraftedBathyscaphes.Add(outputBathyscaphe);
			lockedBathyscaphes.Remove(outputBathyscaphe);

			UpdateBathyscapheToUnlock();

			onBathyscapheUnlocked.OnNext(outputBathyscaphe);

			onSuccess.SafeInvoke();
		}

		/// <summary>
		/// There is no refresh of the pending unlock here, since the crafted list is now non-empty
		/// and the pending value stays null.
		/// </summary>
		private void CraftBathyscaphe(Bathyscaphe bathyscaphe, Block onSuccess) {
			craftedBathyscaphes.Add(bathyscaphe);
			notCraftedBathyscaphes.Remove(bathyscaphe);

			onBathyscapheCrafted.OnNext(bathyscaphe);

			onSuccess.SafeInvoke();
		}

		private Bathyscaphe FindBathyscapheWithIdInList(
			int id, List<Bathyscaphe> bathyscaphes
		) {
			foreach (var bathyscaphe in bathyscaphes) {
				if (bathyscaphe.Id == id) {
					return bathyscaphe;
				}
			}

			return null;
		}

		/// <summary>
		/// Disposing the old subscription stops the previous bathyscaphe's detail installs from
		/// flagging a recalculation.
		/// </summary>
		private void OnBathyscapheChange(Bathyscaphe bathyscaphe) {
			if (bathyscapheSubscription != null) {
				bathyscapheSubscription.Dispose();
				bathyscapheSubscription = null;
			}

			bathyscapheSubscription = this.Bathyscaphe.OnDetailInstalled.Subscribe(_ => {
				NeedRecalculate = true;
			});
			NeedRecalculate = true;
		}
		#endregion // Private methods

		#region IBathyscapheCoreConnector implementation
		/// <summary>
		/// Requests from any instance other than the current one, such as copies, are dropped. The
		/// soft path returns without calling onFail, while the hard path calls it.
		/// </summary>
		void IBathyscapheCoreConnector.SpendSoftCurrency(
			Bathyscaphe bathyscaphe,
			CurrencyAmount softCurrenctAmount, CurrencyAmount hardCurrenctAmount,
			Block onSuccess, FailBlock onFail
		) {
			if (this.Bathyscaphe != bathyscaphe) {
				return;
			}

			repository.ShopingProvider.SpendSoftCurrency(
				softCurrenctAmount, hardCurrenctAmount,
				onSuccess, onFail
			);
		}

		/// <summary>
		/// Unlike CanUnlockBathyscapheBySoftCurrency, this accepts a balance equal to the price.
		/// </summary>
		public bool CanUnlockDetailBySoftCurrency(Detail detail) {
			return repository.ShopingProvider.CurrentSoftCurrency >=
					this.Bathyscaphe.GetUnlockSoftPriceForDetail(detail);
		}

		void IBathyscapheCoreConnector.SpendHardCurrency(
			Bathyscaphe bathyscaphe,
			CurrencyAmount amount, Block onSuccess, FailBlock onFail
		) {
			if (this.Bathyscaphe != bathyscaphe) {
				onFail.SafeInvoke();
				return;
			}

			repository.ShopingProvider.SpendHardCurrency(amount, onSuccess, onFail);
		}

		bool IBathyscapheCoreConnector.SpendResources(Bathyscaphe bathyscaphe, IDictionary<int, ResourceAmount> pack, bool withoutСhecking) {
			if (this.Bathyscaphe != bathyscaphe) {
				return false;
			}

			return ResourceStorage.SpendResourcePack(pack, withoutСhecking);
		}

		bool IBathyscapheCoreConnector.CanSpendResources(
			Bathyscaphe bathyscaphe, IDictionary<int, ResourceAmount> pack
		) {
			if (this.Bathyscaphe != bathyscaphe) {
				return false;
			}

			return ResourceStorage.CanSpendResourcePack(pack);
		}

		bool IBathyscapheCoreConnector.AllLicensesAreAvailable(
			Bathyscaphe bathyscaphe, IDictionary<int, ResourceAmount> pack
		) {
			if (this.Bathyscaphe != bathyscaphe) {
				return false;
			}

			return ResourceStorage.AllLicensesAreAvailable(pack);
		}

		CurrencyAmount IBathyscapheCoreConnector.GetPriceCraftDetailByHardCurrency(Bathyscaphe bathyscaphe, Detail detail) {
			if (this.Bathyscaphe != bathyscaphe) {
				return CurrencyAmount.zero;
			}

			return ResourceStorage.GetPricePurchaseResurces(detail.baseData.craftPack, true);
		}

		void IBathyscapheCoreConnector.Save(Bathyscaphe bathyscaphe) {
			if (this.Bathyscaphe != bathyscaphe) {
				return;
			}

			repository.SaveProvider.Save();
		}
		#endregion // IBathyscapheCoreConnector implementation

		#region IEncodable implementation
		/// <summary>
		/// Ids are written as strings and read back with AsInt. The locked and old lists are not
		/// saved, because they are rebuilt from the current id on load.
		/// </summary>
		JSONNode IEncodable.ToJSON() {
			return new JSONObject {
				[notCraftedKey] = notCraftedBathyscaphes.Select(b => b.Id.ToString()).ToJSONArray(),
				[craftedKey] = craftedBathyscaphes.Select(b => b.Id.ToString()).ToJSONArray(),
				[bathyscapheKey] = ((IEncodable) Bathyscaphe).ToJSON(),
				[resourceStorageKey] = ((IEncodable) ResourceStorage).ToJSON(),
				[oxygenStorageKey] = ((IEncodable) OxygenStorage).ToJSON(),
			};
		}
		#endregion // IEncodable implementation
		#endregion // Methods

		#region Models
		/// <summary>
		/// Configuration values for the module, parsed from one JSON node.
		/// </summary>
		public class Base {

			#region Fields
			public readonly float extractionSpeed;
			public readonly float resourcePerSecond;
			public readonly float resourceCapacity;
			public readonly float startResourceCapacity;
			public readonly float storageSlowdownFactor;
			public readonly float offlineSlowdownFactor;
			public readonly float detailLicenseSoftOverpriceFactor;
			public readonly float detailLicenseHardOverpriceFactor;
			public readonly float bathyscapheLicenseOverpriceFactor;
			public readonly int nextBathyscapheUnlockLevel;
			public readonly float maxSpeedFactor;
			public readonly OxygenStorage.Base airBase;
			#endregion

			#region Constructors
			/// <summary>
			/// With SimpleJSON, a missing key reads as 0 or false here. Note that extractionSpeed
			/// is filled from resource_per_second.
			/// </summary>
			public Base(JSONNode node) {
				extractionSpeed = node["resource_per_second"].AsFloat;
				resourceCapacity = node["resource_capacity"].AsFloat;
				startResourceCapacity = node["start_resource_capacity"].AsFloat;
				storageSlowdownFactor = node["storage_slowdown_factor"].AsFloat;
				offlineSlowdownFactor = node["offline_slowdown_factor"].AsFloat;
				detailLicenseSoftOverpriceFactor = node["detail_license_soft_overprice_factor"].AsFloat;
				detailLicenseHardOverpriceFactor = node["detail_license_hard_overprice_factor"].AsFloat;
				bathyscapheLicenseOverpriceFactor = node["bathyscaphe_license_overprice_factor"].AsFloat;
				nextBathyscapheUnlockLevel = node["next_bathyscaphe_unlock_level"].AsInt;
				maxSpeedFactor = node["max_speed_factor"].AsFloat;
				airBase = new OxygenStorage.Base(node["air"]);
			}
			#endregion
		}
		#endregion // Models
	}
}
