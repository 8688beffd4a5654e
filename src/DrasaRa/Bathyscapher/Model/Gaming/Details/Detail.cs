/*
 * Holds detail data read from configuration. Detail.Base parses one JSON entry into stats, prices,
 * a craft blueprint and reward and purchase coefficients. Detail wraps a Base, exposes its values
 * and builds localization keys from the detail type. DetailsUtils gives a color per detail type
 * and a cached count of DetailType names.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using TorroLor.Utils.Collections;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using SimpleJSON;
using JetBrains.Annotations;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

namespace DrasaRa.Bathyscapher.Model.Gaming.Details
{
	public class Detail
	{
		public class Base : BaseEntity
		{
			public readonly string name;
			public readonly DetailType type;
			public readonly int bathyscapheId;
			public readonly float power;
			public readonly float weight;
			public readonly int level;
			public readonly CurrencyAmount unlockSoftPrice;
			public readonly CurrencyAmount unlockHardPrice;
			public readonly CurrencyAmount craftHardPrice;
			
			public IDictionary<int, ResourceAmount> craftPack;

			public readonly float coefficientOfReward;
			public readonly float coefficientOfPurchase;

			public Base(JSONNode node) : base(node)
			{
				// Example: id 7 gives DETAIL_7.
				name = string.Format("DETAIL_{0}", Id);
				type = (DetailType)node["type"].AsInt;
				bathyscapheId = node["require"].AsInt;
				power = node["power"].AsFloat;
				weight = node["weight"].AsFloat;
				level = node["level"].AsInt;

				unlockSoftPrice = new CurrencyAmount(node["coins"].AsDouble);
				unlockHardPrice = new CurrencyAmount(node["crystals"].AsDouble);
				craftHardPrice = new CurrencyAmount(node["craft"].AsDouble);
				
				JSONNode bluePrint = node["blueprint"];
				Dictionary<int, ResourceAmount> craftPackDict = new Dictionary<int, ResourceAmount>();
				
				// Blueprint keys are resource ids and must parse as integers, or int.Parse throws
				// FormatException; each value is the amount for that id.
				foreach (var minerAmountPair in bluePrint.ChildsWithKeys)
				{
					craftPackDict[int.Parse(minerAmountPair.Key)] = new ResourceAmount(minerAmountPair.Value.AsDouble);
				}

				craftPack = craftPackDict.ToImmutable();

				// A coefficient read as 0 is replaced by 1.
				coefficientOfReward = node["coefficient_of_reward"].AsFloat == 0 ? 1f : node["coefficient_of_reward"].AsFloat;
				coefficientOfPurchase = node["coefficient_of_purchase"].AsFloat == 0 ? 1f : node["coefficient_of_purchase"].AsFloat;
			}
		}
		
		private const string parameterNameTemplate = "{0}_PARAM";
		private const string powerTemplate = "{0}_POWER";
		private const string detailTypeDescriptionTemplate = "{0}_DESCRIPTION";
		private const int VisualIdCount = 16;

		public readonly Base baseData;

		/// <summary>
		/// Sets only Id; baseData stays null, and every property other than Id reads baseData.
		/// </summary>
		public Detail(int id)
		{
			Id = id;
		}
		
		public Detail(Base baseData) : this(baseData.Id)
		{
			this.baseData = baseData;
		}

		public int Id { get; private set; }
		public float Weight { get { return baseData.weight; } }
		/// <summary>
		/// Example: a weight of 2500 gives 2.5.
		/// </summary>
		public float WeightInTons { get { return baseData.weight / 1000f; } }
		public DetailType Type { get { return baseData.type; } }
		public int Level { get { return baseData.level; } }
		public float Power { get { return baseData.power; } }
		/// <summary>
		/// Keys use the upper-cased enum name: a type named X gives X_PARAM, X_DESCRIPTION and
		/// X_POWER.
		/// </summary>
		public string ParameterName { get { return string.Format(parameterNameTemplate, Type.ToString().ToUpperInvariant()); } }
		public string DetailTypeDescription { get { return string.Format(detailTypeDescriptionTemplate, Type.ToString().ToUpperInvariant()); } }
		public string PowerUnit { get { return string.Format(powerTemplate, Type.ToString().ToUpperInvariant()); } }
	}

	public static class DetailsUtils
	{
		private static uint[] detailColors = new uint[5]
		{
			0xFF,
			0x04B791FF,
			0xBC6745FF,
			0x0D69D4FF,
			0x477C50FF,
		};

		private static int typeCount = 0;

		public static int DetailsTypeValuesCount
		{
			get
			{
				// Counted on first read, then cached in typeCount.
				if (typeCount <= 0)
				{
					typeCount = Enum.GetNames(typeof(DetailType)).Length;
				}

				return typeCount;
			}
		}

		public static uint GetColorByDetailType(this DetailType type)
		{
			// Indexes the five-entry table by the enum's integer value, so a value outside 0 to 4
			// throws IndexOutOfRangeException.
			return detailColors[(int)type];
		}
	}
}
