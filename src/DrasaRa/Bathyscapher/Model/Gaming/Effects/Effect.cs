/*
 * Base for timed effects. Each effect holds a configured Base, a power, an EffectCondition built
 * from a duration, notification flags and an artifact id, and serializes them to JSON. FromJSON
 * reads the same keys back and hands them to an EffectsFactory to rebuild the concrete type.
 * Effect<T> routes the untyped ApplyTo and CanApplyToObject calls to a typed ApplyTo and ignores
 * recipients of other types. Static helpers turn an effect id and power into localized names,
 * descriptions and icon names.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Common;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects
{
	public abstract class Effect : IEncodable
	{
		private const string idKey = "id";
		private const string powerKey = "pwr";
		private const string conditionKey = "cndtion";
		private const string notificationSpaceKey = "not_spc";
		private const string idArtifactKey = "id_art";

		public class Base : BaseEntity
		{
			public readonly string name;

			public Base(JSONNode node) : base(node)
			{
				name = node["name"].Value;
			}
		}

		public readonly Base baseData;
		public readonly int id;
		public readonly float power;
		public readonly NotificationSpace notificationSpace;
		public readonly EffectCondition condition;
		public readonly int idArtifact;

		public Effect(Base baseData, float power, float time, NotificationSpace space, int idArtifact)
		{
			this.id = baseData.Id;
			this.baseData = baseData;
			this.power = power;
			this.notificationSpace = space;
			// Here the condition is built from the time; FromJSON rebuilds it from its saved JSON
			// instead.
			this.condition = new EffectCondition(time);
			this.idArtifact = idArtifact;
		}

		public abstract bool CanApplyToObject(object recipient);

		public abstract void ApplyTo(object inRecipient);

		public static Effect FromJSON(JSONNode json, EffectsFactory factory)
		{
			// Missing data or a missing factory yields null rather than an exception.
			if (json == null || factory == null)
			{
				return null;
			}

			int id = json[idKey].AsInt;
			float power = json[powerKey].AsFloat;
			NotificationSpace space = (NotificationSpace)json[notificationSpaceKey].AsInt;
			EffectCondition condition = new EffectCondition(json[conditionKey]);
			int idArtifact = json[idArtifactKey].AsInt;

			return factory.CreateEffect(id, power, space, condition, idArtifact);
		}
		
		public static string GetEffectName(int effectId, float power)
		{
			// Looks up the key EFFECT_ followed by the id and passes the power as text with the
			// tag VALUE; for example, id 3 with power 1.5 uses EFFECT_3 and "1.5".
			string result = LocalizationUtils.Instance.GetStringWithValue(string.Format("EFFECT_{0}", effectId), power.ToString(), "VALUE");

			return result;
		}
		
		public static string GetEffectDesc(int effectId, float power, float time)
		{
			string result = LocalizationUtils.Instance.GetEffectDesc(effectId, power, time);

			return result;
		}

		public static string GetTrayIconName(int effectId)
		{
			// Example: id 12 gives effects-tray_12.
			return string.Format("effects-tray_{0}", effectId).ToLowerInvariant();
		}
		
		public static string GetEffectBigIconName(int effectId)
		{
			return string.Format("effects-big_{0}", effectId).ToLowerInvariant();
		}

		public bool IsConstant { get { return condition != null && condition.isConstant; } }
		public bool IsActive { get { return condition != null && condition.IsActive; } }
		/// <summary>
		/// NotificationSpace is a flag set; each property tests one bit, so an effect can show in
		/// several places at once.
		/// </summary>
		public bool ShowInTray { get { return (notificationSpace & NotificationSpace.Tray) != 0; } }
		public bool ShowInGame { get { return (notificationSpace & NotificationSpace.InGame) != 0; } }
		public bool ShowWithShader { get { return (notificationSpace & NotificationSpace.WithShader) != 0; } }
		public string Name {  get { return GetEffectName(id, power); } }
		/// <summary>
		/// The time passed in is condition.startTime.
		/// </summary>
		public string Description { get { return GetEffectDesc(id, power, condition.startTime); } }
		public string TrayIconName { get { return GetTrayIconName(id); } }
		public string BigIconName { get { return GetEffectBigIconName(id); } }

		SimpleJSON.JSONNode IEncodable.ToJSON()
		{
			// Written with the keys FromJSON reads, so a saved effect can be rebuilt; the
			// condition writes its own nested JSON.
			return new JSONObject()
			{
				[idKey] = id,
				[powerKey] = power,
				[conditionKey] = ((IEncodable)condition).ToJSON(),
				[notificationSpaceKey] = (int)notificationSpace,
				[idArtifactKey] = idArtifact
			};
		}
	}

	public abstract class Effect<T> : Effect where T : class
	{
		public Effect(Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}
		
		public sealed override void ApplyTo(object inRecipient)
		{
			if (inRecipient == null)
			{
				return;
			}

			// Subtypes of T also pass this cast.
			T recipient = inRecipient as T;

			if (recipient == null)
			{
				return;
			}

			// recipient has the static type T, so overload resolution calls the protected
			// ApplyTo(T) rather than this method again.
			ApplyTo(recipient);
		}

		public sealed override bool CanApplyToObject(object recipient)
		{
			if (recipient == null)
			{
				return false;
			}

			// True for T and any subtype.
			return (recipient as T != null);
		}

		protected abstract void ApplyTo(T recipient);
	}
}
