/*
 * Moves a UI marker down through its parent once every configured number of travelled meters, then
 * snaps it back to the top. The cycle length depends on the bathyscaphe's current speed. Start
 * sorts the speed thresholds, measures the parent height and subscribes to bathyscaphe installs.
 * For each installed bathyscaphe, power-parameter updates pick a threshold entry, and Update reads
 * that entry every frame to place the marker. Both subscriptions are released in OnDestroy.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using BathyscapheParameters = DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Odometer {
    [RequireComponent(typeof(RectTransform))]
    public class MeterMarkerController : MonoBehaviour {
        /// <summary>
        /// Speed thresholds, each with its meter cycle. Start sorts them ascending by
        /// bathyscapheSpeed, so the lookup can take the first entry whose speed is not exceeded.
        /// </summary>
        [SerializeField] MeterMarkerMoveParameter[] parameters;

        RectTransform rectTransform;
        Journey journey;
        BathyscapheModule bathyscapheModule;

        float height;
        /// <summary>
        /// Null until the first power-parameter update arrives, or when no parameters are
        /// configured; Update then falls back to a 1-meter cycle.
        /// </summary>
        MeterMarkerMoveParameter selectedParam;

        CompositeDisposable commonSub = new CompositeDisposable();
        /// <summary>
        /// Kept apart from commonSub so it can be replaced each time another bathyscaphe is
        /// installed.
        /// </summary>
        IDisposable bathyscapheSub;

        [Inject]
        void Inject(IGamingManager gaming) {
            this.journey = gaming.State.Journey;
            this.bathyscapheModule = gaming.State.BathyscapheModule;
        }

        void Start() {
            if (parameters != null) Array.Sort(parameters);

            rectTransform = GetComponent<RectTransform>();
            // Measured once, so a later change to the parent's size does not move the marker's
            // range.
            height = ((RectTransform) rectTransform.parent).rect.size.y;

            bathyscapheModule.OnBathyscapheInstalled.Subscribe(OnBathyscapheChange)
                .AddTo(commonSub);
            // Applied directly to the current bathyscaphe, so its parameter stream is subscribed
            // without waiting for an install event.
            OnBathyscapheChange(bathyscapheModule.Bathyscaphe);
        }

        void OnDestroy() {
            RxUtils.SafeUnsubscribe(ref commonSub);
            RxUtils.SafeUnsubscribe(ref bathyscapheSub);
        }

        void Update() {
            // A negative cycle is made positive, and a zero cycle returns early so the division
            // below never divides by zero.
            var cycle = Mathf.Abs(selectedParam?.meterCycle ?? 1);
            if (cycle == 0) return;

            var oldPos = rectTransform.anchoredPosition;
            // Example: cycle 50 and 120 meters give 120 % 50 = 20, a progress of 0.4, and y = 0.6
            // × height. The marker slides down from the top and jumps back every 50 meters.
            var cycleProgress = 1 / cycle * (journey.Meters % cycle);
            oldPos.y = height - cycleProgress * height;
            rectTransform.anchoredPosition = oldPos;
        }

        void OnBathyscapheChange(Bathyscaphe bathyscaphe) {
            // Drops the previous bathyscaphe's stream so only the installed one drives the
            // selection.
            RxUtils.SafeUnsubscribe(ref bathyscapheSub);
            bathyscapheSub = bathyscaphe.PowerParam.OnParametersUpdated.Subscribe(OnBathyscapheParamsUpdate);
        }

        void OnBathyscapheParamsUpdate(BathyscapheParameters.PowerParameter powerParam) {
            if (parameters == null || parameters.Length == 0) {
                selectedParam = null;
                return;
            }

            // Linear scan over the sorted thresholds. With thresholds 5, 10 and 20, a speed of 7
            // picks the 10 entry, and a speed of exactly 10 also picks it.
            foreach (var p in parameters) {
                if (powerParam.Speed > p.bathyscapheSpeed) {
                    continue;
                }

                selectedParam = p;
                return;
            }

            // A speed above every threshold uses the entry with the highest speed, e.g. 25 picks
            // the 20 entry.
            selectedParam = parameters[parameters.Length - 1];
        }

        [Serializable]
        class MeterMarkerMoveParameter : IComparable<MeterMarkerMoveParameter> {
            public double bathyscapheSpeed;
            public float meterCycle;

            /// <summary>
            /// Orders ascending by bathyscapheSpeed, with a non-null entry sorting before a null
            /// one. It compares the sign of the difference rather than casting a double to int.
            /// </summary>
            int IComparable<MeterMarkerMoveParameter>.CompareTo(MeterMarkerMoveParameter other) {
                if (other == null) return -1;
                var diff = bathyscapheSpeed - other.bathyscapheSpeed;

                if (diff == 0)
                    return 0;
                return diff < 0 ? -1 : 1;
            }
        }
    }
}
