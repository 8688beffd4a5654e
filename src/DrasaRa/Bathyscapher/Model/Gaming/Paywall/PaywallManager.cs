using TorroLor.Chronometer;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Saving;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using TorroLor.GameCore.Features.Clans;
using TorroLor.Utils.Collections;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using TorroLor;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Paywall
{
    /// <summary>
    /// Менеджер пейволу.
    /// </summary>
    public class PaywallManager : IEncodable
    {

        #region Класи


        /// <summary>
        /// Базові дані для всіх пейволів в грі.
        /// </summary>
        public sealed class Base
        {

            #region Публічні властивості

            /// <summary>
            /// Час для активації пейволу після відміни.
            /// </summary>
            public readonly float sessionResetTime;

            /// <summary>
            /// Допустимий час перебування поза програмою.
            /// </summary>
            public readonly float allowableTimeOffline;

            #endregion

            #region Публічні методи

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="node">нода.</param>
            public Base(SimpleJSON.JSONNode node)
            {
                // Both values are read with SimpleJSON's AsFloat, so a missing key yields 0; a
                // sessionResetTime of 0 makes every offline tick reset the session timer.
                sessionResetTime = node["session_reset_time"].AsFloat;
                allowableTimeOffline = node["allowable_time_offline"].AsFloat;
            }

            #endregion
        }

        #endregion

        #region Константи

        /// <summary>
        /// Ключ для вилучення id поточного пейволу із JSON-картки збереження.
        /// </summary>
        private const string idPaywallKey = "id_pwll";

        /// <summary>
        /// Ключ для вилучення поточного пейволу із JSON-картки збереження.
        /// </summary>
        private const string paywallKey = "pwll";

        /// <summary>
        /// Ключ для вилучення мітки часу останньої пейволу із JSON-картки збереження.
        /// </summary>
        private const string lastDayTimestampKey = "lp_last_day_ts";

        #endregion

        #region Поля

        /// <summary>
        /// Мітка часу початку дня останньої відміни пейволу.
        /// </summary>
        private PLong lastDayTimestamp = 0;

        /// <summary>
        /// Модифікатор часу таймеру бездіяльності.
        /// </summary>
        public float overrideWorkTime = -1;

        /// <summary>
        /// Модифікатор часу таймеру бездіяльності під час перерахунку.
        /// </summary>
        public float recalculatingOverrideWorkTime;

        /// <summary>
        /// Дані пейволу.
        /// </summary>
        private PaywallManager.Base baseData;

        /// <summary>
        /// Подорож.
        /// </summary>
        private Journey journey;

        /// <summary>
        /// Репозитарій провайдерів.
        /// </summary>
        private IProvidersRepository repository;

        /// <summary>
        /// Колекція пейволів.
        /// </summary>
        private List<PaywallProcessor.Base> paywalls;

        /// <summary>
        /// Підписки.
        /// </summary>
        private CompositeDisposable subscription;

        /// <summary>
        /// Відбувається перезапуск?
        /// </summary>
        public bool isRecalculate;

        /// <summary>
        /// Поточний пейвол.
        /// </summary>
        private PaywallProcessor currentPaywall;

        /// <summary>
        /// Сигнал про те, що пейвол має активуватись.
        /// </summary>
        public Subject<Null> onPaywallMustBeEnabled = new Subject<Null>();

        /// <summary>
        /// Сигнал про те, що пейвол активовано.
        /// </summary>
        public Subject<Null> onPaywallEnabled = new Subject<Null>();

        /// <summary>
        /// Сигнал про те, що пейвол деактивовано.
        /// </summary>
        public Subject<Null> onPaywallDisabled = new Subject<Null>();

        #endregion

        #region Властивості

        /// <summary>
        /// Поточний пейвол.
        /// </summary>
        public PaywallProcessor CurrentPaywall
        {
            get { return currentPaywall; }
        }

        /// <summary>
        /// Дані пейволу.
        /// </summary>
        public PaywallManager.Base BaseData
        {
            get { return baseData; }
        }

        /// <summary>
        /// Сигнал про те, що пейвол має активуватись.
        /// </summary>
        public IObservable<Null> OnPaywallMustBeEnabled
        {
            get { return onPaywallMustBeEnabled; }
        }

        /// <summary>
        /// Сигнал про те, що пейвол активовано.
        /// </summary>
        public IObservable<Null> OnPaywallEnabled
        {
            get { return onPaywallEnabled; }
        }

        /// <summary>
        /// Сигнал про те, що пейвол деактивовано.
        /// </summary>
        public IObservable<Null> OnPaywallDisabled
        {
            get { return onPaywallDisabled; }
        }

        #endregion

        #region Ініціалізація
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="journey">Подорож</param>
        /// <param name="repository">Репозиторій</param>
        /// <param name="paywalls">Типи пейволів</param>
        /// <param name="baseData">Базовий пейвол</param>
        /// <param name="saveData">Кеш даних</param>
        public PaywallManager(
            Journey journey,
            IProvidersRepository repository,
            PaywallsDataContainer paywalls,
            Base baseData,
            SimpleJSON.JSONNode saveData)
        {
            // The list is copied and sorted by Id, and lookups below treat Id - 1 as the list
            // index, so ids are expected to run 1, 2, 3 without gaps.
            this.paywalls = new List<PaywallProcessor.Base>(paywalls);
            this.paywalls.Sort((x, y) => x.Id - y.Id);
            this.baseData = baseData;
            this.journey = journey;
            this.repository = repository;

            ReadSave(saveData);
        }

        #endregion

        #region Публічні методи

        /// <summary>
        /// Перетворити дані менеджера пейволу в JSON.
        /// </summary>
        SimpleJSON.JSONNode IEncodable.ToJSON()
        {
            SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
            // Assumes currentPaywall is set, which holds because ReadSave always creates one in
            // the constructor.
            json[idPaywallKey] = currentPaywall.BaseData.Id;
            json[paywallKey] = ((IEncodable)currentPaywall).ToJSON();
            // Stored as a string, and read back through GetPLongOrDefault, which keeps the current
            // value when the key is absent.
            json[lastDayTimestampKey] = lastDayTimestamp.ToString();
            return json;
        }

        /// <summary>
        /// Зчитати дані із кешу.
        /// </summary>
        /// <param name="saveData">JSON-картка збереження.</param>
        private void ReadSave(SimpleJSON.JSONNode saveData)
        {
            int id = -1;
            // A missing or empty save starts a fresh day at the first paywall level.
            if (saveData != null && saveData.Tag != SimpleJSON.JSONNodeType.None)
            {
                int currentPaywallId = saveData[idPaywallKey].AsInt;
                foreach (var p in paywalls)
                {
                    if (p.Id == currentPaywallId)
                    {
                        // Converts the saved Id to a list index; an Id not present in the config
                        // leaves -1 and falls back to index 0.
                        id = currentPaywallId - 1;
                        break;
                    }
                }
                lastDayTimestamp = saveData[lastDayTimestampKey].GetPLongOrDefault(lastDayTimestamp);
            }
            else
            {
                // With no save, the day is stamped as today, so the first level is kept until the
                // day changes.
                lastDayTimestamp =  DateUtils.GetDayStartTimestamp(TimeModule.ActualTime);
            }
            
            // Only the saved level's config is restored here; timers come from the saved paywall
            // node, or start at zero when there is none.
            currentPaywall = new PaywallProcessor(journey, repository, paywalls[id != -1 ? id : 0], saveData != null ? saveData[paywallKey] : null, this);
            SubscribeToPaywall();

            // If the saved penalty is over and the day has changed since it was stamped, the level
            // is reset to the first one right away instead of waiting for the next disable signal.
            long dayTimestamp = DateUtils.GetDayStartTimestamp(TimeModule.ActualTime);
            if (!currentPaywall.IsEnabled && lastDayTimestamp != dayTimestamp)
            {
                OnCurrentPaywallDisabled();
            }
        }

        /// <summary>
        /// Обробка деактивації поточного пейволу.
        /// </summary>
        private void OnCurrentPaywallDisabled()
        {
            // Same day: move one level up, capped at the last entry. For example, with 3 levels,
            // Id 2 gives index 1 and then 2; Id 3 stays at index 2. New day: restamp the day and
            // go back to index 0.
            int id = -1;
            long dayTimestamp = DateUtils.GetDayStartTimestamp(TimeModule.ActualTime);
            if (lastDayTimestamp == dayTimestamp)
            {
                id = currentPaywall.BaseData.Id - 1;
                if (id < paywalls.Count - 1)
                {
                    id++;
                }
            }
            else
            {
                lastDayTimestamp = dayTimestamp;
            }

           
            // The new processor gets no save data, so its session time is drawn at random again
            // and both timers start at 0.
            currentPaywall = new PaywallProcessor(journey, repository, paywalls[id != -1 ? id : 0], null, this);
            SubscribeToPaywall();
            // Raised after the swap, so subscribers already see the next level in CurrentPaywall.
            onPaywallDisabled.OnNext(null);
        }

        /// <summary>
        /// Підписатись на сигнали пейволу.
        /// </summary>
        private void SubscribeToPaywall()
        {
            // Old subscriptions must be dropped before subscribing to the new processor; otherwise
            // the replaced processor would still forward its signals.
            RxUtils.SafeUnsubscribe(ref subscription);
            subscription = new CompositeDisposable();

            currentPaywall.OnPaywallMustBeEnabled.Subscribe(_ => onPaywallMustBeEnabled.OnNext(null)).AddTo(subscription);
            currentPaywall.OnPaywallEnabled.Subscribe(_ => onPaywallEnabled.OnNext(null)).AddTo(subscription);

            // Analytics is reported after OnCurrentPaywallDisabled, once the next level is in
            // place.
            currentPaywall.OnPaywallDisabled.Subscribe(_ =>
            {
                OnCurrentPaywallDisabled();

                AnalyticsManager.Instance.PaywallDisabled();
            }).AddTo(subscription);
        }


        /// <summary>
        /// Підготоватись до перезавантаження.
        /// </summary>
        public void PrepareForRecalculate()
        {
            // A repeated call while a recalculation is underway is ignored, so a value already
            // written to recalculatingOverrideWorkTime is not cleared.
            if (isRecalculate)
            {
                return;
            }

            isRecalculate = true;
            // -1 means no override; Enable falls back to the configured penaltyTime for any value
            // of 0 or below.
            recalculatingOverrideWorkTime = -1;
        }




        /// <summary>
        /// Встановити нові параметри.
        /// </summary>
        public void ApplyParameters()
        {
            // Only applies values gathered after PrepareForRecalculate; otherwise overrideWorkTime
            // is left as it is.
            if (!isRecalculate)
            {
                return;
            }

            isRecalculate = false;
            overrideWorkTime = recalculatingOverrideWorkTime;
        }
        #endregion
    }
}
