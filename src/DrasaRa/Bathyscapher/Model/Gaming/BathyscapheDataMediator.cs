/*
 * Exposes a bathyscaphe module's base data as read-only values and forwards effect creation to an
 * effect processor. Both are fixed at construction, and each getter reads module.baseData on every
 * call, so later changes to that data show through.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
	using Effects;
	using Boosting;

	/// <summary>
	/// Посредник обеспечивающий интерфейсом данных об батискафы.
	/// </summary>
	public sealed class BathyscapheDataMediator
	{
		private BathyscapheModule module = null;
		private EffectProcessor effectProcessor = null;

		/// <summary>
		/// Arguments are stored without checks, and every property dereferences module when read.
		/// </summary>
		public BathyscapheDataMediator(BathyscapheModule module, EffectProcessor effectProcessor)
		{
			this.module = module;
			this.effectProcessor = effectProcessor;
		}

		public float ExtractionSpeed
		{
			get { return module.baseData.extractionSpeed; }
		}

		public float StartResourceCapacity
		{
			get { return module.baseData.resourceCapacity; }
		}

		public float DetailLicenseSoftOverpriceFactor
		{
			get { return module.baseData.detailLicenseSoftOverpriceFactor; }
		}

		public float DetailLicenseHardOverpriceFactor
		{
			get { return module.baseData.detailLicenseHardOverpriceFactor; }
		}

		public float MaxSpeedFactor
		{
			get { return module.baseData.maxSpeedFactor; }
		}

		/// <summary>
		/// создать и применить эффект используя данные батискафа, без перезаписи
		/// </summary>
		public void CreateAndApplyEffect(int id, float power, float time = -1)
		{
			// time is forwarded unchanged, including its default of -1, and the flags are OR-ed so
			// both notification spaces are requested.
			effectProcessor.CreateEffect(id, power, time, NotificationSpace.InGame | NotificationSpace.WithShader);
		}
	}
}
