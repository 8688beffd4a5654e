/*
 * Drives the visuals of an extraction-effect button: two rings spinning in opposite directions, a
 * particle system, and a stream of resource icons pulled toward the center. PrepareView turns the
 * animation on while GetActualPower() is not about 1 and NowJustAdvertising() is false, and off
 * otherwise. Icons are picked at random, weighted by each resource's share of storage capacity.
 * The ring loop and the icon loop are both tweens keyed on this GameObject, so one cancel stops
 * both.
 */
using System.Collections.Generic;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Effects {
    public class ExtractEffectButtonController : EffectBaseController  {
        [SerializeField]
        private Image bigRing = null;
        
        [SerializeField]
        private Image smallRing = null;

        [SerializeField]
        private ParticleSystem particle = null;

        [SerializeField]
        private List<RectTransform> resourceItems = null;

        
        /// <summary>
        /// Maps resource id to weight. CheckResources fills it at each start, and StopAnimation
        /// clears it.
        /// </summary>
        private readonly Dictionary<int, float> probabilitiesMap = 
            new Dictionary<int, float>();
        
        private int currentResourceItemIndex;
        private ResourceStorage resourceStorage = null;
        private Bathyscaphe bathyscaphe;
        private bool destroyed;

        [SerializeField]
        private float minTimeBetween = 0.1f;

        [SerializeField]
        private float maxTimeBetween = 0.2f;


        [SerializeField]
        private float minRadius = 50.0f;

        [SerializeField]
        private float maxRadius = 60.0f;

        [SerializeField]
        private float speedResource = 0.2f;

        [SerializeField] 
        private float scaleResource = 0.5f;

        private Atlas atlas = null;
        private ResourceIconContainer resourceIconContainer = null;
        private System.IDisposable moduleSub;
        private System.IDisposable bathyscapheSub;
        private bool animated;

        [Inject]
        private void Inject (IGamingManager gaming, ResourceIconContainer resourceIconContainer) {
            resourceStorage = gaming.State.BathyscapheModule.ResourceStorage;
            this.resourceIconContainer = resourceIconContainer;
        }

        protected override void Awake () {
            base.Awake();
            atlas = UICache.Instance.TakeAtlas("game");
            
            StopAnimation();
        }

        protected override void Start () {
            base.Start();

            // Setting the flag first lets StopAnimation get past its early return. At start-up,
            // particles are stopped, rings faded out and weights cleared, then the flag is left
            // false.
            animated = true;
            StopAnimation();
            animated = false;
        }

        private void OnEnable () {
            if (!animated) {
                StopAnimation();
            }
            else {
                // Re-enabling while animated restarts the particles; the tween loops are left as
                // they are.
                particle.Play(true);
            }
        }

        protected override void OnDestroy () {
            base.OnDestroy();
            RxUtils.SafeUnsubscribe(ref moduleSub);
            RxUtils.SafeUnsubscribe(ref bathyscapheSub);
            LeanTween.cancel(gameObject);
            // The flag stops a pending icon callback from rescheduling after destruction.
            destroyed = true;
        }

        protected override EffectModule GetModule (EffectProcessor processor) {
            return processor.BathyscapheEffects;
        }

        protected override bool IsValidEffect (Effect effect) {
            return effect != null && effect.ShowInGame && effect is BathyscapheExtractionEffect;
        }

        protected override void PrepareView () {
            // Power near 1, or advertising only, means no animation. A repeated call while already
            // animated does nothing.
            if (!Mathf.Approximately(GetActualPower(), 1.0f) && !NowJustAdvertising()) {
                if (!animated) {
                    StartAnimation();
                }
            }
            else {
                StopAnimation();
            }
        }

        public void StartAnimation () {
            if (animated) {
                return;
            }
            
            particle.Play(true);
            animated = true;
            
            LeanTween.alphaGraphic(bigRing, 1.0f, 0.2f);
            LeanTween.alphaGraphic(smallRing, 1.0f, 0.2f);
            LoopAmination();
            // Weights have to be set before the first icon is picked.
            CheckResources();
            LoopAminationResources();
        }

        public void StopAnimation () {
            if (!animated) {
                return;
            }
            
            particle.Stop(true);

            animated = false;
            // The rotation loop and the icon loop both run on this GameObject, so cancelling it
            // ends both. The ring fades are separate tweens on the ring objects.
            LeanTween.cancel(gameObject);
            LeanTween.cancel(bigRing.gameObject);
            LeanTween.cancel(smallRing.gameObject);
            LeanTween.alphaGraphic(bigRing, 0.0f, 0.2f);
            LeanTween.alphaGraphic(smallRing, 0.0f, 0.2f);
            probabilitiesMap.Clear();
        }

        private void LoopAmination () {
            bigRing.rectTransform.rotation.eulerAngles.Set(0.0f, 0.0f, 0.0f);
            smallRing.rectTransform.rotation.eulerAngles.Set(0.0f, 0.0f, 0.0f);
            if (!animated) {
                return;
            }
            
            // Each turn takes 3 s and restarts itself on completion until animated is false.
            LeanTween
                .value(gameObject, UpdateRotation, 0.0f, 1.0f, 3.0f)
                .setOnComplete(LoopAmination);
        }

        private void UpdateRotation (float value) {
            // A value from 0 to 1 maps to 0 to 360 degrees. For example, 0.25 turns the big ring
            // to 90 and the small ring to -90.
            bigRing.rectTransform.rotation = Quaternion.Euler(0.0f, 0.0f, value * 360.0f);
            smallRing.rectTransform.rotation = Quaternion.Euler(0.0f, 0.0f, -value * 360.0f);
        }

        private void  LoopAminationResources() {
            if (destroyed) {
                return;
            }
            if (!animated) {
                return;
            }
            // A null slot ends the icon loop, since nothing is rescheduled.
            RectTransform itemRect = resourceItems[currentResourceItemIndex];
            if (itemRect == null) {
                return;
            }
            // Slots are used round-robin: with 3 slots, index 2 moves on to 0.
            currentResourceItemIndex = ++currentResourceItemIndex % resourceItems.Count;
            int cellId = RandomUtils.GetRandomKeyFromPorbabilityMap(probabilitiesMap);
            Sprite sprite = GetResourceSprite(cellId);
            Image image = itemRect.GetComponent<Image>();
            image.sprite = sprite;
            image.SetNativeSize();
            itemRect.localScale = Vector3.one;
            // The icon starts at a random angle and a radius between minRadius and maxRadius. Its
            // rotation is a whole number from 0 to 359 degrees, since Random.Range with ints
            // excludes the maximum.
            float rotation = Random.Range(0, 2 * Mathf.PI);
            float radius = Random.Range(minRadius, maxRadius);
            itemRect.anchoredPosition = new Vector2(Mathf.Cos(rotation) * radius, Mathf.Sin(rotation) * radius);
            itemRect.rotation = Quaternion.Euler(0.0f, 0.0f, Random.Range(0, 360));
            itemRect.gameObject.SetActive(true);
            

            // Over speedResource seconds the icon shrinks to scaleResource, moves to the center,
            // then hides. The next icon follows after a random delay, 0.1 to 0.2 s by default.
            LeanTween.scale(itemRect.gameObject, new Vector3(scaleResource,scaleResource, 1), speedResource).setOnComplete(_ => itemRect.gameObject.SetActive(false));
            LeanTween.moveAnchored(itemRect, Vector2.zero, speedResource);
            float time = Random.Range(minTimeBetween, maxTimeBetween);
            LeanTween.delayedCall(gameObject, time, LoopAminationResources);
        }

        private Sprite GetResourceSprite (int id) {
            
            if (resourceIconContainer.TryGetResourceIcons(id,out var icons) && atlas != null) {
                return icons.GetRandomInUiSprite();
                
            }
            return null;
        }

        private void CheckResources () {
            foreach (Resource resource in resourceStorage.AppearedResources) {
                ResourceAmount amount = resourceStorage.GetResourceAmount(resource.Id);
                // Weight is stored amount over capacity. For example, 30 with a capacity of 100
                // gives 0.3.
                ResourceAmount amountInCell = amount / resourceStorage.Capacity;
                probabilitiesMap[resource.Id] = (float)(double)amountInCell;
            }
        }
    }
}
