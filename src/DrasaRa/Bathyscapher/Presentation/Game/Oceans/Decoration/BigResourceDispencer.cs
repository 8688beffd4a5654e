/*
 * Dispenser of big resource items. Injection wires it to the level's big-resource feeder and pool.
 * Awake fetches the game atlas and resets the timer whenever the gaming state is recalculated.
 * Each spawned item receives its pack plus the linked small-resource dispenser it uses for
 * fragments.
 */
using UnityEngine;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using Zenject;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Resources;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using TorroLor;
using UniRx;
using System;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public sealed class BigResourceDispencer : BasicResourceDispencer<BigResourceBehaviour>
    {
        [SerializeField]
        private ResourceDispencer resourceDispencer;

        private IGamingManager gaming;

        private ResourceIconContainer iconContainer;

        private Atlas atlas;

        private OceanBigResourceParameters parameters;

        public override float TutorialSpeedFactor => this.parameters.tutorialSpeedFactor;

        private IDisposable subscription;

        [Inject]
        private void Inject(IGamingManager gaming, BigResourceBehaviourPool bigPool, ResourceIconContainer iconContainer,
            GameConfiguration gameConfiguration)
        {
            this.gaming = gaming;
            this.feeder = this.gaming.State.Journey.LevelProcessor.BigResourceFeeder;
            this.pool = bigPool;
            this.iconContainer = iconContainer;
            this.parameters = gameConfiguration.data.oceanBigResourceParameters;
        }

        protected override void Awake()
        {
            base.Awake();

            this.atlas = UICache.Instance.TakeAtlas("game");

            // The subscription is kept so OnDestroy can drop it.
            this.subscription = this.gaming.OnRecalculated.Subscribe(_ => { this.ResetTimer(); });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RxUtils.SafeUnsubscribe(ref subscription);
        }

        protected override void SetupBehaviourData(BigResourceBehaviour behaviour, ResourcePack pack)
        {
            behaviour.SetData(pack, this.atlas, resourceDispencer, this.iconContainer);
        }

        protected override void ResetTimer()
        {
            var previvous = this.timeToAppear;

            // A new draw replaces the timer only when it is sooner or when no time is pending. For
            // example, a draw of 8 at speed 2 gives 4. With 5 pending the timer becomes 4; with 3
            // pending it stays 3.
            var random = this.feeder.GenerateTimeToAppear();
            var next = random / this.SpeedOrigin.Value;

            this.timeToAppear = previvous <= 0 || next < previvous ? next : previvous;
        }
    }
}
