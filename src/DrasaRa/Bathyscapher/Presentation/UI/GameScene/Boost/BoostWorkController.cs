/*
 * Fills a five-section slider according to where the accelerator's Timer falls among the WorkTimes
 * thresholds. DetectCurrentIndex finds the section, and Update adds the fraction already covered
 * within that section. OnEnable and OnDisable switch the work objects, the glow animation and the
 * particles on and off together. Setting Accelerator reloads the thresholds and resets the cached
 * index.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using DrasaRa.Bathyscapher.Presentation.UI.Effects;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Boost {
  
  public class BoostWorkController : MonoBehaviour {
    
    /// <summary>
    /// The slider range is 0..5. The value reaches at most the number of WorkTimes entries.
    /// </summary>
    private const int SECTION_COUNT = 5;
    
    [SerializeField] private GameObject[] workObjects;
    [SerializeField] private BoostButtonGlowAnimation glowAnimation;
    [SerializeField] private Slider slider;
    [SerializeField] private ParticleSystem particles;
    
    private IList<float> workTimes;

    private Accelerator accelerator;
    /// <summary>
    /// -1 means the timer is in no section, and the slider then shows 0.
    /// </summary>
    private int currentIndex = -1;

    #region Properties ///////////////////////////////////////////////////

    public Accelerator Accelerator {
      get => accelerator;
      set {
        accelerator = value;
        workTimes = accelerator != null ? accelerator.baseData.WorkTimes : null;

        currentIndex = -1;
      }
    }
    
    #endregion
    
    #region Unity Lifecycle //////////////////////////////////////////////////

    private void Awake() {
      slider.minValue = 0f;
      slider.maxValue = SECTION_COUNT;
    }

    private void Update() {
      if (accelerator == null) {
        return;
      }

      int detectedIndex = DetectCurrentIndex();
      if (detectedIndex != currentIndex) {
        currentIndex = detectedIndex;
      }

      float value = 0f;
      if (currentIndex >= 0) {
        // Each section is measured from the previous threshold. With WorkTimes [2, 5, 9] and Timer
        // 3.5, the index is 1, the section length is 5-2=3 and the progress is 1.5, so the slider
        // value is 1 + 1.5/3 = 1.5. In the first section the distance is measured from 0.
        float end = workTimes[currentIndex];
        float timer = accelerator.Timer;
        
        if (currentIndex > 0) {
          end -= workTimes[currentIndex - 1];
          timer -= workTimes[currentIndex - 1];
        }

        value = currentIndex + timer / end;
      }
      
      slider.value = value;
    }
    
    private void OnEnable() {
      foreach (GameObject workObject in workObjects) {
        workObject.SetActive(true);
      }
      glowAnimation.StartAnimation();
      // Play is called only when the system is not already playing, so re-enabling the object does
      // not restart running particles.
      if (!particles.isPlaying) {
        particles.Play(true);
      }
      Update();
    }

    private void OnDisable() {
      foreach (GameObject workObject in workObjects) {
        workObject.SetActive(false);
      }
      glowAnimation.StopAnimation();
      particles.Stop(true);
    }
    
    #endregion
    #region Methods //////////////////////////////////////////////////////

    /// <summary>
    /// Returns the first index whose threshold is greater than Timer. It returns -1 if the list is
    /// null or Timer has reached every threshold, as in Timer 9 with [2, 5, 9].
    /// </summary>
    private int DetectCurrentIndex() {
      if (workTimes == null) {
        return -1;
      }
      
      float timer = accelerator.Timer;
      for (int i = 0; i < workTimes.Count; i++) {
        if (timer < workTimes[i]) {
          return i;
        }
      }

      return -1;
    }
    
    #endregion
    
  }
  
}
