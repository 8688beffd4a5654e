/*
 * Shows the statistics view for a store item without the install sequence and restores the store
 * when that view closes. ShowStatistic locks item movement and scrolling, hides the decor either
 * at once or with a fade, and tells the store screen to show the craft. It then fills and opens
 * the statistics and places the craft at the statistics position. Close undoes these steps using
 * the item stored by the last ShowStatistic call, so it depends on that call having happened.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public class BathyscaphePreviewer : MonoBehaviour
    {
        [SerializeField] private StoreScreen screen;
        [SerializeField] private BathyscapheStorePanel storePanel;
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private Image decor;
        [SerializeField] private Transform bathyscapheStatPos;

        private BathyscapheModule module;
        private BathyscapheStoreItem item;

        private IDisposable subscription;

        [SerializeField] private float transitiontime = 0.2f;

        [Inject]
        private void Inject(IGamingManager gaming)
        {
            module = gaming.State.BathyscapheModule;
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
        }

        public void ShowStatistic(BathyscapheStoreItem item,  bool withoutAnimation = false)
        {
            this.item = item;
            item.autoMove = false;
            scroll.enabled = false;
            
            if (withoutAnimation)
            {
                // Color is a struct, so alpha is set on a copy and the copy is assigned back to
                // hide the decor instantly.
                var color = decor.color;
                color.a = 0;
                decor.color = color;
            }
            else
                LeanTween.alphaGraphic(decor, 0, transitiontime);

            screen.ShowBathyscapheFromStore();
            var statistic = screen.Statistic;
            // Sharing is enabled only when the previewed craft is the one already in the module.
            statistic.SetInfo(new BathyscapheInfo(item.Bathyscaphe, module), sharingEnabled: item.Bathyscaphe.Id == module.Bathyscaphe.Id);
            // Drops any earlier close subscription first, so repeated previews leave a single
            // close handler.
            RxUtils.SafeUnsubscribe(ref subscription);
            subscription = statistic.OnCloseRequested.Subscribe(Close);
            statistic.Show();
            if(withoutAnimation)
                item.BathyscapheController.transform.position = bathyscapheStatPos.position;
            else
                LeanTween.move(item.BathyscapheController.gameObject, bathyscapheStatPos.position, transitiontime)
                    .setEaseInOutQuart();
        }
        
        private void Close(Null @null)
        {
            // Unsubscribes first so that this handler runs only once per preview.
            RxUtils.SafeUnsubscribe(ref subscription);
            // Restores the item movement and scrolling that ShowStatistic turned off, then fades
            // the decor back in.
            item.autoMove = true;
            scroll.enabled = true;
            LeanTween.alphaGraphic(decor, 1, transitiontime);
            item.UpdateAdditionalInfoViews();
            storePanel.InstallingClosing();
            var pos = item.InformationTransform.anchoredPosition;
            // Returns the info panel to y = 0, which undoes a lowered position such as the one the
            // install sequence sets.
            pos.y = 0;
            LeanTween.moveAnchored(item.InformationTransform, pos, transitiontime);
            screen.ShowBathyscapheFromStore(false);
            var statistic = screen.Statistic;
            statistic.Hide();
        }
    }
}
