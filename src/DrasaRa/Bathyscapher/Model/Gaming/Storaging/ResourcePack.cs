/*
 * Holds amounts per resource id, creating each Resource through the factory on first use and
 * keeping a running total beside them. AddResource and AddResources look up or create the instance
 * through GetResourceInstance, which also publishes new ones on OnNewResource. They then add to
 * both the resource and totalAmount, and call CheckResourceForEmpty. The non-empty list is rebuilt
 * lazily: CheckResourceForEmpty only clears a flag, and NotEmptyResources rescans idToResource on
 * its next read. Ids the factory cannot create are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroLor;
using TorroLor.Utils;
using TorroLor.Utils.Collections;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	public class ResourcePack : Saving.IEncodable
	{
		private const string resourcesKey = "rsrcs";

		/// <summary>
		/// Every mutation adjusts this alongside the resource, so TotalAmount never has to sum the
		/// dictionary.
		/// </summary>
		private ResourceAmount totalAmount = ResourceAmount.zero;

		private Dictionary<int, Resource> idToResource;

		//Lazy list of resources which amount is not zero
		HashSet<Resource> nonEmptyResourcesIDs;
		List<Resource> notEmptyResources;
		/// <summary>
		/// While true, nonEmptyResourcesIDs and notEmptyResources hold the resources whose amount
		/// was above zero at the last rescan.
		/// </summary>
		private bool notEmptyResourcesValid;

		private Subject<Resource> onNewResource;

		private ResourceFactory factory;
		
		
		public ResourcePack(ResourceFactory factory)
		{
			this.idToResource = new Dictionary<int, Resource>();
			this.nonEmptyResourcesIDs = new HashSet<Resource>();
			this.notEmptyResources = new List<Resource>();
			this.onNewResource = new Subject<Resource>();
			this.factory = factory;
		}
		public ResourcePack(ResourceFactory factory, SimpleJSON.JSONNode saveData) : this(factory) 
		{
			// A null save gives an empty pack. Saved entries whose id has no base are dropped by
			// the Where below.
			if (saveData == null)
				return;
			var nodes = saveData[resourcesKey].Children;
			var resources = nodes.Select(node => factory.CreateFromData(node)).Where(res => res != null);
			AddResources(resources);
			
		}
		public ResourcePack(int resourceId, ResourceAmount amount, ResourceFactory factory) : this(factory)
		{
			AddResource(resourceId, amount);
		}
		public ResourcePack(IDictionary<int, ResourceAmount> pack, ResourceFactory factory) : this(factory)
		{
			AddResourcePack(pack);
		}
		public ResourcePack(ResourcePack other, ResourceFactory factory = null) : this(factory ?? other.factory)
		{
			AddResourcePack(other);
		}
		/// <summary>
		/// Fills this pack with scaled copies of the other pack's amounts, limited by the
		/// capableAmount budget.
		/// </summary>
		public ResourcePack(ResourcePack other, float downscale, ResourceAmount capableAmount, ResourceFactory factory = null) : this(factory ?? other.factory)
		{
			AddResourcePack(other, downscale, capableAmount);
		}

		
		
		public ResourceAmount TotalAmount => totalAmount;

		public IObservable<Resource> OnNewResource => onNewResource;

		/// Adds amount to existing resource or creates new resource
		public void AddResource(int id, ResourceAmount amount)
		{
			// Zero is rejected before lookup, so adding nothing never creates a resource or fires
			// OnNewResource.
			if (amount == ResourceAmount.zero) return;
			
			var res = GetResourceInstance(id);
			if (res == null) return;
			
			res.Amount += amount;
			totalAmount += amount;
			
			CheckResourceForEmpty(res);
		}

		public void AddResourcePack(ResourcePack pack)
		{
			
			
			// Zero entries are filtered out so that copying does not create empty resources here
			// or fire new-resource events for them.
			var nonEmptyOthers = pack.idToResource.Values.Where(res => res.Amount != ResourceAmount.zero);
			AddResources(nonEmptyOthers);
		}



		public Resource GetResource(int resourceId)
		{
			idToResource.TryGetValue(resourceId, out var resource);
			return resource;
		}

		public void SetResourceAmount(int resoruceId, ResourceAmount amount)
		{
			var res = GetResource(resoruceId);
			// Unlike AddResource, an id not already in the pack is ignored rather than created.
			if (res == null) return;
			
			// Applies the difference to the total. For example, with a total of 10, an old amount
			// of 3 and a new amount of 5, the total becomes 12.
			totalAmount = totalAmount - res.Amount + amount;
			res.Amount = amount;
			
			CheckResourceForEmpty(res);
		}

		public IList<Resource> NotEmptyResources
		{
			get
			{
				if (!notEmptyResourcesValid)
				{
					notEmptyResources.Clear();
					nonEmptyResourcesIDs.Clear();
					foreach (var res in this.idToResource.Values)
					{
						// Negative amounts count as empty as well.
						if (res.Amount <= 0) continue;
						nonEmptyResourcesIDs.Add(res);
						notEmptyResources.Add(res);
					}
					notEmptyResourcesValid = true;
				}
				return notEmptyResources.ToImmutable();
			}
		}
		
		public ResourceAmount GetResourceAmount(int resourceId)
		{
			var res = GetResource(resourceId);
			return res == null ? ResourceAmount.zero : res.Amount;
		}
		
		public string ToInfoString()
		{
			var json = new SimpleJSON.JSONArray();
			foreach (Resource res in NotEmptyResources)
			{
				var node = new SimpleJSON.JSONObject();
				// Each entry is a one-key object mapping the caption key to the amount's string
				// form, giving something like [{"key":"5"}].
				node[res.CaptionKey] = res.Amount.ToString();
				json.Add(node);
			}
			return json.ToString();
		}

		
		
		private void AddResourcePack(IDictionary<int, ResourceAmount> pack)
		{
			var resources = new List<Resource>();
			foreach (var pair in pack)
			{
				// Builds standalone resources with the given amounts. AddResources then merges
				// them into this pack's own instances by id.
				var res = factory.CreateResourceWithId(pair.Key);
				if (res == null) continue;
				res.Amount = pair.Value;
				resources.Add(res);
			}
			AddResources(resources);
		}

		private void AddResources(IEnumerable<Resource> resources)
		{
			
			foreach (var resource in resources)
			{
				var res = GetResourceInstance(resource.Id);
				if (res == null) continue;
				
				res.Amount += resource.Amount;
				totalAmount += resource.Amount;
				
				CheckResourceForEmpty(res);
			}
		}
		
		/// <summary>
		/// For each non-empty resource of the other pack, the amount is multiplied by downscale,
		/// capped at the remaining budget, and set rather than added here. The budget then shrinks
		/// by that amount, and the loop stops when the budget reaches zero. Example: with downscale
		/// 0.5, a budget of 4 and amounts of 6 then 10, the first becomes 3 (budget 1). The second
		/// becomes 5, is capped to 1, and the loop stops.
		/// </summary>
		private void AddResourcePack(ResourcePack pack, float downscale, ResourceAmount capableAmount)
		{
			var nonEmptyOthers = pack.idToResource.Values.Where(res => res.Amount != ResourceAmount.zero);
			foreach (var resource in nonEmptyOthers)
			{
				// The instance must exist first because SetResourceAmount ignores ids not yet in
				// the pack.
				var res = GetResourceInstance(resource.Id);
				
				var amount = resource.Amount * downscale;
				if (amount > capableAmount)
					amount = capableAmount;
				SetResourceAmount(resource.Id, amount);
				capableAmount -= amount;
					
				CheckResourceForEmpty(res);
				if (capableAmount <= 0)
					break;
			}
		}

		
		
		/// <summary>
		/// Looks up the resource or creates it. A created resource is stored and published on
		/// OnNewResource once, at creation.
		/// </summary>
		private Resource GetResourceInstance(int id)
		{
			idToResource.TryGetValue(id, out var resorce);
			if (resorce == null)
			{
				resorce = factory.CreateResourceWithId(id);
				if (resorce == null) return null;
				idToResource[id] = resorce;
				onNewResource.OnNext(resorce);
			}

			return resorce;
		}

		private void CheckResourceForEmpty(Resource resource)
		{
			// If the cache is already stale there is nothing to invalidate.
			if (!notEmptyResourcesValid) return;
			// Invalidates when a cached resource has dropped to zero or below, or when the
			// resource is not cached at all. The next NotEmptyResources read then rescans.
			if (resource.Amount <= ResourceAmount.zero && nonEmptyResourcesIDs.Contains(resource))
				notEmptyResourcesValid = false;
			else if (!nonEmptyResourcesIDs.Contains(resource))
				notEmptyResourcesValid = false;
			
		}

		#region Saving

		/// <summary>
		/// Saves every resource, zero amounts included, as an array under resourcesKey, which the
		/// loading constructor reads back.
		/// </summary>
		SimpleJSON.JSONNode Saving.IEncodable.ToJSON()
		{
			return new SimpleJSON.JSONObject
			{
				[resourcesKey] = idToResource.Values.Select(r => ((Saving.IEncodable)r).ToJSON()).ToJSONArray()
			};
		}

		#endregion
		
		
	}
}
