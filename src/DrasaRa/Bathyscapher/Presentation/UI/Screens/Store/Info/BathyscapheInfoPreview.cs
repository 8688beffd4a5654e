/*
 * Shows the statistic view for the installed bathyscaphe with a blocker active, and takes it down
 * when the statistic requests close. ShowBathyscaphe subscribes to the close request. Close
 * unsubscribes, tells the screen, hides the bathyscaphe and asks the statistic to hide. Closed
 * runs as that hide callback and deactivates the statistic and the blocker. screen must be set
 * before ShowBathyscaphe.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    public class BathyscapheInfoPreview : MonoBehaviour
    {
        [NonSerialized] public StoreScreen screen;
        [SerializeField] private BathyscapheController bathyscaphe;
        [SerializeField] private GameObject blocker;
        [SerializeField] private RectTransform bathyscaphePos;
        [SerializeField] private BathyscapheStorePanel storePanel;

        private BathyscapheModule module;

        private IDisposable subscription;

        [Inject]
        private void Inject(IGamingManager gaming)
        {
            this.module = gaming.State.BathyscapheModule;
        }
        
        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref this.subscription);
        }

        public void ShowBathyscaphe(bool withoutAnimation = false)
        {
            var statistic = this.screen.Statistic;
            this.subscription = statistic.OnCloseRequested
                .Subscribe(this.Close);
            
            statistic.SetInfo(new BathyscapheInfo(this.module.Bathyscaphe, this.module), null, true, false);
            statistic.Show();

            // Passing withoutAnimation through lets the caller skip the centering animation.
            this.storePanel.PreviewCenterBathyscaphe(withoutAnimation);

            this.blocker.SetActive(true);
        }

        private void Close(Null @null)
        {
            // Unsubscribing first keeps a repeated close request from running Close again.
            RxUtils.SafeUnsubscribe(ref this.subscription);
            this.screen.ShowBathyscapheFromScheme(false);
            this.bathyscaphe.gameObject.SetActive(false);
            
            // Closed is passed as the callback that runs once the statistic has finished hiding.
            this.screen.Statistic.Hide(this.Closed);
        }

        private void Closed()
        {
            this.screen.Statistic.gameObject.SetActive(false);
            this.blocker.SetActive(false);
        }
    }
}
