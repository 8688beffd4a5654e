/*
 * Checks whether the player holds the amounts that a tutorial step requires, and tells the
 * tutorial manager when they do. The constructor links each requirement to the stored resource, or
 * to a new one from the resource factory when storage lacks it. It later swaps in resources that
 * the storage reports as new. Tick polls the totals on every call.
 */
namespace DrasaRa.Bathyscapher.Model.Tutorial
{
    using System.Collections.Generic;
    using DrasaRa.Bathyscapher.Model.Gaming;
    using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
    using UniRx;

    public class ResourceCheker
    {
        private TutorialManager tutorialManager;
        private ResourceStorage resourceStorage;
        private IList<NeededResource> neededResources;

        public ResourceCheker(IList<NeededResource> neededResources, TutorialManager tutorialManager, IGamingState gamingState)
        {
            this.tutorialManager = tutorialManager;
            this.resourceStorage = gamingState.BathyscapheModule.ResourceStorage;
            foreach (var res in neededResources)
            {
                // A resource missing from storage is created by the factory, so every requirement
                // has a Resource to compare against.
                if (resourceStorage.GetResource(res.id_resource) == null)
                {
                    res.Resource = gamingState.ResourceFactory.CreateResourceWithId(res.id_resource);
                }
                else
                {
                    res.Resource = resourceStorage.GetResource(res.id_resource);
                }
            }

            this.neededResources = neededResources;
            gamingState.BathyscapheModule.ResourceStorage.OnNewResource.Subscribe(OnNewResource);
        }

        public IList<NeededResource> NeededResources => neededResources;

        /// <summary>
        /// Replaces the factory-made placeholder with the storage's own instance, so later amounts
        /// come from what the player actually collects.
        /// </summary>
        public void OnNewResource(Resource resource)
        {
            foreach (var res in neededResources)
            {
                if (resource.Id == res.id_resource)
                {
                    res.Resource = resource;
                }
            }
        }

        public bool AreResourcesCollected()
        {
            var areResourcesCollected = true;
            foreach (var res in neededResources)
            {
                // Collection succeeds only when every required amount is at most the amount held;
                // the first shortfall ends the check.
                if (res.amount > res.Resource.Amount)
                {
                    areResourcesCollected = false;
                    break;
                }
            }

            return areResourcesCollected;
        }

        public void Tick(float dt)
        {
            // The manager is told on every tick while the condition holds, not only the first
            // time.
            if (AreResourcesCollected())
            {
                tutorialManager.ResourcesCollected();
            }
        }
    }
}
