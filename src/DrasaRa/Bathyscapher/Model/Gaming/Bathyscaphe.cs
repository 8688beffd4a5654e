/*
 * Models one machine and moves its parts through a fixed lifecycle of lists. A part starts in
 * lockedDetails, and the lowest level of each type is offered in detailsToUnlock. Unlocking moves
 * it to notCraftedDetails, crafting moves it to craftedDetails, and installing swaps it with the
 * part of the same type, sending the replaced part and every lower-level part to oldDetails.
 * Purchases go through the core connector, which runs the lifecycle step only from its success
 * callback, and installs are saved through it. Parameter values are rebuilt in a two-step cycle:
 * PrepareForRecalculate resets the working values, then ApplyParameters publishes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorroLor.Utils.Collections;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters;
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Saving;

using SimpleJSON;

using UniRx;

using UnityEngine;

using TorroLor;

using DrasaRa.Bathyscapher.Model.Analytics;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
	/// <summary>
	///   A machine for extraction of minerals from the ground.
	/// </summary>
	public class Bathyscaphe : IEncodable, IComparable<Bathyscaphe>
	{
		#region keys

		/// <summary>
		/// ToJSON writes these keys and PrototypeFromJSON reads them back, so a save only loads if
		/// both use the same strings.
		/// </summary>
		private const string idKey                    = "id";
		private const string notCraftedDetailsKey     = "nt_crftd";
		private const string craftedDetailsKey        = "crftd";
		private const string installedDetailsKey      = "instlld";
		private const string acceleratorKey           = "acclrtr";
		private const string resourceCapacityParamKey = "rsrc_cpcty";
		private const string extractionSpeedParamKey  = "extrctn_spd";
		private const string acceleratorParamKey      = "acclrtr_prm";
		private const string powerParamKey            = "pwr_prm";

		#endregion

		/// <summary>
		/// Key of the id array read by ReplaceBasicParameters.
		/// </summary>
		private const string detailsKey   = "dtls";
		private const string holdKey      = "hld";
		private const string engineKey    = "engn";
		private const string boosterKey   = "bstr";
		private const string harvesterKey = "hrvstr";

		private const int VisualIdCount = 16;

		/// <summary>
		///   Controlling the battery
		/// </summary>
		private readonly BoolReactiveProperty magnetEnabled = new BoolReactiveProperty();

		/// <summary>
		///   We control the mining storage.
		/// </summary>
		private readonly BoolReactiveProperty extractionEnabled = new BoolReactiveProperty();

		/// <summary>
		///   Controlling the speed of the submarine
		/// </summary>
		private readonly Subject<bool> speedEnabled = new Subject<bool>();

		/// <summary>
		///   Series of submarine's details which are not avaiable for the crafting.
		/// </summary>
		private readonly List<Detail> lockedDetails = new List<Detail>();

		/// <summary>
		/// Rebuilt by UpdateUnlockList from lockedDetails, holding at most one detail per type: the
		/// lowest level still locked.
		/// </summary>
		private readonly List<Detail> detailsToUnlock    = new List<Detail>();
		/// <summary>
		/// Unlocked blueprints waiting to be crafted. UnlockDetail adds to it and CraftDetail
		/// removes from it.
		/// </summary>
		private readonly List<Detail> notCraftedDetails  = new List<Detail>();
		/// <summary>
		/// Crafted but not installed. InstallDetail takes its detail from here.
		/// </summary>
		private readonly List<Detail> craftedDetails     = new List<Detail>();
		/// <summary>
		/// InstallDetail swaps the detail of the same type, so lookups by type here return the
		/// single installed part of that type.
		/// </summary>
		private readonly List<Detail> installedDetails   = new List<Detail>();
		/// <summary>
		/// Parts replaced on install, plus any part whose level fell below the installed level of
		/// its type.
		/// </summary>
		private readonly List<Detail> oldDetails         = new List<Detail>();
		/// <summary>
		/// Every detail built from the catalog by the base constructor. The id, type and level
		/// lookups search this list, so an id not found here is ignored by the prototype and
		/// replace paths.
		/// </summary>
		private readonly List<Detail> allDetails         = new List<Detail>();
		private readonly Subject<Detail> onDetailInstalled = new Subject<Detail>();
		private readonly Subject<Detail> onDetailCrafted = new Subject<Detail>();
		private readonly Subject<Detail> onDetailUnlock = new Subject<Detail>();

		/// <summary>
		/// Set between PrepareForRecalculate and ApplyParameters. It makes a second prepare a no-op
		/// and an apply without a prepare a no-op.
		/// </summary>
		private bool onRecalculation;

		/// <summary>
		/// Spends currencies and resources, checks licences and saves after each install.
		/// </summary>
		private IBathyscapheCoreConnector coreConnector;
		/// <summary>
		/// Supplies the licence overprice factors and is handed to each parameter object.
		/// </summary>
		private BathyscapheDataMediator   dataMediator;
		
		/// <summary>
		/// Every public constructor reaches this one through chaining, and PrototypeFromJSON calls
		/// it directly, so the event and the default multiplier below are always set.
		/// </summary>
		private Bathyscaphe()
		{
			// Each install event is tested against IsAllDetailsFullyUpgraded, and one signal is
			// emitted only when no type has a higher level left. Subscribers see only installs
			// made after they subscribe.
			OnAllDetailsFullUpgraded = onDetailInstalled
				.Where(d => IsAllDetailsFullyUpgraded())
				.Select(d => (Null)null);

			MineralAccelerateValue = 1f;
		}

		/// <summary>
		/// The base data comes from the prototype, but none of its parameter state is reused: the
		/// accelerator and parameters are built fresh after the given details are applied.
		/// </summary>
		public Bathyscaphe(Bathyscaphe                     prototype,
		                   List<Detail>                    details,
		                   DetailsDataContainer            detailsBase,
		                   AcceleratorDataContainer        boostersBase,
		                   IBathyscapheCoreConnector       shoppingAdapter,
						   BathyscapheDataMediator dataMediator)
			: this(prototype.BaseData, detailsBase, boostersBase, shoppingAdapter, dataMediator)
		{
			// The given objects themselves go into the lists. Because the install is made with
			// null callbacks, a detail whose level is not above the installed one silently stays
			// crafted.
			foreach (Detail detail in details)
			{
				if (detail == null)
				{
					continue;
				}

				UnlockDetail(detail);
				CraftDetail(detail);
				InstallDetail(detail.Id, null, null);
			}

			Accelerator = new Accelerator(boostersBase
			                                  .GetById(BaseData.acceleratorId),
			                              dataMediator);

			ResourceCapacityParam =
				new ResourceCapacityParameter(this, dataMediator);
			ExtractionSpeedParam =
				new ExtractionSpeedParameter(this, dataMediator);
			AcceleratorParam = new AcceleratorParameter(this);
			PowerParam       = new PowerParameter(this, dataMediator);

			UpdateUnlockList();
		}

		/// <summary>
		///   New game creation.
		/// </summary>
		/// <param name="baseData">The basic parameters.</param>
		/// <param name="detailsBase">The details' dictionary.</param>
		/// <param name="boostersBase">The boosters dictionary.</param>
		/// <param name="dataMediator">The basic data' dictionary.</param>
		public Bathyscaphe(Base                            baseData,
		                   DetailsDataContainer            detailsBase,
		                   AcceleratorDataContainer        boostersBase,
		                   IBathyscapheCoreConnector       shoppingAdapter,
						   BathyscapheDataMediator dataMediator)
			: this()
		{
			// Level returns this Id, so the id also serves as the machine's level.
			Id              = baseData.Id;
			BaseData        = baseData;
			coreConnector = shoppingAdapter;
			this.dataMediator = dataMediator;

			// The four ids from DetailIds start out installed without passing through the other
			// lists.
			foreach (int detailId in BaseData.DetailIds)
			{
				Detail detail = new Detail(detailsBase.GetById(detailId));

				installedDetails.Add(detail);
				allDetails.Add(detail);
			}

			// Only catalog details for this machine are taken. At this point only installedDetails
			// is filled, so the recipe check skips just the starting parts and every other
			// matching detail becomes locked.
			foreach (Detail.Base detail in detailsBase)
			{
				if (detail.bathyscapheId != Id)
				{
					continue;
				}

				if (IsRecipeUnlocked(detail.Id))
				{
					continue;
				}

				Detail newDetail = new Detail(detail);
				lockedDetails.Add(newDetail);
				allDetails.Add(newDetail);
			}

			Accelerator = new Accelerator(boostersBase
			                                  .GetById(baseData.acceleratorId),
			                              dataMediator);

			// The parameters receive this instance, so they are created only after the detail
			// lists are filled.
			ResourceCapacityParam =
				new ResourceCapacityParameter(this, dataMediator);
			ExtractionSpeedParam =
				new ExtractionSpeedParameter(this, dataMediator);
			AcceleratorParam = new AcceleratorParameter(this);
			PowerParam       = new PowerParameter(this, dataMediator);

			// Seeds detailsToUnlock. Without this call nothing would be offered for unlocking
			// until the first unlock or install.
			UpdateUnlockList();
		}

		/// <summary>
		/// Restores progress from a prototype, usually one from PrototypeFromJSON whose details
		/// hold only ids. Each id is resolved to this instance's catalog Detail, and unknown ids
		/// are dropped. The lists are replayed in order notCrafted, crafted, installed, and each
		/// detail passes through every earlier step so it ends in the right list. Old details are
		/// not copied, because installs recompute them.
		/// </summary>
		public Bathyscaphe(Bathyscaphe                     prototype,
		                   Base                     baseData,
		                   DetailsDataContainer     detailsBase,
		                   AcceleratorDataContainer boostersBase,
		                   IBathyscapheCoreConnector       shoppingAdapter,
						   BathyscapheDataMediator dataMediator)
			: this(baseData, detailsBase, boostersBase, shoppingAdapter,
			       dataMediator)
		{
			foreach (Detail detail in prototype.notCraftedDetails)
			{
				Detail d = GetDetailWithId(detail.Id);
				if (d != null)
				{
					UnlockDetail(d);
				}
			}

			foreach (Detail detail in prototype.craftedDetails)
			{
				Detail d = GetDetailWithId(detail.Id);
				if (d != null)
				{
					UnlockDetail(d);
					CraftDetail(d);
				}
			}

			foreach (Detail detail in prototype.installedDetails)
			{
				Detail d = GetDetailWithId(detail.Id);
				// The starting parts are already installed, and a second install would fail the
				// level check, so they are skipped.
				if ((d != null) && !installedDetails.Contains(d))
				{
					UnlockDetail(d);
					CraftDetail(d);
					InstallDetail(d.Id, null, null);
				}
			}

			// Built from the same catalog data as the accelerator the base constructor created,
			// with the prototype's accelerator passed in as well.
			Accelerator = new Accelerator(Accelerator.baseData, dataMediator,
			                              prototype.Accelerator);

			ResourceCapacityParam =
				new ResourceCapacityParameter(this, dataMediator,
				                              prototype.ResourceCapacityParam);
			ExtractionSpeedParam =
				new ExtractionSpeedParameter(this, dataMediator,
				                             prototype.ExtractionSpeedParam);
			AcceleratorParam =
				new AcceleratorParameter(this, prototype.AcceleratorParam);
			PowerParam =
				new PowerParameter(this, dataMediator, prototype.PowerParam);
		}

		public Base BaseData { get; private set; }

		public int Id { get; private set; }

		public int Level
		{
			get
			{
				return Id;
			}
		}

		/// <summary>
		///   Preliminary value
		/// </summary>
		public bool MagnetEnabledRecalc { get; set; }

		/// <summary>
		///   Preliminary value
		/// </summary>
		public bool ExtractionEnabledRecalc { get; set; }

		/// <summary>
		///   Preliminary value
		/// </summary>
		public bool  SpeedEnabledRecalc            { get; set; }
		/// <summary>
		/// Reset to 1 by PrepareForRecalculate and copied to MineralAccelerateValue by
		/// ApplyParameters.
		/// </summary>
		public float MineralAccelerateValueRecalc    { get; set; }
		public float BigMineralAccelerateValueRecalc { get; set; }

		#region enabled

		/// <summary>
		///   Controlling the battery.
		/// </summary>
		public IReadOnlyReactiveProperty<bool> MagnetEnabled
		{
			get
			{
				return magnetEnabled;
			}
		}

		/// <summary>
		///   We control the mining storage.
		/// </summary>
		public IReadOnlyReactiveProperty<bool> ExtractionEnabled
		{
			get
			{
				return extractionEnabled;
			}
		}

		/// <summary>
		///   Controlling the speed of the submarine.
		/// </summary>
		public IObservable<bool> SpeedEnabled
		{
			get
			{
				return speedEnabled;
			}
		}

		/// <summary>
		/// Starts at 1 from the private constructor. BigMineralAccelerateValue gets a value only
		/// when ApplyParameters runs.
		/// </summary>
		public float MineralAccelerateValue { get; private set; }

		public float BigMineralAccelerateValue { get; private set; }

		#endregion

		public Accelerator Accelerator { get; private set; }

		/// <summary>
		///   The set of submarine's details which are unavailable for the
		///   crafting and which will be unlocked in the next turn.
		/// </summary>
		public IList<Detail> DetailsToUnlock
		{
			get
			{
				return detailsToUnlock.ToImmutable();
			}
		}

		/// <summary>
		///   The set of blueprints of the submarine's details which is available
		///   for the crafting but which aren't built.
		/// </summary>
		public IList<Detail> NotCraftedDetails
		{
			get
			{
				return notCraftedDetails.ToImmutable();
			}
		}

		/// <summary>
		///   The set of fully-builded submarine's details.
		/// </summary>
		public IList<Detail> CraftedDetails
		{
			get
			{
				return craftedDetails.ToImmutable();
			}
		}

		public IList<Detail> InstalledDetails
		{
			get
			{
				return installedDetails.ToImmutable();
			}
		}

		/// <summary>
		/// Replaced installed parts and lower-level leftovers moved here by InstallDetail.
		/// </summary>
		public IList<Detail> OldDetails
		{
			get
			{
				return oldDetails.ToImmutable();
			}
		}

		public IList<Detail> AllDetails
		{
			get
			{
				return allDetails.ToImmutable();
			}
		}

		/// <summary>
		/// First installed detail of the type, or null if none is installed.
		/// </summary>
		public Detail Hold
		{
			get
			{
				return FindDetailWithTypeInList(DetailType.Hold,
				                                installedDetails);
			}
		}

		public Detail Engine
		{
			get
			{
				return FindDetailWithTypeInList(DetailType.Engine,
				                                installedDetails);
			}
		}

		public Detail Booster
		{
			get
			{
				return FindDetailWithTypeInList(DetailType.Booster,
				                                installedDetails);
			}
		}

		public Detail Harvester
		{
			get
			{
				return FindDetailWithTypeInList(DetailType.Harvester,
				                                installedDetails);
			}
		}

		#region parameters

		/// <summary>
		///   Battery capacity parameter.
		/// </summary>
		public ResourceCapacityParameter ResourceCapacityParam { get; private set; }

		/// <summary>
		///   Mining speed parameter.
		/// </summary>
		public ExtractionSpeedParameter ExtractionSpeedParam { get; private set; }

		public AcceleratorParameter AcceleratorParam { get; private set; }

		public PowerParameter PowerParam { get; private set; }

		#endregion

		/// <summary>
		///   A submarine's detail availability event.
		/// </summary>
		public IObservable<Detail> OnDetailInstalled
		{
			get
			{
				return onDetailInstalled;
			}
		}

		public IObservable<Detail> OnDetailCrafted
		{
			get
			{
				return onDetailCrafted;
			}
		}

		public IObservable<Detail> OnDetailUnlock
		{
			get
			{
				return onDetailUnlock;
			}
		}

		public IObservable<Null> OnAllDetailsFullUpgraded
		{
			get;
			private set;
		}

		/// <summary>
		///   Construct submarine from prototype.
		/// </summary>
		/// <param name="json">Prototype.</param>
		/// <returns>Submarin.</returns>
		public static Bathyscaphe PrototypeFromJSON(JSONNode json)
		{
			// Returns null for a missing node or a node whose tag is None. The result has only
			// ids, id-only details and parameters: BaseData, allDetails and both connectors stay
			// unset. It works only as the prototype argument of the constructor that resolves ids
			// against the catalog.
			if ((json == null) || json.Tag == JSONNodeType.None)
			{
				return null;
			}

			Bathyscaphe result = new Bathyscaphe();

			result.Id = json[idKey].AsInt;

			ParseDetailsFromJSON(json[notCraftedDetailsKey].Children,
			                     result.notCraftedDetails);

			ParseDetailsFromJSON(json[craftedDetailsKey].Children,
			                     result.craftedDetails);

			ParseDetailsFromJSON(json[installedDetailsKey].Children,
			                     result.installedDetails);

			result.Accelerator = Accelerator.FromJSON(json[acceleratorKey]);
			result.ResourceCapacityParam =
				new ResourceCapacityParameter(json[resourceCapacityParamKey]);
			result.ExtractionSpeedParam =
				new ExtractionSpeedParameter(json[extractionSpeedParamKey]);
			result.AcceleratorParam =
				new AcceleratorParameter(json[acceleratorParamKey]);
			result.PowerParam = new PowerParameter(json[powerParamKey]);

			return result;
		}

		private static void ParseDetailsFromJSON(IEnumerable<JSONNode> nodes,
		                                         List<Detail> list)
		{
			foreach (JSONNode node in nodes)
			{
				// Each array element is read with AsInt, so the string ids written by ToJSON parse
				// back to numbers.
				list.Add(new Detail(node.AsInt));
			}
		}

		/// <summary>
		///   Time for submarine's moving for the given step.
		/// </summary>
		/// <param name="range">The distance of the given step.</param>
		/// <returns>Required time.</returns>
		public float CalculateTimeToProcess(float range)
		{
			return Accelerator.CalculateTimeToProcess(range);
		}

		public void Tick(float dt)
		{
			Accelerator.Tick(dt);
		}

		public Detail GetDetailWithId(int id)
		{
			foreach (Detail detail in allDetails)
			{
				if (detail.Id == id)
				{
					return detail;
				}
			}

			return null;
		}

		/// <summary>
		/// Expects an installed detail of the type and returns the next level above it that is not
		/// already crafted. Example: engine level 2 is installed, level 3 is crafted and level 4 is
		/// not, so 3 is skipped and 4 is returned. If a level is missing from the catalog, the
		/// lookup yields null, the loop ends and null is returned.
		/// </summary>
		public Detail GetNextIntalledDetail(DetailType type)
		{
			if (IsDetailFullyUpgraded(type))
			{
				return null;
			}

			Detail installedDetail      = GetInstalledDetail(type);
			Detail nextInstalledDetail =
				GetDetailWithTypeAndLevel(type, installedDetail.Level + 1);

			while (craftedDetails.Contains(nextInstalledDetail))
			{
				nextInstalledDetail =
					GetDetailWithTypeAndLevel(type,
					                          nextInstalledDetail.Level + 1);

				if (nextInstalledDetail == null)
				{
					return null;
				}
			}

			return nextInstalledDetail;
		}

		/// <summary>
		/// Returns the first match in allDetails, or null.
		/// </summary>
		public Detail GetDetailWithTypeAndLevel(DetailType type, int level)
		{
			foreach (Detail detail in allDetails)
			{
				if ((detail.Type == type) && (detail.Level == level))
				{
					return detail;
				}
			}

			return null;
		}

		public Detail GetDetailToUnlockWithType(DetailType type)
		{
			// Holds at most one detail per type, so this returns the only candidate.
			foreach (Detail detail in detailsToUnlock)
			{
				if (detail.Type == type)
				{
					return detail;
				}
			}

			return null;
		}

		/// <summary>
		///   Получить деталь с заданным типом, из компонентов, установленных на
		///   батискаф.
		/// </summary>
		/// <param name="type">
		///   Тип детали.
		/// </param>
		public Detail GetInstalledDetail(DetailType type)
		{
			foreach (Detail detail in installedDetails)
			{
				if (detail.Type == type)
				{
					return detail;
				}
			}

			return null;
		}

		/// <summary>
		///   Получить максимальный уровень установленных компонентов.
		/// </summary>
		/// <returns>
		///   Максимальный уровень установленных деталей.
		/// </returns>
		public int GetInstalledDetailMaxLevel()
		{
			// Starting at 1 means an empty list, or a list with levels of 1 or less, gives 1.
			int maxLevel = 1;

			foreach (Detail d in installedDetails)
			{
				if (d.Level > maxLevel)
				{
					maxLevel = d.Level;
				}
			}

			return maxLevel;
		}

		public bool IsAllDetailsFullyUpgraded()
		{
			if (!IsDetailFullyUpgraded(DetailType.Booster))
			{
				return false;
			}

			if (!IsDetailFullyUpgraded(DetailType.Hold))
			{
				return false;
			}

			if (!IsDetailFullyUpgraded(DetailType.Engine))
			{
				return false;
			}

			if (!IsDetailFullyUpgraded(DetailType.Harvester))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A type counts as fully upgraded when no detail of it in allDetails has a higher level
		/// than the installed one. This needs an installed detail of that type.
		/// </summary>
		public bool IsDetailFullyUpgraded(DetailType type)
		{
			Detail installedDetail = GetInstalledDetail(type);

			foreach (Detail detail in allDetails)
			{
				if ((detail.Type == type) &&
				    (detail.Level > installedDetail.Level))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		///   Получить максимальный уровень детали с данным типом.
		/// </summary>
		/// <param name="type">Тип детали.</param>
		/// <returns>
		///   Максимальный уровень детали с данным типом. 1, если детали данного
		///   типа нет.
		/// </returns>
		public int GetDetailTypeMaxLevel(DetailType type)
		{
			// Example: hold details at levels 1, 3 and 2 give 3. With no hold details the result
			// is the starting 1.
			int maxLevel = 1;

			foreach (Detail d in allDetails)
			{
				if (d.Type == type)
				{
					maxLevel = Math.Max(maxLevel, d.Level);
				}
			}

			return maxLevel;
		}

		/// <summary>
		///   Get information: was the license purchased or not.
		/// </summary>
		/// <param name="detail">Submarine's detail.</param>
		/// <returns>Есть ли лицензия на чертеж.</returns>
		public bool IsDetailLicenseOverpriced(Detail detail)
		{
			// True only for the detail currently offered for its type, while another detail of the
			// same type sits unlocked but uncrafted. Example: hold level 3 is waiting to unlock
			// while hold level 2 is in notCraftedDetails.
			if (!detailsToUnlock.Contains(detail))
			{
				return false;
			}

			foreach (Detail d in notCraftedDetails)
			{
				if (d.Type == detail.Type)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		///   Find out if the submarine's detail is crafted
		/// </summary>
		/// <param name="detail">Submarine's detail</param>
		/// <returns>True if the detail is crafted.</returns>
		public bool IsDetailCrafted(Detail detail)
		{
			if (detail == null)
			{
				return false;
			}

			// An installed detail counts as crafted even though InstallDetail removed it from
			// craftedDetails. Old details return false.
			if (IsDetailInstalled(detail))
			{
				return true;
			}

			return FindDetailWithIdInList(detail.Id, craftedDetails) != null;
		}

		/// <summary>
		///   Find out is the submarine's detail outdated.
		/// </summary>
		/// <param name="detail">The submarine's detail.</param>
		/// <returns>True if the detail is outdated.</returns>
		public bool IsOldDetail(Detail detail)
		{
			if (detail == null)
			{
				return false;
			}

			return FindDetailWithIdInList(detail.Id, oldDetails) != null;
		}

		public bool IsDetailInstalled(Detail detail)
		{
			if (detail == null)
			{
				return false;
			}

			// Compared by id against the installed detail of the same type. This needs one to
			// exist.
			return GetInstalledDetail(detail.Type).Id == detail.Id;
		}

		public bool IsLockedDetail(Detail detail)
		{
			if (detail == null)
			{
				return false;
			}

			return FindDetailWithIdInList(detail.Id, lockedDetails) != null;
		}

		public CurrencyAmount GetUnlockSoftPriceForDetail(Detail detail)
		{
			if (detail == null)
			{
				return CurrencyAmount.zero;
			}

			CurrencyAmount unlockCost = detail.baseData.unlockSoftPrice;
			// The factor applies only when the licence is overpriced and the factor is at least 1.
			// Example: a base price of 100 becomes 150 with factor 1.5, and stays 100 with factor
			// 0.8.
			if (IsDetailLicenseOverpriced(detail) && (dataMediator.DetailLicenseSoftOverpriceFactor >= 1f))
			{
				unlockCost *= 
					dataMediator.DetailLicenseSoftOverpriceFactor;
			}

			return unlockCost;
		}

		public CurrencyAmount GetUnlockHardPriceForDetail(Detail detail)
		{
			if (detail == null)
			{
				return CurrencyAmount.zero;
			}

			CurrencyAmount unlockCost = detail.baseData.unlockHardPrice;
			if (IsDetailLicenseOverpriced(detail) && (dataMediator.DetailLicenseHardOverpriceFactor >= 1f))
			{
				unlockCost *= dataMediator.DetailLicenseHardOverpriceFactor;
			}

			return unlockCost;
		}

		public void UnlockDetailBySoftCurrency(int         detailId,
		                                       Block       onSuccess = null,
		                                       FailBlock   onFail = null)
		{
			// Only the detail currently offered in detailsToUnlock can be bought. Any other id
			// fails at once.
			Detail detail =
				FindDetailWithIdInList(detailId, detailsToUnlock);

			if (detail == null)
			{
				onFail.SafeInvoke();
				return;
			}

			// Both the soft and the hard price are passed, and the unlock runs only inside the
			// success callback.
			coreConnector.SpendSoftCurrency(this,
			                                GetUnlockSoftPriceForDetail(detail),
			                                GetUnlockHardPriceForDetail(detail),
			                                () =>
			                                {
										        UnlockDetail(detail,
										                     () =>
										                     {
										                         AnalyticsManager.Instance.UnlockDetail(detail, 
										                            false);
										                         onSuccess.SafeInvoke();					                         
										                     });
			                                },
			                                onFail);
		}

		public void UnlockDetailByHardCurrency(int       detailId,
		                                       Block     onSuccess = null,
		                                       FailBlock onFail = null)
		{
			Detail detail =
				FindDetailWithIdInList(detailId, detailsToUnlock);

			if (detail == null)
			{
				onFail.SafeInvoke();
				return;
			}

			CurrencyAmount amount = this.GetUnlockHardPriceForDetail(detail);

			coreConnector.SpendHardCurrency(this,
			                                amount,
			                                () =>
			                                {
										        // Unlike the soft path, onSuccess runs before the
										        // analytics calls.
										        UnlockDetail(detail, () =>
										        {
										            onSuccess.SafeInvoke();
                                                    AnalyticsManager.Instance.UnlockDetail(detail, 
										                true);
										            AnalyticsManager.Instance.UnlockDetailByHardCurrency(amount);
										        });
			                                },
			                                onFail);
		}

		public bool CanCraftDetailByResources(Detail detail)
		{
			if (detail == null)
			{
				return false;
			}
			// Needs both enough resources and all licences for the craft pack.
			return coreConnector.CanSpendResources(this, detail.baseData.craftPack) &&
			       coreConnector.AllLicensesAreAvailable(this,
			                                             detail.baseData.craftPack);
		}

		public void CraftDetailByResources(int       detailId,
		                                   Block     onSuccess = null,
		                                   FailBlock onFail = null)
		{
			Detail detail =
				FindDetailWithIdInList(detailId, notCraftedDetails);
			
			if (detail == null)
			{
				onFail.SafeInvoke();
				return;
			}

			// Unlike the currency paths, the spend returns its result at once, and the craft
			// happens only on true.
			if (coreConnector.SpendResources(this,
			                                 detail.baseData.craftPack,
			                                 false))
			{
				CraftDetail(detail, () =>
				{
					AnalyticsManager.Instance.CraftDetail(detail,
					                                      AnalyticsManager.CraftingType.ForResources);
					onSuccess.SafeInvoke();
                });
			}
			else
			{
				onFail.SafeInvoke();
			}
		}

		public bool CanCraftDetailByHardCurrency(Detail detail)
		{
			if (detail == null)
			{
				return false;
			}
			// Only the licences are checked here, not whether the hard price can be paid.
			return 
				coreConnector.AllLicensesAreAvailable(this, 
				                                      detail.baseData.craftPack);
		}

		public void CraftDetailByHardCurrency(int       detailId,
		                                      Block     onSuccess = null,
		                                      FailBlock onFail = null)
		{
			Detail detail =
				FindDetailWithIdInList(detailId, notCraftedDetails);
			
			if (detail == null)
			{
				onFail.SafeInvoke();
				return;
			}

			coreConnector.SpendHardCurrency(this,
			                                detail.baseData.craftHardPrice,		                                
			                                () =>
			                                {
										        CraftDetail(detail, () =>
						                        {
						                            AnalyticsManager.Instance.CraftDetail(detail,
						                                                                  AnalyticsManager.CraftingType.ForHardCurrency);
						                            onSuccess.SafeInvoke();
		                                        });
			                                },
			                                onFail);
		}

		public void CraftDetailWithPurchaseOfResources(int       detailId,
		                                               Block     onSuccess = null,
		                                               FailBlock onFail = null)
		{
			Detail detail =
				FindDetailWithIdInList(detailId, notCraftedDetails);

			if (detail == null)
			{
				onFail.SafeInvoke();
				return;
			}

			// The hard price comes from the connector. Resources are spent with the flag set to
			// true inside the success callback, and then the detail is crafted.
			CurrencyAmount priceHardCurrency = this.coreConnector.GetPriceCraftDetailByHardCurrency(this,
			                                                                                       detail);
			
			this.coreConnector.SpendHardCurrency(this, priceHardCurrency, () => {
					this.coreConnector.SpendResources(this, detail.baseData.craftPack, true);
					CraftDetail(detail, () =>
					{
					    AnalyticsManager.Instance.CraftDetail(detail, 
					        AnalyticsManager.CraftingType.PurchaseOfAllResources);
					    onSuccess.SafeInvoke();
                    });
			}, onFail);
		}

		public void CraftDetailFromReward(ChestReward reward)
		{
			if ((reward == null) || !reward.HasDetailReward)
			{
				return;
			}

			Detail detail =
				allDetails.Find(d => d.Id == reward.DetailId);

			if (detail == null)
			{
				return;
			}

			// Crafting is checked before unlocking. A detail offered in detailsToUnlock is only
			// unlocked and ends in notCraftedDetails, while an uncrafted one becomes crafted.
			// Locked details that are not offered stay unchanged.
			if (notCraftedDetails.Contains(detail))
			{
				CraftDetail(detail);
			}

			if (detailsToUnlock.Contains(detail))
			{
				UnlockDetail(detail);
			}
		}

		public void CraftPackDetails(IList<Detail> details)
		{
			// Each detail is unlocked and then crafted, so an offered detail ends up crafted.
			// Because an unlock refreshes detailsToUnlock, a pack listing hold level 2 then level
			// 3 processes both. Listed the other way round, level 3 is skipped because it is not
			// yet offered.
			foreach (Detail detail in details)
			{
				if (detail == null)
				{
					continue;
				}

				if (detailsToUnlock.Contains(detail))
				{
					UnlockDetail(detail);
				}

				if (notCraftedDetails.Contains(detail))
				{
					CraftDetail(detail);
				}
			}
		}

		/// <summary>
		///   Update corpus.
		/// </summary>
		/// <param name="detailId">Detail's id.</param>
		/// <param name="onSuccess">On success</param>
		/// <param name="onFail">On failure</param>
		public void InstallDetail(int detailId, Block onSuccess, FailBlock onFail)
		{
			Detail detail =
				FindDetailWithIdInList(detailId, craftedDetails);

			if (detail == null)
			{
				onFail.SafeInvoke();
				return;
			}

			Detail installedDetail =
				FindDetailWithTypeInList(detail.Type,
				                         installedDetails);

			// Install only strictly higher levels. An equal or lower level fails.
			if ((installedDetail != null) &&
			    (installedDetail.Level >= detail.Level))
			{
				onFail.SafeInvoke();
				return;
			}

			// The new detail is added before the old one is removed. Removing null when nothing
			// was installed changes nothing.
			installedDetails.Add(detail);

			installedDetails.Remove(installedDetail);
			craftedDetails.Remove(detail);
			
			if (installedDetail != null)
			{
				oldDetails.Add(installedDetail);
			}

			// Example: engine level 2 is installed and level 4 replaces it. Level 2 and any level
			// 3 engine in the locked, uncrafted or crafted lists move to oldDetails, and then the
			// unlock offer is rebuilt.
			UpdateOldDetailsList();

			// Saved before onSuccess and the install event, so listeners run after the new state
			// is stored.
			coreConnector.Save(this);

			onSuccess.SafeInvoke();
			onDetailInstalled.OnNext(detail);
		}

		public void FastRecalculate()
		{
			// If a recalculation was already open, prepare is skipped and the values written so
			// far are published. Otherwise the defaults are published.
			PrepareForRecalculate();
			ApplyParameters();
		}

		public void PrepareForRecalculate()
		{
			// A second call keeps values already written instead of resetting them.
			if (onRecalculation)
			{
				return;
			}

			onRecalculation = true;

			MagnetEnabledRecalc          = false;
			ExtractionEnabledRecalc      = false;
			SpeedEnabledRecalc           = false;
			MineralAccelerateValueRecalc = 1f;
			BigMineralAccelerateValueRecalc = 1f;

			ResourceCapacityParam.OnRecalculation = true;
			ExtractionSpeedParam.OnRecalculation  = true;
			AcceleratorParam.OnRecalculation      = true;
			PowerParam.OnRecalculation            = true;
		}

		public void ApplyParameters()
		{
			if (!onRecalculation)
			{
				return;
			}

			onRecalculation = false;

			// The two reactive properties notify only on change, while the speed subject emits on
			// every apply.
			this.magnetEnabled.Value = MagnetEnabledRecalc;
			this.extractionEnabled.Value = ExtractionEnabledRecalc;
			speedEnabled.OnNext(SpeedEnabledRecalc);
			MineralAccelerateValue       = MineralAccelerateValueRecalc;
			BigMineralAccelerateValue         = BigMineralAccelerateValueRecalc;

			ResourceCapacityParam.OnRecalculation = false;
			ExtractionSpeedParam.OnRecalculation  = false;
			AcceleratorParam.OnRecalculation      = false;
			PowerParam.OnRecalculation            = false;

			// Called after the parameter flags are cleared, so the accelerator reads the
			// parameter's final values.
			Accelerator.SetDataFromParam(AcceleratorParam);
		}

		public int CompareTo(Bathyscaphe other)
		{
			// Sorts by Id ascending. A null argument gives -1, so this instance orders before
			// null.
			return other == null ? -1 : (Id - other.Id);
		}

		/// <summary>
		/// Does nothing when the details key is absent. Each known id is then pushed through
		/// unlock, craft and install. Unknown and installed ids are skipped, and ids below the
		/// installed level remain crafted.
		/// </summary>
		public void ReplaceBasicParameters(JSONNode data)
		{
			if (data[detailsKey] == null)
			{
				return;
			}

			// The ids are copied out first and then applied in array order.
			JSONArray arr = data[detailsKey].AsArray;
			int[] detailsIds = new int[arr.Count];
			for (int i = 0; i < detailsIds.Length; i++)
			{
				detailsIds[i] = arr[i].AsInt;
			}

			// Example: engine ids for levels 2 then 3 both install, and level 2 moves to old when
			// level 3 replaces it.
			foreach (int detailId in detailsIds)
			{
				Detail d = GetDetailWithId(detailId);

				if ((d == null) || installedDetails.Contains(d))
				{
					continue;
				}

				UnlockDetail(d);
				CraftDetail(d);
				InstallDetail(d.Id, null, null);
			}
		}

		private void UpdateOldDetailsList()
		{
			// Indexed by the numeric value of the type, so every type value must be below
			// DetailsTypeValuesCount.
			Detail[] installedByType =
				new Detail[DetailsUtils.DetailsTypeValuesCount];
			foreach (Detail d in installedDetails)
			{
				installedByType[(int)d.Type] = d;
			}

			CheckListForOldDetails(lockedDetails, installedByType);
			CheckListForOldDetails(notCraftedDetails, installedByType);
			CheckListForOldDetails(craftedDetails, installedByType);

			// Sweeping can remove locked details, so the unlock offer is rebuilt afterwards.
			UpdateUnlockList();
		}

		private void CheckListForOldDetails(List<Detail> details,
		                                    Detail[]     installedByType)
		{
			for (int i = 0; i < details.Count; i++)
			{
				Detail detail            = details[i];
				Detail installedDetail = installedByType[(int)detail.Type];
				if (installedDetail == null)
				{
					continue;
				}

				// A detail at the same level as the installed one is kept.
				if (detail.Level >= installedDetail.Level)
				{
					continue;
				}

				oldDetails.Add(detail);
				details.RemoveAt(i);
				// Removing at i shifts the next item into slot i, so the index steps back to check
				// it.
				--i;
			}
		}

		private void UpdateUnlockList()
		{
			detailsToUnlock.Clear();
			Detail[] newDetailsByType =
				new Detail[DetailsUtils.DetailsTypeValuesCount];

			foreach (Detail detail in lockedDetails)
			{
				int        t         = (int)detail.Type;
				Detail detailByType = newDetailsByType[t];

				// Keeps the lowest level per type, and the first one seen on a tie. Example:
				// locked hold levels 3 and 4 plus engine level 2 offer hold 3 and engine 2.
				if ((detailByType == null) || (detailByType.Level > detail.Level))
				{
					newDetailsByType[t] = detail;
				}
			}

			for (int i = 0; i < newDetailsByType.Length; ++i)
			{
				Detail detail = newDetailsByType[i];
				if (detail == null)
				{
					continue;
				}

				detailsToUnlock.Add(detail);
			}
		}

		/// <summary>
		///   Check the package's details: are them already unlocked?
		/// </summary>
		/// <param name="id">Detail's id.</param>
		/// <returns>True if the detail is already unlocked.</returns>
		private bool IsRecipeUnlocked(int id)
		{
			// lockedDetails is not checked, so a locked detail counts as not unlocked.
			if (HasDetailWithIdInList(id, notCraftedDetails))
			{
				return true;
			}

			if (HasDetailWithIdInList(id, craftedDetails))
			{
				return true;
			}

			if (HasDetailWithIdInList(id, installedDetails))
			{
				return true;
			}

			return HasDetailWithIdInList(id, oldDetails);
		}

		private bool HasDetailWithIdInList(int id, List<Detail> details)
		{
			foreach (Detail detail in details)
			{
				if (detail.Id == id)
				{
					return true;
				}
			}

			return false;
		}

		private Detail FindDetailWithIdInList(int       detailId,
		                                      List<Detail> list)
		{
			foreach (Detail detail in list)
			{
				if (detail.Id == detailId)
				{
					return detail;
				}
			}

			return null;
		}

		private Detail FindDetailWithTypeInList(DetailType type,
		                                        List<Detail> list)
		{
			foreach (Detail detail in list)
			{
				if (detail.Type == type)
				{
					return detail;
				}
			}

			return null;
		}

		private void UnlockDetail(Detail detail, Block onSuccess = null)
		{
			// The detail is not checked against any list before it is moved.
			notCraftedDetails.Add(detail);
			lockedDetails.Remove(detail);

			// The offer is rebuilt before the event fires, so subscribers see the next detail
			// already offered.
			UpdateUnlockList();

			onDetailUnlock.OnNext(detail);

			onSuccess.SafeInvoke();
		}

		private void CraftDetail(Detail detail, Block onSuccess = null)
		{
			// The unlock offer is not touched, because crafting cannot change lockedDetails.
			craftedDetails.Add(detail);
			notCraftedDetails.Remove(detail);
			onDetailCrafted.OnNext(detail);

			onSuccess.SafeInvoke();
		}

		#region parse to JSON

		JSONNode IEncodable.ToJSON()
		{
			// Ids are written as strings. The locked, old and offered lists are not saved, because
			// loading through the prototype constructor rebuilds them.
			return new JSONObject
			{
				// Constants
				{ idKey, Id },

				// Recipes
				{
					notCraftedDetailsKey,
					notCraftedDetails.Select(d => d.Id.ToString()).ToJSONArray()
				},
				{
					craftedDetailsKey,
					craftedDetails.Select(d => d.Id.ToString()).ToJSONArray()
				},
				{
					installedDetailsKey,
					installedDetails.Select(d => d.Id.ToString()).ToJSONArray()
				},

				// Parameters
				{ acceleratorKey, ((IEncodable)Accelerator).ToJSON() },
				{ resourceCapacityParamKey, ((IEncodable)ResourceCapacityParam).ToJSON() },
				{ extractionSpeedParamKey, ((IEncodable)ExtractionSpeedParam).ToJSON() },
				{ acceleratorParamKey, ((IEncodable)AcceleratorParam).ToJSON() },
				{ powerParamKey, ((IEncodable)PowerParam).ToJSON() }
			};
		}

		#endregion

		#region nested classes

		/// <summary>
		///   Submarine's essential parameters.
		/// </summary>
		public  class Base : BaseEntity
		{
			/// <summary>
			/// Read from a catalog node whose Id comes from the BaseEntity base.
			/// </summary>
			public readonly int visualId;
			public readonly string name;
			public readonly int engineId;
			public readonly int holdId;
			public readonly int harvesterId;
			public readonly int boosterId;
			public readonly int acceleratorId;

			public readonly CurrencyAmount softCost;
			public readonly CurrencyAmount hardCost;
			public readonly IDictionary<int, ResourceAmount> craftPack;
			public readonly CurrencyAmount craftHardCost;

			private int[] detailsId;

			public Base(JSONNode node)
				: base(node)
			{
				visualId =  node["visual_id"].AsInt;
				// The name is derived from the Id, not read from the node.
				name = string.Format("BATHYSCAPHE_{0}", Id);

				acceleratorId = node["accelerator"].AsInt;

				JSONNode equipments = node["equipments"];
				engineId   = equipments["engine"].AsInt;
				holdId     = equipments["hold"].AsInt;
				harvesterId = equipments["harvester"].AsInt;
				boosterId  = equipments["booster"].AsInt;

				softCost   = new CurrencyAmount(node["coins"].AsDouble);
				hardCost = new CurrencyAmount(node["crystals"].AsDouble);
				craftHardCost = new CurrencyAmount(node["craft"].AsDouble);

				Dictionary<int, ResourceAmount> craftPack =
					new Dictionary<int, ResourceAmount>();

				JSONNode blueprint = node["blueprint"];
				// Each blueprint key is parsed as an int resource id. A non-numeric key makes
				// int.Parse throw.
				foreach (var pair in blueprint.ChildsWithKeys)
				{
					craftPack[int.Parse(pair.Key)] =
						new ResourceAmount(pair.Value.AsFloat);
				}

				this.craftPack = craftPack.ToImmutable();
			}

			/// <summary>
			/// Built on first access and cached, in the order engine, hold, harvester, booster.
			/// </summary>
			public int[] DetailIds
			{
				get
				{
					if (detailsId == null)
					{
						detailsId = new[]
						{
							engineId,
							holdId,
							harvesterId,
							boosterId
						};
					}

					return detailsId;
				}
			}
		}

		#endregion
	}
}
