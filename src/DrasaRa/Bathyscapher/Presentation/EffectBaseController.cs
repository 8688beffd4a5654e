/*
 * Base for UI components whose look follows one "power" value derived from active effects and ad
 * artifacts. Start seeds the effect list from the module returned by GetModule and keeps it in
 * sync through the new-effect and effect-end streams, both filtered by IsValidEffect. It also
 * re-targets whenever artifacts change. Every change goes through StartAnimation, which tweens
 * currentPwr toward CalculateNewPower. Each tween step runs UpdatePwr, which calls the subclass
 * PrepareView and then publishes the value on OnUpdatePwr.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation
{
    public abstract class EffectBaseController : MonoBehaviour
    {
        /// <summary>
        /// minPwr and maxPwr bound the raw power range. pwrVisualScale is the width of the visual
        /// output, so visual power runs from 1 up to just under 16.
        /// </summary>
        public const float minPwr = 1;
        public const int maxPwr = 16;
        public const float pwrVisualScale = 15;
        public const float minVisualPwr = 1;
        /// <summary>
        /// Used twice: as the exponent of the visual curve and as the tween speed, in power units
        /// per second.
        /// </summary>
        public const float pwrDegree = 3;
        public const float normalPwrScale = 1f;
        public const float adsPwrScale = 1f;

        public IObservable<float> OnUpdatePwr => onUpdatePwr;

        private bool destroyed;

        /// <summary>
        /// Starts at the minimum, so GetFactorPower reports 0 until the first update.
        /// </summary>
        private float currentPwr = minPwr;
        /// <summary>
        /// -1 means no tween is running; any other value is the LeanTween id to cancel when
        /// re-targeting.
        /// </summary>
        private int idLeanTwean = -1;

        private IGamingManager gaming;
        protected LinkedList<Effect> effects = new LinkedList<Effect>();
        protected Subject<float> onUpdatePwr = new Subject<float>();

        [Inject]
        private void Inject(IGamingManager gaming)
        {
            this.gaming = gaming;
        }

        // Called when the script instance is being loaded.
        protected virtual void Awake()
        {
        }

        // Start is called before the first frame update
        protected virtual void Start()
        {
            // начинать слушать слушать o обновлении артефактов
            gaming.State.ArtifactProcessor.OnArtifactsUpdated.Subscribe(_ => StartAnimation())
                .AddTo(this);

            // обработчик эффектов
            // подписываемся на получение новых эффектов
            var processor = GetModule(gaming.State.EffectProcessor);
            // The artifact subscription above stays in place even without a module. In that case
            // no effects are tracked, and currentPwr stays at minPwr with no initial view update.
            if (processor == null)
                return;
            processor.OnNewEffect.Where(IsValidEffect).Subscribe(OnNewEffect).AddTo(this);
            processor.OnEffectEnd.Where(IsValidEffect).Subscribe(OnEffectEnd).AddTo(this);

            // Effects already held by the module are added here, so ones that became active before
            // subscribing are included.
            foreach (var effect in processor.TempEffects)
            {
                if (!IsValidEffect(effect))
                    continue;
                effects.AddLast(effect);
            }

            if (effects.Count > 0)
            {
                StartAnimation();
            }
            else
            {
                // With no effects there is nothing to animate, so the view gets its starting power
                // at once, without a tween.
                UpdatePwr(CalculateNewPower(false));
            }
        }

        protected virtual void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            destroyed = true;
        }

        public float GetFactorPower()
        {
            // Example: currentPwr 16 gives (16 - 1) / 15 = 1, and 8.5 gives 0.5. The minimum gives
            // 0 either way.
            if (currentPwr == minPwr)
                return 0f;
            var powerFactor = (currentPwr - minPwr) / pwrVisualScale;
            return powerFactor;
        }

        protected bool NowJustAdvertising()
        {

            // True only when the ads artifact is active and the product of tracked effect powers
            // matches its power within float tolerance. A product of 1 always yields false.
            if (GetActualPower() == 1)
                return false;

            var ads = gaming.State.ArtifactProcessor.AdsArtifact;
            var powerAds = ads.IsActive ? ads.baseData.power : 1;

            return Mathf.Approximately(GetActualPower(), powerAds);
        }

        protected float GetAdvertisingPower()
        {
            var ads = gaming.State.ArtifactProcessor.AdsArtifact;

            // An inactive ads artifact contributes 0 here, not the 1 used in NowJustAdvertising.
            var powerAds = ads.IsActive ? ads.baseData.power : 0;

            return powerAds * adsPwrScale;
        }

        /// <summary>
        /// получить текущую мощность эффекта
        /// </summary>
        protected virtual float GetPower()
        {
            return currentPwr;
        }

        /// <summary>
        /// вычисление новой мощности эффекта
        /// </summary>
        protected virtual float CalculateNewPower(bool considerAdsEffect = false)
        {
            // Multiplies all effect powers together. Unless considerAdsEffect is true, it then
            // divides out each active ads artifact's power and collects those powers in adsPower.
            var pwr = normalPwrScale;
            // нормализованная мощность эффекта 
            foreach (var e in effects)
            {
                pwr *= e.power * normalPwrScale;
            }

            var adsPower = adsPwrScale;
            if (!considerAdsEffect)
            {
                foreach (var e in gaming.State.ArtifactProcessor.ActiveArtifacts)
                {
                    if (e.baseData.isForAds)
                    {
                        adsPower *= e.baseData.power;
                        pwr /= e.baseData.power * normalPwrScale;
                    }
                }
            }


            //применяем нормализованную силу эффекта к изображению
            pwr = CalculateVisualPower(pwr);

            // The ads contribution is added after the curve, not fed through it. Example: effects
            // 2 and 3 with an active ads artifact of power 2 give 6 / 2 = 3, which the curve maps
            // to about 5.95, then 5.95 + 2 = 7.95, clamped to 1..16.
            if ((float) adsPower != adsPwrScale)
            {
                pwr += adsPower * adsPwrScale;
                pwr = Mathf.Clamp(pwr, minPwr, maxPwr);
            }

            return pwr;
        }

        /// <summary>
        /// получить нормализованную мощность эффекта
        /// </summary>
        protected virtual float GetActualPower()
        {
            // Raw product of effect powers with no scaling or curve; it is 1 when the list is
            // empty.
            var pwr = minPwr;
            foreach (var e in effects)
            {
                pwr *= e.power;
            }

            return pwr;
        }

        /// <summary>
        /// Hook run with the raw power of each newly arrived effect, before the animation toward
        /// the new target starts.
        /// </summary>
        protected virtual void SetNewEffect(float value)
        {
        }

        /// <summary>
        /// пересчитать мощность в визуальном представлении
        /// </summary>
        private float CalculateVisualPower(float pwr)
        {
            // обрузаем диапазон значений
            pwr = Mathf.Clamp(pwr, minPwr, maxPwr) - 1;
            // высчитываем визуальное отображение мощности
            var pwrVisual = minPwr + pwrVisualScale * (1f - Mathf.Pow(maxPwr - pwr, pwrDegree) / Mathf.Pow(maxPwr, pwrDegree));
            // Clamps to 1..16, shifts to 0..15 and applies an inverted cubic curve. Raw 1 maps to
            // 1, raw 2 to 1 + 15 * (1 - 15^3 / 16^3) ≈ 3.64, and raw 16 to about 15.996, so low
            // powers rise quickly and high ones flatten.
            return pwrVisual;
        }

        private void OnNewEffect(Effect effect)
        {
            effects.AddLast(effect);
            SetNewEffect(effect.power);
            StartAnimation();
        }

        private void OnEffectEnd(Effect effect)
        {
            // LinkedList.Remove drops the first equal node. If the effect was never added, the
            // list stays unchanged but the animation still re-targets.
            effects.Remove(effect);
            StartAnimation();
        }

        private void StartAnimation()
        {
            // Once OnDestroy has run, nothing is animated or updated any more.
            if (destroyed)
                return;

            // Cancels the running tween so only one drives currentPwr. The new tween starts from
            // wherever the old one stopped.
            if (idLeanTwean != -1)
            {
                LeanTween.cancel(idLeanTwean);
                idLeanTwean = -1;
            }

            float powerPlateTarget = CalculateNewPower();

            // A destroyed Unity object compares equal to null. In that case the target is applied
            // directly rather than tweened.
            if (this == null || gameObject == null)
            {
                UpdatePwr(powerPlateTarget);
                return;
            }

            // Duration is the distance divided by pwrDegree: going from 1 to 7 takes 6 / 3 = 2
            // seconds. The completion callback clears the id so a finished tween is not cancelled
            // later.
            var tween = LeanTween.value(gameObject, UpdatePwr, currentPwr, powerPlateTarget, Mathf.Abs(currentPwr - powerPlateTarget) / pwrDegree)
                                 .setOnComplete(() => idLeanTwean = -1);
            idLeanTwean = tween == null ? -1 : tween.uniqueId;
        }

        private void UpdatePwr(float pwr)
        {
            // currentPwr must be set before PrepareView, so that GetPower in the subclass sees the
            // new value.
            currentPwr = pwr;
            PrepareView();
            onUpdatePwr.OnNext(pwr);
        }

        // Используется для обновления внешнего вида эффекта
        protected abstract void PrepareView();

        // Используется проверки является ли эффект эффектом этого блока
        protected abstract bool IsValidEffect(Effect effect);

        // Используется для возвращения связаного с эффектом модуля
        protected abstract Model.Gaming.Effects.EffectModule GetModule(EffectProcessor processor);
    }
}
