using TorroLor;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using System;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storm
{
    /// <summary>
    /// Основной класс и главный действующий элемент Шторма. 
    /// Содержит весь главный функционал на котором основан механизм.
    /// </summary>
    public class StormProcessor : IEncodable, IDisposable
    {
        #region EncodableKeys

        /// <summary>
        /// These keys are also read back in UploadSave. Renaming one makes existing saves load that
        /// field as its default.
        /// </summary>
        private const string distanceToFinishKey = "dstnc_to_fnsh";
        private const string sessionTimeKey = "sssn_tm";
        private const string clockwiseKey = "clckws";
        private const string bathyscapheDeviationKey = "bthscph_dvtn";
        private const string userNotifiedKey = "usr_ntfd";

        #endregion

        /// <summary>
        /// Базовые данные шторма.
        /// </summary>
        private Base baseData;

        /// <summary>
        /// Слежка за подисками.
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();

        /// <summary>
        /// Пользователь уведомлен о завершении штора или еще нет.
        /// </summary>
        private bool isUserNotified = true;

        /// <summary>
        /// Направление в котором аппарат попал в шторм. 
        /// Если по часовой стрелке, то <c>true</c>, иначе <c>false</c>.
        /// </summary>
        private bool clockwise = true;

        /// <summary>
        /// Время окончания шторма.
        /// </summary>
        private float timeToFinish;

        /// <summary>
        /// Время отклонения аппарата от траектории.
        /// </summary>
        private float timeToDeviation;

        /// <summary>
        /// Время длительности шторма.
        /// </summary>
        private long sessionTime;


        private bool stormIsActive;

        /// <summary>
        /// Провайдер репозитория.
        /// </summary>
        private IProvidersRepository repository;

        private IGamingState gamingState;

        /// <summary>
        /// Изменение направление более одного раза подряд.
        /// </summary>
        private bool newDirection;

        /// <summary>
        /// Отклонение батискафа от траектории.
        /// </summary>
        private float bathyscapheDeviation;

        /// <summary>
        /// Расстояние до следующей станции.
        /// </summary>
        private float distanceToFinish;

        /// <summary>
        /// Cкорость передвижения к следующей станции.
        /// </summary>
        private float speedToBorder;

        /// <summary>
        /// Текущая скорость движения.
        /// </summary>
        private float currentSpeed;

        private Subject<Null> onStormChange = new Subject<Null>();
        private Subject<Null> onChangeDeviation = new Subject<Null>();
        private Subject<Null> onStormHelpBuy = new Subject<Null>();

        /// <summary>
        /// Проверяет был ли выполнен Dispose.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Storm progress is a distance that falls from 1 to 0. Deviation from the course lowers
        /// the speed and so stretches the storm. Both subscriptions go into one CompositeDisposable
        /// so that Dispose drops them together. The save is applied last, after baseData is set,
        /// because restoring a storm reads it.
        /// </summary>
        public StormProcessor(Base baseData, Journey journey, IGamingState gamingState, IProvidersRepository repository, JSONNode save)
        {
            this.baseData = baseData;
            this.repository = repository;
            this.gamingState = gamingState;

            journey.OnKilometersChanged.Subscribe(OnKilometersChanged).AddTo(subscription);
            journey.LevelProcessor.MetaLevel.OnLocationIdChanged.Subscribe(OnLocationChanged).AddTo(subscription);

            UploadSave(save);
        }

        /// <summary>
        /// Событие изменения состояния шторма.
        /// </summary>
        public IObservable<Null> OnStormChange
        {
            get
            {
                return onStormChange;
            }
        }

        /// <summary>
        /// Событие изменения направления движения батискафа.
        /// </summary>
        public IObservable<Null> OnChangeDeviation
        {
            get
            {
                return onChangeDeviation;
            }
        }

        /// <summary>
        /// Событие покупки возможности переждать шторм на борту батискафа.
        /// </summary>
        public IObservable<Null> OnStormHelpBuy
        {
            get
            {
                return onStormHelpBuy;
            }
        }

        /// <summary>
        /// Базовые данные шторма.
        /// </summary>
        public Base BaseData
        {
            get
            {
                return baseData;
            }
        }

        /// <summary>
        /// Шторм начат или закончен.
        /// </summary>
        public bool StormIsActive
        {
            get
            {
                return stormIsActive;
            }
        }

        /// <summary>
        /// Текущее отклонение батискафа от траектории.
        /// </summary>
        public float BathyscapheDeviation
        {
            get
            {
                return bathyscapheDeviation;
            }
        }

        /// <summary>
        /// Оставшееся время до конца шторма.
        /// </summary>
        public float TimeToFinish
        {
            get
            {
                return timeToFinish;
            }
        }

        /// <summary>
        /// Уведомлен ли пользователь о завершении шторма или еще нет.
        /// </summary>
        public bool IsUserNotified
        {
            get
            {
                return isUserNotified;
            }
        }

        /// <summary>
        /// Стоимость выкупа одного таймера переждать шторм на борту батискафа.
        /// </summary>
        public CurrencyAmount CurrentHelpHardPayoff
        {
            get
            {
                // The price is charged per started help period. Example: 130 s left, a 60 s period
                // and a cost of 5 give 3 periods, 15 in total. With no time left the price is
                // zero.
                int mul = Mathf.CeilToInt(timeToFinish / baseData.helpPeriodTime);
                return baseData.helpPeriodHardCost * (CurrencyAmount)mul;
            }
        }

        public float CurrentSpeed
        {
            get
            {
                // A value of 1 means full speed; lower values show how much the deviation slows
                // the craft.
                return currentSpeed / speedToBorder;
            }
        }

        ~StormProcessor()
        {
            Dispose();
        }

        /// <summary>
        /// Высвободить ресурсы текущей сущности.
        /// </summary>
        public void Dispose()
        {
            // Guard so that the finalizer and an explicit call unsubscribe only once.
            if (disposed)
            {
                return;
            }

            disposed = true;
            subscription.SafeUnsubscribe();
        }

        /// <summary>
        /// Уведомить пользователя о завершении шторма.
        /// </summary>
        public void UserNotified()
        {
            isUserNotified = true;
            // Saved right away so that the notified state is kept across restarts.
            repository.SaveProvider.Save();
        }

        /// <summary>
        /// Выкупить время окончания шторма.
        /// </summary>
        public void BuyStormStop()
        {
            repository.ShopingProvider.SpendHardCurrency(CurrentHelpHardPayoff, () =>
            {
                // The price is read for analytics before StopStorm zeroes timeToFinish; after
                // StopStorm it would read zero.
                AnalyticsManager.Instance.StormSkip(CurrentHelpHardPayoff);
                onStormHelpBuy.OnNext(null);
                StopStorm();
            }, null);
        }

        /// <summary>
        /// Пересчет выполнения задач.
        /// </summary>
        /// <param name="dt">Временной отрезок.</param>
        /// <param name="isOfflineTick">Является ли данный тик оффлаин тиком.</param>
        /// <param name="isTeleportTick">Является ли данный тик получен во время телепортации</param>
        public void Tick(float dt, bool isOfflineTick = false, bool isTeleportTick = false)
        {
            // Fires on every non-teleport tick while a notification is pending, not just once.
            // Listeners keep receiving it until UserNotified is called.
            if (!isUserNotified && !isTeleportTick)
            {
                onStormChange.OnNext(null);
            }

            if (!stormIsActive)
            {
                return;
            }

            // Distance is checked before it is reduced. The storm therefore ends on the tick after
            // the distance reaches zero, and the last step may take it below zero.
            if (distanceToFinish <= 0f)
            {
                StopStorm();
                return;
            }

            distanceToFinish -= currentSpeed * dt;
            timeToFinish -= dt;

            // Teleport ticks advance progress but never change the deviation.
            if (isTeleportTick)
            {
                return;
            }

            if (timeToDeviation <= 0f)
            {
                TickDeviation(isOfflineTick);
                // Any overshoot is carried over. Example: a 5 s period, the timer at -0.3 and dt
                // 0.2 give 4.5 until the next step.
                timeToDeviation += baseData.periodBetweenDeviations - dt;
            }
            else
            {
                timeToDeviation -= dt;
            }
        }

        /// <summary>
        /// Добавление отклонения движения.
        /// </summary>
        /// <param name="deviation">Процент отклонения.</param>
        public void AddDeviation(float deviation)
        {
            // ChangeDeviation clamps the result to the online bounds and updates speed and
            // remaining time.
            bathyscapheDeviation += deviation;
            ChangeDeviation();
        }

        JSONNode IEncodable.ToJSON()
        {
            // Only progress, direction, deviation, the notification flag and session time are
            // stored; speed and timers are rebuilt on load. sessionTime is written as a string
            // through PLong to match PLong.Parse in UploadSave.
            return new JSONObject()
            {
                [distanceToFinishKey] = distanceToFinish,
                [clockwiseKey] = clockwise,
                [bathyscapheDeviationKey] = bathyscapheDeviation,
                [userNotifiedKey] = isUserNotified,
                [sessionTimeKey] = ((PLong)sessionTime).ToString(),
            };
        }

        /// <summary>
        /// Выгрузить состояние шторма из сейва.
        /// </summary>
        /// <param name="save">Сейв.</param>
        private void UploadSave(JSONNode save)
        {
            // With no save the defaults stay, so no storm runs and no notification is pending.
            if (save != null)
            {
                distanceToFinish = save[distanceToFinishKey].AsFloat;
                clockwise = save[clockwiseKey].AsBool;
                bathyscapheDeviation = save[bathyscapheDeviationKey].AsFloat;
                isUserNotified = save[userNotifiedKey].AsBool;
                sessionTime = (long)PLong.Parse(save[sessionTimeKey].Value);
                // A positive distance means a storm was under way. Speed is rebuilt from the saved
                // session time, and the deviation timer starts at zero so that the first tick
                // deviates again.
                if (distanceToFinish > 0f)
                {
                    StartStorm(true);
                    ChangeDeviation(false);
                }
                else
                {
                    stormIsActive = false;
                }
            }
        }

        private void OnLocationChanged(int id)
        {
            // A storm ends on a location change only when no notification is pending.
            if (stormIsActive && isUserNotified)
            {
                StopStorm();
            }
        }
        
        /// <summary>
        /// Подготовка к шторму.
        /// </summary>
        private void PrepareStorm()
        {
            timeToFinish = sessionTime;
            timeToDeviation = baseData.periodBetweenDeviations;
            // A storm starts at full deviation, so it begins at its slowest speed.
            bathyscapheDeviation = baseData.maxDeviation;
            isUserNotified = false;
            distanceToFinish = 1f; // Значение 1f Совершенно не точное, только потому что игрок все равно не видит данных величин.
        }

        /// <summary>
        /// Запуск шторма.
        /// </summary>
        private void StartStorm(bool fromSave = false)
        {
            stormIsActive = true;
            timeToDeviation = 0f;
            // At zero deviation, a distance of 1 takes sessionTime seconds; for example, 120 gives
            // 1/120 per second.
            speedToBorder = 1f / sessionTime;

            currentSpeed = speedToBorder;
        }

        private void StopStorm()
        {
            timeToFinish = 0f;
            bathyscapheDeviation = 0f;
            distanceToFinish = 0f;
            stormIsActive = false;
            isUserNotified = !isUserNotified;
            onStormChange.OnNext(null);

            if (repository != null)
            {
                repository.SaveProvider.Save();
            }
        }

        private void TickDeviation(bool isOfflineTick = false)
        {
            // While the paywall is shown, the repair degree replaces the normal one. The sign
            // follows the current direction, and offline ticks scale the step by
            // offlineDeviationOrigin.
            float deviation = (gamingState.PaywallManager.CurrentPaywall.IsEnabled ? baseData.degreeOfDeviationRepair : baseData.degreeOfDeviation)
                    * (clockwise ? 1 : -1);
            deviation *= GetOfflineDeviationOrigin(isOfflineTick);

            bathyscapheDeviation += deviation;
            ChangeDeviation(isOfflineTick);
        }

        /// <summary>
        /// Изменение отклонения.
        /// </summary>
        private void ChangeDeviation(bool isOfflineTick = false)
        {
            // Offline ticks scale the clamp bounds by offlineDeviationOrigin as well. The speed
            // formula below still divides by the plain maxDeviation.
            float maxDeviation = baseData.maxDeviation * GetOfflineDeviationOrigin(isOfflineTick);
            float minDeviation = -maxDeviation;

            bathyscapheDeviation = Mathf.Clamp(bathyscapheDeviation, minDeviation, maxDeviation);

            float deviationFactor = Mathf.Abs(bathyscapheDeviation) / baseData.maxDeviation;
            float timeFactor = 1f - 1f / baseData.timeFactor;

            // Example: timeFactor 4 gives 0.75. At full deviation the speed is a quarter of base,
            // so the storm lasts four times longer. A timeFactor of 1 removes the slowdown.
            currentSpeed = speedToBorder - speedToBorder * deviationFactor * timeFactor;

            // Near zero deviation a new direction is rolled once. newDirection prevents a re-roll
            // on the following near-zero updates.
            if (Mathf.Abs(bathyscapheDeviation) < 0.1)
            {
                NewDirection();
            }
            else
            {
                newDirection = false;
            }

            // Remaining time follows the current speed, so it jumps whenever the deviation
            // changes.
            timeToFinish = distanceToFinish / currentSpeed;

            onChangeDeviation.OnNext(null);
        }

        private float GetOfflineDeviationOrigin(bool isOfflineTick)
        {
            return (isOfflineTick) ? baseData.offlineDeviationOrigin : 1f;
        }

        /// <summary>
        /// Выбор нового направления движения.
        /// </summary>
        private void NewDirection()
        {
            if (newDirection)
            {
                return;
            }

            // Range with int arguments excludes the upper bound, so the result is 0 or 1 with
            // equal chance.
            clockwise = UnityEngine.Random.Range(0, 2) < 1 ? true : false;
            newDirection = true;
        }

        private void OnKilometersChanged(PLong km)
        {
            if (!stormIsActive)
            {
                for (int i = 0; i < baseData.kilometers.Length; i++)
                {
                    // The match is exact, so a kilometer passed over in one jump starts no storm.
                    // The first matching entry wins, and no new storm starts while one runs.
                    if ((PLong)baseData.kilometers[i].kilometer == km)
                    {
                        //Запускаем шторм
                        if (baseData.kilometers[i].sessionTime == 0)
                        {
                            // A zero in the entry means the global session time applies.
                            sessionTime = baseData.sessionTime;
                        }
                        else
                        {
                            sessionTime = baseData.kilometers[i].sessionTime;
                        }
                        // PrepareStorm must run first. StartStorm derives the speed from the
                        // sessionTime chosen above and resets the deviation timer to zero, so the
                        // first tick deviates at once.
                        PrepareStorm();
                        StartStorm();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Дата контейнер для хронения базовых данных необходимых для механизма Шторм.
        /// </summary>
        public class Base
        {
            /// <summary> 
            /// Масссив классов, где описанны настройки для шторма на определенном километре. 
            /// </summary>
            public readonly StormKilometer[] kilometers;
            /// <summary> 
            /// Время ожидания до выполнения следующего отклонения батискафа.
            /// </summary>
            public readonly float periodBetweenDeviations;
            /// <summary> 
            /// Процент отклонения батискафа относительно текущего направления.
            /// </summary>
            public readonly float degreeOfDeviation;
            /// <summary>
            /// Процент возвращения батискафа на исходную траекторию.
            /// </summary>
            public readonly float degreeOfDeviationRepair;
            /// <summary> 
            /// Время в течении которого атмосфера бушует, а аппарат уносит течением. 
            /// </summary>
            public readonly long sessionTime;
            /// <summary> 
            /// Фактор замедления времени от 1f до 100f. 
            /// </summary>
            public readonly float timeFactor;
            /// <summary> 
            /// Коэффициент замедления воспримащения времени на борту батискафа. 
            /// </summary>
            public readonly float extractionSpeedFactor;
            /// <summary>
            /// Максимальное отклонение батискафа.
            /// </summary>
            public readonly float maxDeviation;
            /// <summary>
            /// Частота отклонения батискафа для оффлайп симуляции.
            /// </summary>
            public readonly float offlineDeviationOrigin;
            /// <summary> 
            /// Стоимость выкупа одного таймера переждать шторм на борту батискафа. 
            /// </summary>
            public readonly CurrencyAmount helpPeriodHardCost;
            /// <summary>
            /// Время одного таймера переждать шторм на борту батискафа.
            /// </summary>
            public readonly float helpPeriodTime;

            /// <summary>
            /// Получить данные для шторма с JSON.
            /// </summary>
            /// <param name="node">JSON с нужными данными.</param>
            public Base(JSONNode node)
            {
                // Entries keep their config order, which decides which one wins when two share a
                // kilometer.
                var kilometers = node["kilometers"].AsArray;
                this.kilometers = new StormKilometer[kilometers.Count];
                for (int i = 0; i < kilometers.Count; i++)
                {
                    var sk = new StormKilometer(kilometers[i]);
                    this.kilometers[i] = sk;
                }
                periodBetweenDeviations = node["period_between_deviations"].AsFloat;
                degreeOfDeviation = node["degree_of_deviation"].AsFloat;
                degreeOfDeviationRepair = node["degree_of_deviation_repair"].AsFloat;
                sessionTime = node["session_time"].AsLong;
                timeFactor = node["time_factor"].AsFloat;
                extractionSpeedFactor = node["extraction_speed_factor"].AsFloat;
                maxDeviation = node["max_deviation"].AsFloat;
                offlineDeviationOrigin = node["offline_deviation_origin"].AsFloat;
                helpPeriodHardCost = new CurrencyAmount((PDouble)node["help_period_hard_cost"].AsDouble);
                helpPeriodTime = node["help_period_time"].AsFloat;
            }
        }
    }
}
