/*
 * Runs a session timer, and once it passes a randomly chosen session length, starts a penalty
 * period and counts it down. Tick and OfflineTick split each time step: penalty time is consumed
 * first, and only the remainder is returned to the caller. Paused states leave the session clock
 * untouched. Reactive subscriptions on the two timers drive Enable and Disable, so any code that
 * changes a timer can raise the enabled and disabled events. PurchasePaywall can end the penalty
 * early, either for free or for hard currency. All timers round-trip through ToJSON and the
 * constructor.
 */
using System;
using System.Linq;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using UniRx;
using TorroLor.GameCore.Features.Clans;
using TorroLor.GameCore;

namespace DrasaRa.Bathyscapher.Model.Repeller
{
    public class RepellerProcessor : IEncodable
    {
        /// <summary>
        /// Configuration read once from JSON. Its times share the units of the dt values passed to
        /// the tick methods, since both feed the same timers.
        /// </summary>
        public sealed class Base
        {
            public readonly float firstSessionTime;
            public readonly float sessionMinTime;
            public readonly float sessionMaxTime;
            public readonly float sessionStopTimeAfterPurchase;
            public readonly float penaltyTime;
            public readonly CurrencyAmount penaltyPeriodHardCost;
            public readonly float penaltyPeriodTime;
            public readonly float sessionResetTime;
            public readonly float allowableTimeOffline;
            public readonly bool considerTimeInClans;

            public Base(SimpleJSON.JSONNode node)
            {
                firstSessionTime = node["first_session_time"].AsFloat;
                sessionMinTime = node["session_min_time"].AsFloat;
                sessionMaxTime = node["session_max_time"].AsFloat;
                penaltyTime = node["penalty_time"].AsFloat;
                penaltyPeriodHardCost = (CurrencyAmount)new PDouble(node["penalty_period_hard_cost"].AsDouble);
                penaltyPeriodTime = node["penalty_period_time"].AsFloat;
                sessionResetTime = node["session_reset_time"].AsFloat;
                considerTimeInClans = node["consider_time_in_clans"].AsBool;
                sessionStopTimeAfterPurchase = node["session_stop_time_after_purchase"].AsFloat;
            }
        }

        /// <summary>
        /// Save keys; ToJSON and the constructor must use the same ones.
        /// </summary>
        private const string sessionTimeKey = "sssn_tm";
        private const string sessionTimerKey = "sssn_tmr";
        private const string sessionStopTimerKey = "sssn_stp_tmr";
        private const string penaltyTimerKey = "pnlt_tmr";
        private const string firstSessionCompletedKey = "frst_ssn_cmpltd";

        private readonly Base baseData;
        private readonly IProvidersRepository repository;

        /// <summary>
        /// Length of the current session: Enable fires when sessionTimer reaches this value.
        /// </summary>
        private float sessionTime;

        /// <summary>
        /// When positive, Enable uses this penalty length instead of baseData.penaltyTime; -1 means
        /// use the configured value.
        /// </summary>
        private float overrideWorkTime = -1f;
        private bool isRecalculate;

        private bool firstSessionCompleted;

        /// <summary>
        /// Staging value between PrepareForRecalculate and ApplyParameters. It reaches
        /// overrideWorkTime only in ApplyParameters.
        /// </summary>
        private float recalculatingOverrideWorkTime = -1f;

        private ClansFeature clansFeature;

        private FloatReactiveProperty sessionTimer = new FloatReactiveProperty();
        private FloatReactiveProperty penaltyTimer = new FloatReactiveProperty();
        /// <summary>
        /// While positive, online ticks count this down instead of advancing the session timer.
        /// </summary>
        private float sessionStopAfterPurchaseTimer;

        private Subject<TorroLor.Null> onRepellerEnabled = new Subject<TorroLor.Null>();
        private Subject<TorroLor.Null> onRepellerDisabled = new Subject<TorroLor.Null>();

        public RepellerProcessor
        (
            Journey journey, 
            IProvidersRepository repository, 
            Base baseData, 
            SimpleJSON.JSONNode saveData)
        {
            clansFeature = BBGC.Features.GetFeature<ClansFeature>();

            this.repository = repository;
            this.baseData = baseData;

            if (saveData != null)
            {
                // A save that lacks this key counts as completed. Only a missing save starts with
                // the first session uncompleted, which makes the repeller free.
                firstSessionCompleted = saveData[firstSessionCompletedKey].Tag == SimpleJSON.JSONNodeType.None ? 
                    true : 
                    saveData[firstSessionCompletedKey].AsBool;
            }
            else
            {
                firstSessionCompleted = false;
            }

            // A new game starts with firstSessionTime. Any non-positive length, whether saved or
            // configured, is replaced by a random one between the configured minimum and maximum.
            sessionTime = saveData != null ? saveData[sessionTimeKey].AsFloat : baseData.firstSessionTime;
            if (sessionTime <= 0)
            {
                sessionTime = UnityEngine.Random.Range(baseData.sessionMinTime, baseData.sessionMaxTime);
            }
            sessionTimer.Value = saveData != null ? saveData[sessionTimerKey].AsFloat : 0f;
            penaltyTimer.Value = saveData != null ? saveData[penaltyTimerKey].AsFloat : 0f;
            sessionStopAfterPurchaseTimer = saveData != null ? saveData[sessionStopTimerKey].AsFloat : 0f;

            // The subscriptions are made after the timers are loaded, so restoring saved values
            // raises nothing. Disable fires only on the step where the penalty timer drops from
            // positive to zero or below, whether PenaltyTick or Reset causes it.
            penaltyTimer.Pairwise<float>().Where(p => p.Previous > 0 && p.Current <= 0)
                .Select(_ => (TorroLor.Null)null).Subscribe(_ =>
                {
                    Disable();
                });

            // The filter reads the sessionTime field at each change, so a rerolled length applies
            // at once. Enable fires when the timer crosses it upward, e.g. 58 to 61 with a length
            // of 60.
            sessionTimer.Pairwise<float>().Where(p => p.Previous < sessionTime && p.Current >= sessionTime)
                .Select(_ => (TorroLor.Null)null).Subscribe(_ =>
                {
                    Enable();
                });
        }


        public CurrencyAmount CurrentHelpHardPayoff
        {
            get
            {
                // Charges per started period: 130 s left with 60 s periods gives ceil(2.17) = 3
                // periods. With no penalty left, the cost is nothing.
                var fragments = UnityEngine.Mathf.CeilToInt(PenaltyTimer / baseData.penaltyPeriodTime);
                return baseData.penaltyPeriodHardCost * fragments;
            }
        }

        public float SessionTimer => sessionTimer.Value;
        public float PenaltyTimer => penaltyTimer.Value;

        /// <summary>
        /// Free with the subscription feature, or before any penalty has ever ended.
        /// </summary>
        public bool IsFree => repository.ShopingProvider.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.ANTI_EGRO)
            || !firstSessionCompleted;

        /// <summary>
        /// Enabled means a penalty is running.
        /// </summary>
        public bool IsEnabled => PenaltyTimer > 0f;

        public Base BaseData => baseData;

        public IObservable<TorroLor.Null> OnRepellerEnabled => onRepellerEnabled;
        public IObservable<TorroLor.Null> OnRepellerDisabled => onRepellerDisabled;

        /// <summary>
        /// A two-phase update: repeated calls before ApplyParameters are ignored, and
        /// ApplyParameters without this call does nothing.
        /// </summary>
        public void PrepareForRecalculate()
        {
            if (isRecalculate) return;

            isRecalculate = true;
            recalculatingOverrideWorkTime = -1f;
        }

        public void ApplyParameters()
        {
            if (!isRecalculate) return;

            isRecalculate = false;
            overrideWorkTime = recalculatingOverrideWorkTime;
        }

        /// <summary>
        /// Returns the part of dt that a penalty does not consume: while enabled, only the overflow
        /// past the penalty end; otherwise the whole dt. The checks run in priority order, and each
        /// early return leaves the session timer where it was.
        /// </summary>
        public float Tick(float dt, bool isTeleportTick)
        {
            if (IsEnabled)
            {
                return PenaltyTick(dt);
            }

            if (isTeleportTick)
            {
                return dt;
            }

            // Пухи временно не тикает, пока открыты кланы, если отключены параметры в РЦ
            if (clansFeature.Core.IsClansShowed && !baseData.considerTimeInClans)
            {
                return dt;
            }

            // Не тикать, пока показывается обучалка
            if (repository.TutorialManager.CanShowNewBathyscapheTutorial)
            {
                return dt;
            }

            //если таймер не истек - тикать не начнем
            if (sessionStopAfterPurchaseTimer > 0)
            {
                // The overshoot on the last step is not counted toward the session. With 1 s left
                // and dt 3, the timer drops to -2 and no session time is added this tick.
                sessionStopAfterPurchaseTimer -= dt;
                return dt;
            }

            return SimpleTick(dt);
        }

        /// <summary>
        /// Offline time never advances the session timer. It can only end a penalty, clear the
        /// session count when the absence lasts at least sessionResetTime, and count down the
        /// post-purchase pause.
        /// </summary>
        public float OfflineTick(float dt)
        {
            // While a penalty runs, only the overflow is returned, and this call skips the reset
            // check.
            if (IsEnabled)
            {
                return PenaltyTick(dt);
            }

            if (dt >= baseData.sessionResetTime)
            {
                sessionTimer.Value = 0;
            }

            if (sessionStopAfterPurchaseTimer > 0f)
            {
                sessionStopAfterPurchaseTimer -= dt;
            }

            return dt;
        }

        /// <summary>
        /// Also invoked from the sessionTimer subscription during SimpleTick. It starts the
        /// penalty, restarts the session count and rolls a new session length.
        /// </summary>
        public void Enable()
        {
            if (overrideWorkTime <= 0)
            {
                penaltyTimer.Value = baseData.penaltyTime;
            }
            else
            {
                penaltyTimer.Value = overrideWorkTime;
            }

            sessionTimer.Value = 0;
            sessionTime = UnityEngine.Random.Range(baseData.sessionMinTime, baseData.sessionMaxTime);

            onRepellerEnabled.OnNext((TorroLor.Null)null);
            AnalyticsManager.Instance.RepellerEnabled();
        }

        /// <summary>
        /// Only marks the first session done and reports it; timers are left as they are. The
        /// penalty-timer subscription normally calls this.
        /// </summary>
        public void Disable()
        {
            if (!firstSessionCompleted)
            {
                firstSessionCompleted = true;
            }
            onRepellerDisabled.OnNext((TorroLor.Null)null);
            AnalyticsManager.Instance.RepellerDisable();
        }

        /// <summary>
        /// The free path ends the penalty without starting the post-purchase pause. The paid path
        /// prices the remaining penalty, and Reset runs only from the success callback given to
        /// SpendHardCurrency.
        /// </summary>
        public void PurchasePaywall(Block onSuccess, FailBlock onFail)
        {
            if (IsFree)
            {
                Reset();
                DelegateUtils.SafeInvoke(onSuccess);
            }
            else
            {
                // Captured before spending, so analytics reports the same amount that was passed
                // to SpendHardCurrency.
                var price = CurrentHelpHardPayoff;
                repository.ShopingProvider.SpendHardCurrency(price, () =>
                    {
                        Reset(afterPurchase: true);
                        DelegateUtils.SafeInvoke(onSuccess);
                        AnalyticsManager.Instance.PurchaseOfRepeller(price);
                    }, 
                    onFail);
            }
        }

        /// <summary>
        /// Zeroing a positive penalty timer triggers Disable through the subscription. The guards
        /// leave timers that are already zero untouched.
        /// </summary>
        public void Reset(bool afterPurchase = false)
        {
            sessionTime = UnityEngine.Random.Range(baseData.sessionMinTime, baseData.sessionMaxTime);

            //таймер следующей активации Пухи после оплаты сеанса
            if (afterPurchase)
            {
                sessionStopAfterPurchaseTimer = baseData.sessionStopTimeAfterPurchase;
            }

            if (penaltyTimer.Value > 0)
            {
                penaltyTimer.Value = 0;
            }

            if (sessionTimer.Value > 0)
            {
                sessionTimer.Value = 0;
            }
        }

        SimpleJSON.JSONNode IEncodable.ToJSON()
        {
            SimpleJSON.JSONNode saveData = new SimpleJSON.JSONObject()
            {
                [sessionTimerKey] = sessionTimer.Value,
                [penaltyTimerKey] = penaltyTimer.Value,
                [sessionTimeKey] = sessionTime,
                [firstSessionCompletedKey] = firstSessionCompleted,
                [sessionStopTimerKey] = sessionStopAfterPurchaseTimer
            };
            return saveData;
        }

        private float SimpleTick(float dt)
        {
            // Advancing this timer can trigger Enable through its subscription within this same
            // call.
            sessionTimer.Value += dt;
            return dt;
        }

        /// <summary>
        /// Example: with 2 s of penalty left and dt 5, the timer becomes 0 and 3 is returned. With
        /// 10 s left, it becomes 5 and 0 is returned.
        /// </summary>
        private float PenaltyTick(float dt)
        {
            float penaltyEndTime = penaltyTimer.Value;
            penaltyEndTime -= dt;
            float rest = 0;
            if (penaltyEndTime < 0)
            {
                rest = -penaltyEndTime;
                penaltyEndTime = 0;
            }

            penaltyTimer.Value = penaltyEndTime;

            return rest;
        }
    }
}
