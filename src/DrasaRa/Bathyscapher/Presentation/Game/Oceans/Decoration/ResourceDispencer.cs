/*
 * Dispenser of small resource items. At injection it takes the level's resource feeder and pool.
 * It fills each spawned item with a pack and icons. It also spawns bare items on request, which
 * big resources use as fragments. Its timer divides the feeder's time by the current speed.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using DrasaRa.Bathyscapher.ViewModel;
using UnityEngine;
using Zenject;
using DrasaRa.Bathyscapher.Model.Gaming.Resources;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public sealed class ResourceDispencer : BasicResourceDispencer<ResourceBehaviour>
    {
        public ResourcesCollectorController resourcesCollector;
        private ResourceIconContainer container;

        private OceanResourceParameters parameters;

        public override float TutorialSpeedFactor => this.parameters.tutorialSpeedFactor;

        [Inject]
        private void Inject(IGamingManager game, ResourceBehaviourPool pool, ResourceIconContainer container,
            GameConfiguration gameConfiguration)
        {
            this.feeder = game.State.Journey.LevelProcessor.ResourceFeeder;
            this.pool = pool;

            this.container = container;
            this.parameters = gameConfiguration.data.oceanResourceParameters;
        }

        protected override void SetupBehaviourData(ResourceBehaviour behaviour, ResourcePack pack)
        {
            behaviour.SetData(pack, container, this);
        }

        /// <summary>
        /// Spawns and tracks an item with no pack or view. The caller sets icons and amount, as
        /// BigResourceBehaviour does for its fragments.
        /// </summary>
        public ResourceBehaviour GenerateBehaviour()
        {
            var behaviour = this.pool.Spawn();

            behaviour.dispencer = this;
            behaviour.resourceDispencer = this;
            this.AddBehaviour(behaviour);

            return behaviour;
        }

        protected override void ResetTimer()
        {
            // For example, a draw of 6 at speed 1.5 gives 4.
            this.timeToAppear = this.feeder.GenerateTimeToAppear() / this.SpeedOriginValue;
        }
    }
}
