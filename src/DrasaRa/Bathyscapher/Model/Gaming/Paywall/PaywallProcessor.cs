using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using UniRx;
using TorroLor.Chronometer;
using TorroLor.Utils.Collections;
using UnityEngine;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using System;
using SimpleJSON;
using System.Linq;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Analytics;
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Clans;

namespace DrasaRa.Bathyscapher.Model.Gaming.Paywall
{
    /// <summary>
    /// Клас, що контролює пейвол.
    /// </summary>
    public class PaywallProcessor : IEncodable
    {
        #region Класи

        /// <summary>
        /// Для зберігання базових даних для всіх пейволів в грі.
        /// </summary>
        public sealed class Base : BaseEntity
        {
            #region Публічні методи

            /// <summary>
            /// Конструктор класу.
            /// </summary>
            /// <param name="node">Дані для запису в поля класу.</param>
            public Base(JSONNode node) : base(node)
            {
                // All times are in the same units as the tick dt. penaltyPeriodHardCost is the
                // price of one purchase, and each purchase removes penaltyPeriodTime from the
                // penalty.
                sessionMinTime = node["session_min_time"].AsFloat;
                sessionMaxTime = node["session_max_time"].AsFloat;
                penaltyTime = node["penalty_time"].AsFloat;
                penaltyPeriodHardCost = (CurrencyAmount)new PDouble(node["penalty_period_hard_cost"].AsDouble);
                penaltyPeriodTime = node["penalty_period_time"].AsFloat;
            }
            #endregion

            #region Публічні поля

            /// <summary>
            /// Мінімальне значення часу сесії.
            /// </summary>
            public readonly float sessionMinTime;

            /// <summary>
            /// Максимальне значення часу сесії.
            /// </summary>
            public readonly float sessionMaxTime;

            /// <summary>
            /// Час повного штрафу.
            /// </summary>
            public readonly float penaltyTime;

            /// <summary>
            /// Вартість штрафу за хвилину.
            /// </summary>
            public readonly CurrencyAmount penaltyPeriodHardCost;

            /// <summary>
            /// Час штрафу.
            /// </summary>
            public readonly float penaltyPeriodTime;
            #endregion
        }
        #endregion

        #region Константи
        /// <summary>
        /// Ключ для отримання таймера сесії для пейволу.
        /// </summary>
        private const string sessionTimeKey = "sssn_tm";

        /// <summary>
        /// Ключ для отримання таймера сеансу.
        /// </summary>
        private const string sessionTimerKey = "sssn_tmr";

        /// <summary>
        /// Ключ для отримання таймера штрафу.
        /// </summary>
        private const string penaltyTimerKey = "pnlt_tmr";
        #endregion

        #region Таймери

        /// <summary>
        /// Таймер сеансу.
        /// </summary>
        private FloatReactiveProperty sessionTimer = new FloatReactiveProperty();

        /// <summary>
        /// Таймер штрафу.
        /// </summary>
        private FloatReactiveProperty penaltyTimer = new FloatReactiveProperty();
        #endregion

        #region Моделі

        /// <summary>
        /// Базові дані для пейволу.
        /// </summary>
        private PaywallProcessor.Base baseData;

        /// <summary>
        /// Репозиторій.
        /// </summary>
        private IProvidersRepository repository;

        /// <summary>
        /// Менеджер пейволу.
        /// </summary>
        private PaywallManager manager;
        #endregion

        #region Фічі

        /// <summary>
        /// Фіча для роботи з толсами.
        /// </summary>
        private ClansFeature clansFeature;
        #endregion

        #region Поля

        /// <summary>
        /// Час сеансу.
        /// </summary>
        private float sessionTime;
        #endregion

        #region Властивості

        /// <summary>
        /// Таймер сесії.
        /// </summary>
        public float SessionTimer
        {
            get { return sessionTimer.Value; }
        }

        /// <summary>
        /// Таймер штрафу.
        /// </summary>
        public float PenaltyTimer
        {
            get { return penaltyTimer.Value; }
        }

        /// <summary>
        /// Чи можна активувати пейвол?
        /// </summary>
        public bool IsCanBeEnabled
        {
            // Becomes true once the accumulated session time reaches the threshold picked at
            // random.
            get { return SessionTimer >= sessionTime; }
        }

        /// <summary>
        /// Чи активовано пейвол?
        /// </summary>
        public bool IsEnabled
        {
            // The paywall counts as active only while penalty time is left; 0 means inactive.
            get { return PenaltyTimer > 0; }
        }

        /// <summary>
        /// Базові дані для пейволу.
        /// </summary>
        public PaywallProcessor.Base BaseData
        {
            get { return baseData; }
        }

        /// <summary>
        /// Сигнал про те, що пейвол має активуватись.
        /// </summary>
        public IObservable<Null> OnPaywallMustBeEnabled
        {
            get; private set;
        }

        /// <summary>
        /// Сигнал про те, що пейвол активовано.
        /// </summary>
        public IObservable<Null> OnPaywallEnabled
        {
            get; private set;
        }

        /// <summary>
        /// Сигнал про те, що пейвол деактивовано.
        /// </summary>
        public IObservable<Null> OnPaywallDisabled
        {
            get; private set;
        }

        #endregion

        #region Ініціалізація

        /// <summary>
        /// Конструктор пейвола.
        /// </summary>
        /// <param name="journey">Подорож.</param>
        /// <param name="repository">Репозиторій.</param>
        /// <param name="baseData">Базові дані для пейволу.</param>
        /// <param name="saveData">Кеш даних.</param>
        /// <param name="manager">Менеджер пейволу.</param>
        public PaywallProcessor(Journey journey, IProvidersRepository repository, Base baseData, JSONNode saveData, PaywallManager manager)
        {
            clansFeature = BBGC.Features.GetFeature<ClansFeature>();
            this.repository = repository;
            this.baseData = baseData;
            this.manager = manager;

            // An absent save key gives 0 through AsFloat, and the next line then draws a fresh
            // value in [sessionMinTime, sessionMaxTime].
            sessionTime = saveData != null ? saveData[sessionTimeKey].AsFloat : UnityEngine.Random.Range(baseData.sessionMinTime, baseData.sessionMaxTime);
            if (sessionTime <= 0) sessionTime = UnityEngine.Random.Range(baseData.sessionMinTime, baseData.sessionMaxTime);

            sessionTimer.Value = saveData != null ? saveData[sessionTimerKey].AsFloat : 0;
            penaltyTimer.Value = saveData != null ? saveData[penaltyTimerKey].AsFloat : 0;

            // Pairwise fires only when the value crosses the threshold, not on every change while
            // it stays above it. Setting the initial values first means loading a save does not
            // fire these signals.
            OnPaywallMustBeEnabled = sessionTimer.Pairwise().Where(p => p.Previous < sessionTime && p.Current >= sessionTime).Select(_ => (Null)null);

            // The enabled and disabled signals fire only when the value crosses 0; for example, a
            // purchase that lowers the penalty from 30 to 10 raises neither.
            OnPaywallEnabled = penaltyTimer.Pairwise().Where(p => p.Previous <= 0.0f && p.Current > 0.0f).Select(_ => (Null)null);

            OnPaywallDisabled = penaltyTimer.Pairwise().Where(p => p.Previous > 0.0f && p.Current <= 0.0f).Select(_ => (Null)null);
        }
        #endregion

        #region Публічні методи

        /// <summary>
        /// Провести процес одного кроку пейволу.
        /// </summary>
        /// <param name="dt">Дельта часу між кадрами.</param>
        /// <param name="isTeleportTick">Чи відбувається закінчення доби.</param>
        public float Tick(float dt, bool isTeleportTick)
        {
            // Returns how much of dt is left after the paywall. A running penalty uses up time, so
            // only the part beyond its end is returned.
            if (IsEnabled)
            {
                return PenaltyTick(dt);
            }
            else if (isTeleportTick)
            {
                return dt;
            }
            else
            {
                // While clans are shown, session time does not build up, but the full dt still
                // passes through.
                if (clansFeature.Core.IsClansShowed)
                {
                    return dt;
                }
                return SimpleTick(dt);
            }


        }

        /// <summary>
        /// Провести процес одного кроку пейволу при перебуванні поза програмою.
        /// </summary>
        /// <param name="dt">Дельта часу.</param>
        public float OfflineTick(float dt)
        {
            // Being away for at least allowableTimeOffline turns the paywall on if the session
            // threshold was already reached, and then the offline time is taken from the penalty
            // in the same call.
            if (IsCanBeEnabled && dt >= manager.BaseData.allowableTimeOffline)
            {
                Enable();
            }
            if (IsEnabled)
            {
                return PenaltyTick(dt);
            }
            else
            {
                // A long enough absence without a penalty starts the session count over.
                if (dt >= manager.BaseData.sessionResetTime)
                {
                    sessionTimer.Value = 0;
                }

                return dt;
            }
        }

        /// <summary>
        /// Активувати пейвол.
        /// </summary>
        public bool Enable()
        {
            // How far the session ran past its threshold; this goes to analytics truncated to a
            // whole number.
            var delta = sessionTimer.Value - sessionTime;
            AnalyticsManager.Instance.PaywallEnabled((long)delta);
            // A positive override set on the manager replaces the configured penalty length.
            if (manager.overrideWorkTime <= 0)
            {
                penaltyTimer.Value = baseData.penaltyTime;
            }
            else
            {
                penaltyTimer.Value = manager.overrideWorkTime;
            }

            sessionTimer.Value = 0;
            return true;
        }


        /// <summary>
        /// Дострокове закінчення штрафу за донат
        /// </summary>
        /// <param name="onSuccess">Блок при якому пройшла успішна оплата слотів</param>
        /// <param name="onFail">Блок коли трапилась помилка під час проходження оплати</param>
        public void PurchasePaywall(Block onSuccess, FailBlock onFail)
        {
            if (!IsEnabled)
            {
                return;
            }

            var payoff = baseData.penaltyPeriodHardCost;
            // The timer is reduced only in the success callback, so if the payment fails the
            // penalty stays unchanged.
            repository.ShopingProvider.SpendHardCurrency(payoff, () => OnPaywallPurchased(onSuccess, payoff), onFail);
        }

        /// <summary>
        /// Перезавантаження банера
        /// </summary>
        public void Reset()
        {
            // The checks stop writes of an unchanged value; lowering the penalty to 0 still fires
            // OnPaywallDisabled, which makes the manager move to the next level.
            if (penaltyTimer.Value > 0)
            {
                penaltyTimer.Value = 0;
            }
            if (sessionTimer.Value > 0)
            {
                sessionTimer.Value = 0;
            }
        }
        #endregion

        #region Приватні методи

        /// <summary>
        /// Обробка факту придбання пейволу.
        /// </summary>
        /// <param name="onComplete">Блок викликається при успішній покупці штрафу.</param>
        /// <param name="payoff">Вартості покупки у хардкоїні для бонусу.</param>
        private void OnPaywallPurchased(Block onComplete, CurrencyAmount payoff)
        {
            AnalyticsManager.Instance.PurchaseOfRepair(payoff);
            // Each purchase removes one period. For example, 300 - 120 leaves 180; a further
            // purchase leaves 60, and the one after that takes it below 0, ends the penalty and
            // draws a new session threshold.
            penaltyTimer.Value -= baseData.penaltyPeriodTime;
            if (penaltyTimer.Value <= 0)
            {
                // The new threshold is set before the timer reaches 0, so whoever handles the
                // disable signal sees the new value.
                sessionTime = UnityEngine.Random.Range(baseData.sessionMinTime, baseData.sessionMaxTime);
                penaltyTimer.Value = 0;
            }
            onComplete.SafeInvoke();
        }

        /// <summary>
        /// Дострокове закінчення пейволу
        /// </summary>
        /// <param name="onComplete">Блок викликається при успішному закінченні штрафу.</param>
        private void OnAllPaywallPurchased(Block onComplete)
        {
            sessionTime = UnityEngine.Random.Range(baseData.sessionMinTime, baseData.sessionMaxTime);
            penaltyTimer.Value = 0;
            onComplete.SafeInvoke();
        }

        /// <summary>
        /// Перетворити стан пейволу в JSON.
        /// </summary>
        SimpleJSON.JSONNode IEncodable.ToJSON()
        {
            SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
            json[sessionTimerKey] = sessionTimer.Value;
            json[penaltyTimerKey] = penaltyTimer.Value;
            json[sessionTimeKey] = sessionTime;
            return json;
        }

        /// <summary>
        /// Функція перерахунку при тандартному тику.
        /// </summary>
        /// <param name="dt">Дельта часу між кадрами.</param>
        /// <returns>Дельта часу після обробки сеансу</returns>
        private float SimpleTick(float dt)
        {
            sessionTimer.Value += dt;
            return dt;
        }

        /// <summary>
        /// Опрацьовуємо штраф при кожному тику.
        /// </summary>
        /// <param name="dt">Дельта часу між кадрами.</param>
        /// <returns>Дельта часу після обробки штрафу</returns>
        private float PenaltyTick(float dt)
        {
            var pen = penaltyTimer.Value;
            pen -= dt;
            float returnValue = 0;
            // Overshoot is given back to the caller. For example, with pen = 5 and dt = 8, the
            // penalty ends and 3 is returned.
            if (pen < 0)
            {
                returnValue = -pen;
                pen = 0;
            }
            penaltyTimer.Value = pen;
            return returnValue;
        }
        #endregion
    }
}
