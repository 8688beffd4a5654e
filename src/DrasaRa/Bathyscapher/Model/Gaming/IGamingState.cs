using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Chests.OpenTactics;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Quests;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Repeller;
using DrasaRa.Bathyscapher.Model.Rockets;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
	/// <summary>
	/// Values are pinned explicitly, so reordering members keeps each number; Undefined = 0 is what
	/// an unset RewardType holds.
	/// </summary>
	public enum RewardType : int
	{
		Undefined = 0,
		Soft = 1,
		Hard = 2,
		Keys = 3,
		Resource = 4,
		Effect = 5,
	}

	/// <summary>
	/// Offline summary of distance, collected resources, and oxygen and storage timings. Showed()
	/// is its only method, and nothing here can be written.
	/// </summary>
	public interface IOfflineStatistic
	{
		bool HasOfflineInfo { get; }
		long MilesPassed { get; }
		ResourceAmount ResourceCollected { get; }
		bool CheckStorageFill { get; }
		bool CheckOxygenEnd { get; }
		float OxygenEndTime { get; }
		float StorageFillTime { get; }

		void Showed();
	}


	/// <summary>
	/// Root of the game state. Every module is a get-only property, so callers can reach modules
	/// but cannot replace them through this interface.
	/// </summary>
	public interface IGamingState
	{
		long FirstStartTime { get; }
		long SessionStartTime { get; }
		bool PostInstallReported { get; }
		long TotalSessionTime { get; }
		long CurrentSessionTime { get; }
		/// <summary>
		/// These times are longs, while the offline timings above are floats, so convert explicitly
		/// before comparing them.
		/// </summary>
		IOfflineStatistic OfflineStatistic { get; }

		/// <summary>
		/// Модуль ресурсов
		/// </summary>
		ResourceFactory ResourceFactory { get; }

		/// <summary>
		/// Модуль эффектов
		/// </summary>
		EffectsFactory EffectsFactory { get; }

		/// <summary>
		/// Модуль путешествия
		/// </summary>
		Journey Journey { get; }

		BathyscapheModule BathyscapheModule { get; }

		/// <summary>
		/// Модуль для создания и управления окнами списания
		/// </summary>
		PaywallManager PaywallManager { get; }

		/// <summary>
		/// Модуль с отталкивателем рифов
		/// </summary>
		RepellerProcessor RepellerProcessor { get; }

		/// <summary>
		/// Модуль с отвлекающей ракетой
		/// </summary>
		RocketsProcessor RocketsProcessor { get; }

		/// <summary>
		/// Модуль с артефактами
		/// </summary>
		ArtifactProcessor ArtifactProcessor { get; }

		/// <summary>
		/// Глобальный менеджер эффектов
		/// </summary>
		EffectProcessor EffectProcessor { get; }

		/// <summary>
		/// Обработчик наград на океана
		/// </summary>
		OceanRewardProcessor OceanRewardProcessor { get; }

		/// <summary>
		/// Модуль обвалов
		/// </summary>
		RockfallModule Rockfall { get; }

		/// <summary>
		/// Модуль для колеса фортуны
		/// </summary>
		LuckyWheelManager LuckyWheelManager { get; }

		/// <summary>
		/// Модуль для задания
		/// </summary>
		QuestManager QuestManager { get; }
	}
}
