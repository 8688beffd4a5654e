/*
 * Produces whole units of one resource over time at a production rate. A jittered countdown spaces
 * out single units at low rates, while steps worth more than one unit return their whole units
 * directly.
 */
using TorroLor;
using TorroLor.Utils;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	public class ResourceProvider
	{
		private static readonly ResourceAmount rpsOptimisationPoint = new ResourceAmount(1);
		
		private float timeToNextResource = 0;
		private ResourceAmount productionSpeed = ResourceAmount.zero;
		
		
		public ResourceProvider(int resourceId, ResourceAmount productionSpeed)
		{
			ResourceId = resourceId;
			ProductionSpeed = productionSpeed;
			
			UpdateTimeToNextResource();
		}
		public ResourceProvider(ResourceProvider other) : this(other.ResourceId, other.ProductionSpeed){}
		
		
		
		public int ResourceId { get; private set; }
		
		public ResourceAmount ProductionSpeed
		{
			get => productionSpeed;
			set
			{
				productionSpeed = value;
				CheckTimeToNextResource();
			}
		}

		public void Extract(float dt, ResourcePack pack)
		{
			
			pack.AddResource(ResourceId, Extract(dt));
		}
		
		
		
		/// <summary>
		/// Example: at rate 3 with dt 1, the estimate 3 exceeds 1, so 3 is returned and the
		/// recursion gets 1 - 3/3 = 0 seconds, which yields zero. At rate 0.5, the countdown path
		/// runs instead.
		/// </summary>
		private ResourceAmount Extract(float dt)
		{
			if (dt <= 0f) return ResourceAmount.zero;
			
			ResourceAmount resEstimate = ProductionSpeed * dt;
			// Above one unit per call the whole units are returned and the leftover time runs the countdown.
			if (resEstimate > rpsOptimisationPoint)
			{
				var whole = resEstimate.Floor();
				return whole + Extract(dt - (float)(whole / ProductionSpeed));
			}
			
			if (dt < timeToNextResource)
			{
				timeToNextResource -= dt;
				return ResourceAmount.zero;
			}
			// Time left over past the tick is carried into the recursion, so several units can
			// arrive in one call.
			var nextDelta = dt - timeToNextResource;
			UpdateTimeToNextResource();
			
			return ResourceAmount.one + Extract(nextDelta);
		}

		private void UpdateTimeToNextResource()
		{
			// The wait is the base interval 1/rate jittered by up to 40% either way; at rate 2 it
			// falls between 0.3 and 0.7 seconds.
			timeToNextResource = ((ResourceAmount)1f / ProductionSpeed) * (1f + Random.Range(-1f, 1f) * 0.4f);
		}

		private void CheckTimeToNextResource()
		{
			// A pending wait is rescheduled only if it exceeds twice the new base interval, as
			// after a rate increase; a lower rate keeps the current countdown.
			if (timeToNextResource > (ResourceAmount) 1f / ProductionSpeed * 2)
				UpdateTimeToNextResource();
		}
	}
}
