/*
 * Links the effect processor's modules to the tray. At construction it walks every module, shows
 * that module's current temp effects that pass IsValidEffect, and collects the new-effect and
 * effect-end streams of all modules. It then merges those streams into two subscriptions that show
 * or hide tray items. Dispose releases both subscriptions.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using System;
using System.Collections.Generic;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.EventTray {
  public class EffectsChecker : IDisposable {
    
    private TrayController tray;
    private CompositeDisposable subscription = new CompositeDisposable();

    public EffectsChecker(TrayController tray, EffectProcessor effectProcessor) {
      this.tray = tray;
      
      var addObserver = new IObservable<Effect>[effectProcessor.ModulesCount];
      var removeObserver = new IObservable<Effect>[effectProcessor.ModulesCount];
      
      for (int i = 0; i < effectProcessor.ModulesCount; i++) {
        var module = effectProcessor[i];
        addObserver[i] = module.OnNewEffect;
        removeObserver[i] = module.OnEffectEnd;
        
        // Effects already running before construction are shown here, because the merged streams
        // only report later events.
        IEnumerable<Effect> tempEffects = module.TempEffects;
        foreach (Effect tempEffect in tempEffects) {
          if (IsValidEffect(tempEffect)) {
            OnNewEffect(tempEffect);
          }
        }
      }

      Observable.Merge(addObserver)
                .Where(IsValidEffect)
                .Subscribe(OnNewEffect)
                .AddTo(subscription);

      Observable.Merge(removeObserver)
                .Where(IsValidEffect)
                .Subscribe(OnEffectEnd)
                .AddTo(subscription);
    }
    
    public void Dispose() {
      RxUtils.SafeUnsubscribe(ref subscription);
    }
    
    /// <summary>
    /// The same filter guards both adding and removing, so hiding only targets effects that could
    /// have been shown.
    /// </summary>
    private bool IsValidEffect(Effect effect) {
      return effect != null && effect.ShowInTray && !effect.IsConstant;
    }

    private void OnNewEffect(Effect effect) {
      tray.ShowEffectInTray(effect);
    }
    
    private void OnEffectEnd(Effect effect) {
      tray.HideEffectItem(effect);
    }
  }
}
