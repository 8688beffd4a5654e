/*
 * Builds an EntitiesContainer of Artifact.Base records, creating one from each JSON node passed to
 * CreateEntity.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Artifacts
{
    public class ArtifactsDataContainer : EntitiesContainer<Artifact.Base>
    {
        public ArtifactsDataContainer(JSONNode node) : base(node)
        {
        }

        protected override Artifact.Base CreateEntity(JSONNode node)
        {
            return new Artifact.Base(node);
        }
    }
}
