using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	/// <summary>
	/// An amount of one kind of resource. Saved as its id and amount only; the rest comes from its
	/// configured base.
	/// </summary>
	public class Resource : Saving.IEncodable
	{
		private const string idKey = "id";
		private const string amountKey = "amnt";

		private Base baseData;

		public Resource(Base baseData)
		{
			this.baseData = baseData;
			Id = baseData.Id;
			Amount = ResourceAmount.zero;
		}

		/// <summary>
		/// Reads a saved resource; it has no base until rebound with the constructor below.
		/// </summary>
		public Resource(JSONNode saveData)
		{
			Id = saveData[idKey].AsInt;
			Amount = new ResourceAmount(saveData[amountKey].Value);
		}

		/// <summary>
		/// A copy of other bound to baseData; a null baseData keeps the base of other.
		/// </summary>
		public Resource(Resource other, Base baseData)
		{
			this.baseData = baseData ?? other.baseData;
			Id = other.Id;
			Amount = other.Amount;
		}

		public int Id { get; private set; }

		public ResourceAmount Amount { get; set; }

		public int LicenseId { get { return baseData.licenseId; } }

		public string CaptionKey { get { return baseData.name; } }

		JSONNode Saving.IEncodable.ToJSON()
		{
			return new JSONObject
			{
				[idKey] = Id,
				[amountKey] = Amount.ToString()
			};
		}

		public class Base : BaseEntity
		{
			public readonly int licenseId;
			public readonly string name;

			/// <summary>
			/// Without a "license" key the licence has the resource's own id.
			/// </summary>
			public Base(JSONNode node) : base(node)
			{
				licenseId = node["license"].Tag == JSONNodeType.None ? Id : node["license"].AsInt;
				name = node["name"].Value;
			}
		}
	}
}
