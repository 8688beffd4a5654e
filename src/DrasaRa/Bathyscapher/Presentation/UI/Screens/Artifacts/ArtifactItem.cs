/*
 * Base view for one artifact row. Setting Artifact redraws the row: the localized name, which of
 * the active or inactive object groups is visible, and the timer text. Tick refreshes only the
 * timer, and only while the artifact is active. The name lookup needs both factories, which are
 * taken from the gaming state at injection, so Artifact is meant to be assigned after injection.
 * Each subclass decides in SetTime where the formatted timer string goes.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.ViewModel.UI;
using System;
using DrasaRa.Common;
using UnityEngine;
using Zenject;
using UniRx;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts
{
    public abstract class ArtifactItem : MonoBehaviour
    {
        /// <summary>
        /// Filled in by the owning screen in code, not by the inspector or injection.
        /// </summary>
        [NonSerialized] public ArtifactsScreen screen;

        [SerializeField] protected Text nameText;
        [SerializeField] private GameObject[] activeArtObjects;
        [SerializeField] private GameObject[] notActiveArtObjects;


        protected ResourceFactory resourceFactory;
        protected EffectsFactory effectsFactory;
        private Artifact artifact;

        public Artifact Artifact
        {
            get {
                return artifact; }
            // Every assignment triggers a full UpdateView, even when the same artifact is assigned
            // again; the screen relies on this to refresh rows it reuses.
            set {
                artifact = value;
                UpdateView();
            }
        }

        [Inject]
        void Inject(IGamingManager gamingManager)
        {
            this.resourceFactory = gamingManager.State.ResourceFactory;
            this.effectsFactory = gamingManager.State.EffectsFactory;
        }


        public virtual void Tick()
        {
            // A missing or inactive artifact keeps its last timer text; only active ones count
            // down visibly.
            if (Artifact == null || !Artifact.IsActive)
                return;

            UpdateTimer();
        }


        #region Update View
        protected virtual void UpdateView()
        {
            if (Artifact != null)
            {
                nameText.text = ArtifactsLocalizator.GetDescription(artifact, effectsFactory, resourceFactory).ToUpperInvariant();

                SetActiveSelf(activeArtObjects, Artifact.IsActive);
                SetActiveSelf(notActiveArtObjects, !Artifact.IsActive);

                UpdateTimer();
            }
            else
            {
                // With no artifact, both groups are hidden, so an empty row shows neither state.
                SetActiveSelf(activeArtObjects, false);
                SetActiveSelf(notActiveArtObjects, false);
            }
        }

        protected void UpdateTimer()
        {
            // Timer is passed to TimeUtils as a number of seconds, and the formatted string goes
            // to the subclass.
            SetTime(TimeUtils.SecondsToHHMMSS(Artifact.Timer));
        }

        protected abstract void SetTime(string time);

        protected void SetActiveSelf(GameObject[] objects, bool active)
        {
            // Every array slot must be assigned, because a null entry throws here.
            for (var i = 0; i < objects.Length; i++)
                objects[i].SetActive(active);
        }
        #endregion
    }
}
