using System;
using TorroLor;

namespace DrasaRa.Bathyscapher.Model.Tutorial
{
	/// <summary>
	/// Every member is get-only; this interface reports tutorial progress but cannot change it.
	/// </summary>
	public interface ITutorialState
	{
		// Данные по туториалу первый заход в игру
		bool FirstSceneCompleted { get; } // завершен первый заход в игру

		// Данные по первому погружению
		bool FirstDiveCompleted { get; } // завершено первое погружение

		// Данные по ходу по океану
		bool FirstAfloat { get; } // первый вход в режим пути
		bool BathyscapheMoveCompleted { get; } // ладья передвинута самостоятельно игроком

		// Данные по полученным ресурсам
		bool ResourcesMessagesShowed { get; } // показаны сообщения о новом ресурсе и новой детали
		/// <summary>
		/// Only four steps publish an observable: this one, ResourcesCollected,
		/// BasicTutorialCompleted and NewBathyscapheLicenseCompleted. Read the others as flags.
		/// </summary>
		IObservable<Null> OnResourcesMessagesShowed { get; }

		bool ResourcesCollected { get; } // ресурсы собраны
		IObservable<Null> OnResourcesCollected { get; }

		bool SaleOfResourcePartCompleted { get; } // завершена часть с продажей ресурса
		bool LicenseOfDetailPartCompleted { get; } // завершена часть с покупкой лицензии детали
		bool CraftOfDetailPartCompleted { get; } // завершена часть с постройкой детали
		bool InstalOfDetailPartCompleted { get; } // завершена часть с установкой детали

		/// <summary>
		/// One flag for the whole basic tutorial, kept apart from the per-part flags above.
		/// </summary>
		bool BasicTutorialCompleted { get; } // завершен основной туториал
		IObservable<Null> OnBasicTutorialCompleted { get; }

		// Сообщение о квестах
		bool QuestsAppearOnProcess { get; } // оверлей с сообщением о квестах появился и сейчас в работе
		bool QuestsAppearCompleted { get; } // оверлей с сообщением о квестах завершил работу

		
		// После постройки новой ладьи
		bool NewBathyscapheGiftCompleted { get; }			// завершено сообщение о подарке
		bool NewBathyscapheLicenseCompleted { get; }		// завершена часть с открытием вариантов покупки лицензии
		IObservable<Null> OnNewBathyscapheLicenseCompleted { get; }
		bool NewBathyscapheCraftCompleted { get; }			// завершена часть с постройкой новой ладьи
		bool NewBathyscapheTutorialCompleted { get; }		// завершен весь туториал
	}
}
