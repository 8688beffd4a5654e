using System;

namespace DrasaRa.Bathyscapher.Model.Gaming.Shop
{
	/// <summary>
	/// Просрочена      -   нет подписки
	/// 
	/// Базовая         -   
	/// WITHOUT_ADS     -   без рекламы
	/// UNLIMITED_KEYS  -   неограниченное кол-во ключей от сундуков
	/// PARTIAL_SALE    -   скидка на саллы
	/// 
	/// Расширенная     -   всё возможности базовой и
	/// ANTI_EGRO       -   антиэгро
	/// DAILY_CHEST     -   ежедневный сундук
	/// 
	/// Максимум        -   всё возможности расширенной и
	/// BADGE_IN_CLAN   -   галочка в клане
	/// </summary>
	[Flags]
	public enum SubscriptionFeature
	{
		/// <summary>
		/// EMPTY has no bits set. Test features by mask, since a tier combines several bits, e.g. 1
		/// | 2 | 4 = 7.
		/// </summary>
		EMPTY = 0,

		WITHOUT_ADS = 1 << 0,		// без AdsEffect
		UNLIMITED_KEYS = 1 << 1,	// безграничные ChestKey
		PARTIAL_SALE = 1 << 2,

		ANTI_EGRO = 1 << 3,

		DAILY_CHEST = 1 << 4,

		BADGE_IN_CLAN = 1 << 5
	}
}
