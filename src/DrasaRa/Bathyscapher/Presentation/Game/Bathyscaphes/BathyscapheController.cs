/*
 * Abstract base that draws a bathyscaphe from four detail presenters and keeps its own
 * RectTransform sized to them. Assigning Bathyscaphe looks up the view model and loads the asset
 * bundle for the bathyscaphe's visual id. Once that bundle arrives, every installed detail is set
 * up through UpdateForDetail. Each presenter reports back when its setup finishes, which
 * recomputes the bounding box of all presenters, resizes this rect, publishes the size on
 * OnSizeUpdate and moves root so the details sit centred. The held bundle is released when a newer
 * load finishes, on a null bathyscaphe and on Dispose.
 */
using System;
using TorroLor;
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.ViewModel.Game.Bathyscaphe;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public abstract class BathyscapheController : MonoBehaviour, IDisposable
    {
        public bool IsAnimatable
        {
            get => isAnimatable;
            set
            {
                // Only a real change is pushed, and only after Start; Start pushes the current
                // value itself.
                if (isAnimatable == value)
                    return;

                isAnimatable = value;
                if (started)
                    UpdatePresentersView();
            }
        }

        public bool InstallAnimated
        {
            get => isInstallAnimated;
            set => isInstallAnimated = value;
        }

        public bool AutoDetailInstall => autoDetailInstall;
        public bool AutoUpdateRootPosition => autoUpdateRootPosition;
        public bool UpdateOnEnable
        {
            get => updateOnEnable;
            set => updateOnEnable = value;
        }

        public RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
        public IObservable<Vector2> OnSizeUpdate => onSizeUpdate;

        protected Bathyscaphe Bathyscaphe
        {
            get => bathyscaphe;
            set
            {
                // Reassigning the same instance does not reload the bundle.
                if (bathyscaphe == value)
                    return;

                bathyscaphe = value;
                PrepareBathyscaphe();
            }
        }

        protected bool Disposed => disposed;

        private DetailPresenter[] DetailPresenters
        {
            get
            {
                if (detailPresenters == null)
                {
                    // Fixed order: index 0 seeds the bounds in UpdatePresentersOffset.
                    detailPresenters = new DetailPresenter[]
                    {
                        harvesterPresenter,
                        enginePresenter,
                        boosterPresenter,
                        holdPresenter
                    };
                }

                return detailPresenters;
            }
        }

        private DetailPresenter[] detailPresenters;

        [SerializeField]
        private bool autoDetailInstall = true;
        [SerializeField]
        private bool autoUpdateRootPosition = true;
        [SerializeField]
        private bool updateOnEnable = true;
        [SerializeField]
        protected RectTransform root;

        [SerializeField]
        private AnimatableDetailPresenter harvesterPresenter;
        [SerializeField]
        private AnimatableDetailPresenter enginePresenter;
        [SerializeField]
        private AnimatableDetailPresenter boosterPresenter;
        [SerializeField]
        private StaticDetailPresenter holdPresenter;

        [SerializeField]
        private bool isAnimatable = false;
        [SerializeField]
        private bool isInstallAnimated = false;

        private BathyscaphesViewModelContainer bathyscapheViewModels;

        private Bathyscaphe bathyscaphe;
        private BathyscapheViewModel bathyscapheVM;

        private BundlerManager bundler;
        private BundleConfiguration bathyscaphesBundleConfig;
        private BundleInfo currentBundleInfo;
        private IBundleProxy currentBundle;

        private Subject<Vector2> onSizeUpdate = new Subject<Vector2>();

        private RectTransform rectTransform;

        private bool started;
        private bool needRecalculate;
        private bool disposed;

        [Inject]
        private void Inject(GameConfiguration config, BundlerManager bundler, IBundleConfiguration bundleConfig)
        {
            this.bundler = bundler;
            bathyscaphesBundleConfig = bundleConfig.BathyscapheConfiguration;

            bathyscapheViewModels = config.collections.bathyscapheViews;
        }

        private void Awake()
        {
            // Init is the subclass's setup hook and runs on Awake.
            Init();
        }

        private void Start()
        {
            started = true;
            UpdatePresentersView();
        }

        private void OnDestroy()
        {
            Dispose();
        }

        public abstract void Init();

        public virtual void Dispose()
        {
            // Idempotent: OnDestroy and explicit calls can both reach here, but the bundle is
            // unloaded once.
            if (disposed)
                return;

            disposed = true;
            UnloadBundle();
        }

        public void UpdateDetail(Detail detail)
        {
            // Manual updates are accepted only when automatic install is off. The detail is then
            // installed with the InstallAnimated setting.
            if (autoDetailInstall)
                return;

            if (detail == null)
                return;

            UpdateForDetail(detail, isInstallAnimated);
        }

        public void UpdatePresentersOffset()
        {
            // Public calls always recompute, regardless of autoUpdateRootPosition.
            UpdatePresentersOffset(false, false);
        }

        protected virtual void OnBathyscapheLoadStarted()
        {
        }

        protected virtual void OnBathyscapheLoadFinished()
        {
        }

        private void LateUpdate()
        {
            // Set by OnEnable. The refresh runs once, in the following LateUpdate. Because
            // onEnable is true, it runs even when autoUpdateRootPosition is off.
            if (!needRecalculate)
                return;

            needRecalculate = false;
            foreach (var presenter in DetailPresenters)
            {
                presenter.UpdateView();
            }

            UpdatePresentersOffset(true, true);
        }

        private void OnEnable()
        {
            if (updateOnEnable)
                needRecalculate = true;
        }

        private void UpdatePresentersView()
        {
            // Only the three animatable presenters take the flag; the static hold presenter just
            // redraws.
            harvesterPresenter.IsAnimatable = IsAnimatable;
            enginePresenter.IsAnimatable = IsAnimatable;
            boosterPresenter.IsAnimatable = IsAnimatable;
            holdPresenter.UpdateView();

            UpdatePresentersOffset(true, false);
        }

        private void UpdatePresentersOffset(bool internalCall, bool onEnable)
        {
            // Internal calls are skipped when automatic root positioning is off, except the one
            // from LateUpdate after enabling.
            if (internalCall && !onEnable && !autoUpdateRootPosition)
                return;

            var presenters = DetailPresenters;

            float minX = 0f, minY = 0f;
            float maxX = 0f, maxY = 0f;

            for (var i = 0; i < presenters.Length; i++)
            {
                var minPoint = presenters[i].MinPoint;
                var maxPoint = presenters[i].MaxPoint;

                // The first presenter's corners seed the bounds; starting from zero would always
                // put the origin inside the box.
                if (i == 0)
                {
                    minX = minPoint.x;
                    minY = minPoint.y;
                    maxX = maxPoint.x;
                    maxY = maxPoint.y;
                }
                else
                {
                    minX = Mathf.Min(minX, minPoint.x);
                    minY = Mathf.Min(minY, minPoint.y);

                    maxX = Mathf.Max(maxX, maxPoint.x);
                    maxY = Mathf.Max(maxY, maxPoint.y);
                }
            }

            var rect = RectTransform;
            // Example: corners (-50,-20)..(30,40) and (-10,-60)..(80,10) give min (-50,-60), max
            // (80,40) and size 130 by 100. The offset is then (65 - 80, 50 - 40) = (-15, 10),
            // which moves the box to span ±65 by ±50 around root's anchor.
            var size = new Vector2(maxX - minX, maxY - minY);
            rect.sizeDelta = size;
            onSizeUpdate.OnNext(size);

            var offset = new Vector2(rect.sizeDelta.x / 2f - maxX, rect.sizeDelta.y / 2f - maxY);
            root.anchoredPosition = offset;
        }

        // Обновление для новго батискафа
        private void PrepareBathyscaphe()
        {
            if (Disposed)
                return;

            if (bathyscaphe != null)
            {
                // The view model is looked up before the bundle loads, since UpdateForDetail reads
                // it.
                bathyscapheVM = bathyscapheViewModels.GetById(bathyscaphe.Id);
                LoadBundle();
            }
            else
            {
                // A null bathyscaphe just releases the current bundle.
                UnloadBundle();
            }
        }

        private void LoadBundle()
        {
            var id = bathyscaphe.BaseData.visualId;
            currentBundleInfo = bathyscaphesBundleConfig[id];
            // With no bundle configured for this visual id, nothing loads and neither load hook
            // runs. currentBundleInfo is still replaced, so an earlier request still in flight
            // counts as stale.
            if (currentBundleInfo == null)
                return;

            OnBathyscapheLoadStarted();
            bundler.LoadAssetBundle(currentBundleInfo, OnBundleLoadFinished);
        }

        private void OnBundleLoadFinished(BundleLoadInfo loadInfo)
        {
            var isNullOrFail = loadInfo == null || !loadInfo.Success;
            // On failure the previous bundle stays loaded and OnBathyscapheLoadFinished is not
            // called.
            if (isNullOrFail)
                return;

            // A bundle that arrives after Dispose, or after a newer request started, is released
            // at once.
            if (Disposed || loadInfo.info != currentBundleInfo)
            {
                bundler.UnloadAssetBundle(loadInfo.bundle);
                return;
            }

            OnBathyscapheLoadFinished();
            // The previous bundle is released before the new one is stored, so only one is held.
            UnloadBundle();
            
            currentBundle = loadInfo.bundle;
            
            // On a fresh load, details are installed without animation.
            foreach (var detail in bathyscaphe.InstalledDetails)
            {
                UpdateForDetail(detail, false);
            }
        }

        private void UnloadBundle()
        {
            if (currentBundle != null)
            {
                bundler.UnloadAssetBundle(currentBundle);
            }

            currentBundle = null;
        }

        protected void UpdateForDetail(Detail detail, bool installAnimated)
        {
            if (detail == null)
                return;

            DetailPresenter presenter = null;
            // This local shadows the field. The field is read through this and must already be set
            // by assigning Bathyscaphe.
            DetailViewModel bathyscapheVM = null;

            switch (detail.Type)
            {
                case DetailType.Engine:
                    presenter = enginePresenter;
                    bathyscapheVM = this.bathyscapheVM.engine;
                    break;
                case DetailType.Booster:
                    presenter = boosterPresenter;
                    bathyscapheVM = this.bathyscapheVM.booster;
                    break;
                case DetailType.Hold:
                    presenter = holdPresenter;
                    bathyscapheVM = this.bathyscapheVM.hold;
                    break;
                case DetailType.Harvester:
                    presenter = harvesterPresenter;
                    bathyscapheVM = this.bathyscapheVM.harvester;
                    break;

                // Unknown detail types are ignored.
                default:
                    return;
            }

            PreparePresentersForSetup(presenter, installAnimated);
            SetupDetailPresenter(presenter, detail, bathyscapheVM, installAnimated);
        }

        private void PreparePresentersForSetup(DetailPresenter exceptionalPresenter, bool animated)
        {
            foreach (var presenter in DetailPresenters)
            {
                // When animated, every presenter except the target is prepared with needDisable
                // true; otherwise all get false.
                var needDisable = animated && presenter != exceptionalPresenter;
                presenter.PrepareForSetup(needDisable);
            }
        }

        private void SetupDetailPresenter(DetailPresenter presenter, Detail detail, DetailViewModel viewModel, bool installAnimated)
        {
            // currentBundle may be null if no bundle has loaded yet. The callback recomputes
            // bounds once this presenter finishes, as an internal call, so it respects
            // autoUpdateRootPosition.
            presenter.Setup(detail, viewModel, currentBundle, () =>
            {
                UpdatePresentersOffset(true, false);
            }, installAnimated);
        }
    }
}
