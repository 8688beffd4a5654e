/*
 * Shows the tray entry for the artifact processor's ads artifact. The entry hides itself when
 * there is no such artifact or when ads artifacts cannot be used. Otherwise it shows a lock icon
 * while the artifact is inactive. While the artifact is active, it shows both effect names and the
 * artifact timer as HH:MM:SS, and fills a progress image by Timer / maxTime. The entry refreshes
 * every second and whenever artifacts are updated. Awake reads artifactProcessor, so Inject must
 * have run before it.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Common;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.EventTray {
  public class AdsArtifactTrayItem : MonoBehaviour {
    [SerializeField] private int artifactId = 1;
    [SerializeField] private Image progress;
    [SerializeField] protected GameObject lockIcon;
    [SerializeField] protected GameObject unlockIcon;
    [SerializeField] protected Text descriptionText;
    [SerializeField] private Button button;

    private Journey journey;
    private GameConfiguration gameConfiguration;
    private IGamingState gamingState;
    private ArtifactProcessor artifactProcessor;
    private GlobalDiscreteTimer globalDiscreteTimer;
    private IDisposable timerSub;
    private Artifact artifact;
    private ScreenSystem screenSystem;
    /// <summary>
    /// Records whether the unlocked layout is showing, so the icons are only switched when the
    /// state flips.
    /// </summary>
    private bool active;

    [Inject]
    private void Inject(IGamingManager gamingManager, 
                        GameConfiguration gameConfiguration,
                        GlobalDiscreteTimer globalDiscreteTimer, 
                        ScreenSystem screenSystem) {
      gamingState = gamingManager.State;
      journey = gamingState.Journey;
      artifactProcessor = gamingState.ArtifactProcessor;
      this.gameConfiguration = gameConfiguration;
      this.globalDiscreteTimer = globalDiscreteTimer;
      this.screenSystem = screenSystem;
    }

    public void Awake() {
      artifact = artifactProcessor.AdsArtifact;
      
      // With no ads artifact the object is deactivated before any subscription is made, so nothing
      // can switch it back on.
      if (artifact == null) {
        gameObject.SetActive(false);
        return;
      }

      active = false;
      lockIcon.gameObject.SetActive(true);
      unlockIcon.gameObject.SetActive(false);
      descriptionText.gameObject.SetActive(false);
      
      // AddTo(this) ties these subscriptions to the component's destruction, not to its disabling.
      // That lets UpdateDescription keep running after the object has deactivated itself and
      // switch it on again.
      globalDiscreteTimer.OnSecondPassed
          .Subscribe(_ => {
            UpdateDescription();
          })
          .AddTo(this);
      
      gamingState.ArtifactProcessor.OnArtifactsUpdated
          .Subscribe(_ => {
            UpdateDescription();
          })
          .AddTo(this);
      
      button.OnClickAsObservable()
            .Subscribe(_ => {
              // Opens the effects screen.
              screenSystem.ShowEffectsScreen();
            })
            .AddTo(this);

      UpdateDescription();
    }

    private void UpdateDescription() {
      if (artifact == null) {
        return;
      }
      // Checking activeSelf first avoids calling SetActive when the object is already inactive.
      if (!artifactProcessor.CanUseAdsArtifacts) {
        if (!gameObject.activeSelf) { 
          return;
        }
        
        gameObject.SetActive(false);
        return;
      }
      if (!gameObject.activeSelf) {
        gameObject.SetActive(true);  
      }
      
      // An inactive artifact switches the entry to the lock layout only if the unlocked layout was
      // showing.
      if (!artifact.IsActive) {
        if (!active) {
          return;
        }

        lockIcon.gameObject.SetActive(true);
        unlockIcon.gameObject.SetActive(false);
        descriptionText.gameObject.SetActive(false);
        active = false;
        return;
      }

      if (!active) {
        lockIcon.gameObject.SetActive(false);
        unlockIcon.gameObject.SetActive(true);
        descriptionText.gameObject.SetActive(true);
        active = true;
      }

      // Reads effects[0] and effects[1], so the artifact data needs at least two effects.
      descriptionText.text = string.Format("{0}\n{1}\n{2}", 
          Effect.GetEffectName(artifact.baseData.effects[0], artifact.baseData.effectPower).ToUpperInvariant(),
          Effect.GetEffectName(artifact.baseData.effects[1], artifact.baseData.effectPower).ToUpperInvariant(),
          TimeUtils.SecondsToHHMMSS(artifact.Timer));

      // Timer 1800 with maxTime 3600 fills half of the image.
      progress.fillAmount = artifact.Timer / artifact.baseData.maxTime;
    }
  }
}
