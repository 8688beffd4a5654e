/*
 * Shows the rockfall tray item when a hard rockfall starts and hides it when a paywall is enabled.
 * At construction, if the rockfall is already hard and the current paywall is not enabled, it
 * shows the item immediately. Dispose releases both subscriptions.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using System;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.EventTray {
  public class TrayChecker : IDisposable {
    
    private TrayController tray;
    private CompositeDisposable subscription = new CompositeDisposable();
    
    public TrayChecker(TrayController tray, IGamingManager gamingManager) {
      this.tray = tray;
      IGamingState state = gamingManager.State;

      state.Rockfall
           .OnStartHardRockfall
           .Subscribe(_ => OnStartHardRockfall())
           .AddTo(subscription);
      
      // Enabling a paywall is what removes the rockfall item here.
      state.PaywallManager
           .OnPaywallEnabled
           .Subscribe(_ => OnEndRockfall())
           .AddTo(subscription);

      if (state.Rockfall.Type == RockfallType.Hard && !state.PaywallManager.CurrentPaywall.IsEnabled) {
        OnStartHardRockfall();
      }
    }

    public void Dispose() {
      RxUtils.SafeUnsubscribe(ref subscription);
    }

    private void OnStartHardRockfall() {
      tray.ShowInTray(ItemType.Rockfall);
    }

    private void OnEndRockfall() {
      tray.HideItem(ItemType.Rockfall);
    }
  }
}
