/*
 * Quest task that completes when the artifact processor reports activation of the artifact whose
 * id is set in the task's definition data.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public sealed class UseAdsEffectsTask : Task
    {
        #region Fields
        /// <summary>
        /// Looked up inside the "data" node, so it does not clash with the task's own top-level id
        /// key.
        /// </summary>
        private const string artifactIdKey = "id";
        private int artifactId;
        #endregion

        #region Constructors
        public UseAdsEffectsTask(JSONNode json) : base(json)
        {
            JSONNode data = json[dataKey];
            artifactId = data[artifactIdKey].AsInt;
        }

        public UseAdsEffectsTask(Task task) : base(task)
        {
            artifactId = ((UseAdsEffectsTask)task).artifactId;
        }
        #endregion

        #region Task
        public override void StartTask(IGamingState gamingState)
        {
            gamingState.ArtifactProcessor.OnActivateArtifact.Subscribe(OnActivateArtifact).AddTo(subscription);
        }
        #endregion
        
        #region Support methods
        /// <summary>
        /// Activations of other artifacts are ignored and leave the subscription in place.
        /// </summary>
        private void OnActivateArtifact(Artifact artifact)
        {
            if (artifactId == artifact.Id)
            {
                Completed = true;
                RxUtils.SafeUnsubscribe(ref subscription);
            }
        }
        #endregion
    }
}
