/*
 * Drives a boost gauge from an Accelerator. Each frame it copies the accelerator's timer into two
 * sliders and turns a pointer by the fill ratio. Whenever the button controller reports a new
 * state, it re-picks which slider and background are shown. Once the fill ratio reaches 1, it
 * starts a repeating coroutine that tilts, lifts and pulses this object with LeanTween, and it
 * clears a flag when the ratio drops so the loop stops. Setting Accelerator and disabling the
 * object both reset the cached state, so the views are rebuilt on the next Update.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Boost {
  
  public class BoostFillController : MonoBehaviour {
    
    [SerializeField] private BoostButtonController boostButtonController;
    
    [SerializeField] private GameObject[] fillObjects;
    [SerializeField] private ParticleSystem fillParticle;
    [SerializeField] private Slider weakSlider;
    [SerializeField] private Slider defaultSlider;
    [SerializeField] private RectTransform pointer;
    /// <summary>
    /// The pointer angle is Mathf.Lerp(start, end, FillRatio), and Lerp clamps the ratio to 0..1.
    /// With start 360 and end 0, a ratio of 0.25 gives 270 degrees.
    /// </summary>
    [SerializeField] private float pointerStartRotation = 360f;
    [SerializeField] private float pointerEndRotation;
    [SerializeField] private GameObject lockBackground;
    [SerializeField] private GameObject defaultBackground;
    [SerializeField] private GameObject description;
    
    private Accelerator accelerator;
    /// <summary>
    /// Reset to Undefined so that any other state the button reports next makes Update call
    /// ValidateViews.
    /// </summary>
    private BoostButtonController.State currentState;
    
    private RectTransform rectTransform;
    
    /// <summary>
    /// Set when the gauge becomes full, and cleared when it is no longer full or when the object is
    /// disabled. AnimationLoop checks this flag only at the start of each pass, so clearing it ends
    /// the loop after the current pass.
    /// </summary>
    private bool animationLoopEnabled;
    private Coroutine loopCoroutine;
    private Coroutine rotationCoroutine;
    private Coroutine scaleCoroutine;
    [SerializeField] private float loopTime = 2f;
    
    public Accelerator Accelerator {
      get => accelerator;
      set {
        accelerator = value;

        // Both sliders span 0..fillTime so that the raw Timer can be assigned directly. A null
        // accelerator leaves a 0..0 range.
        float fillTime = accelerator != null ? accelerator.baseData.fillTime : 0f;
        weakSlider.minValue = 0f;
        weakSlider.maxValue = fillTime;
        
        defaultSlider.minValue = 0f;
        defaultSlider.maxValue = fillTime;

        currentState = BoostButtonController.State.Undefined;
      }
    }
    
    #region Unity Lifecycle //////////////////////////////////////////////////
    
    private void Awake() {
      rectTransform = GetComponent<RectTransform>();
    }

    private void Update() {
      if (accelerator == null) {
        return;
      }
      
      float timer = accelerator.Timer;
      weakSlider.value = timer;
      defaultSlider.value = timer;
      // Uses the same FillRatio that decides below whether the full-gauge animation runs.
      pointer.localRotation =
          Quaternion.Euler(0f, 0f, Mathf.Lerp(pointerStartRotation, pointerEndRotation, accelerator.FillRatio));

      BoostButtonController.State buttonState = boostButtonController.GetCurrentState();

      if (buttonState != currentState) {
        currentState = buttonState;
        ValidateViews();
      }
      
      // This runs every frame while the gauge is full, but StartParticles only starts a new loop
      // when the flag is clear.
      if (accelerator.FillRatio >= 1f) {
        StartParticles();
      }
      else {
        animationLoopEnabled = false;
      }
    }

    private void OnEnable() {
      foreach (GameObject fillObject in fillObjects) {
        fillObject.SetActive(true);
      }
      // Calling Update directly makes the sliders, pointer and views match the accelerator in the
      // same frame the object is enabled.
      Update();
    }

    private void OnDisable() {
      foreach (GameObject fillObject in fillObjects) {
        fillObject.SetActive(false);
      }

      // Forces ValidateViews on the first Update after the object is re-enabled.
      currentState = BoostButtonController.State.Undefined;
      animationLoopEnabled = false;
    }

    private void OnDestroy() {
      // Tweens on this object, including those on its RectTransform, and all three tracked
      // coroutines are stopped so nothing keeps animating a destroyed object.
      LeanTween.cancel(gameObject);

      if (loopCoroutine != null) {
        StopCoroutine(loopCoroutine);
      }
      if (rotationCoroutine != null) {
        StopCoroutine(rotationCoroutine);
      }
      if (scaleCoroutine != null) {
        StopCoroutine(scaleCoroutine);
      }
    }

    #endregion
    #region Methods //////////////////////////////////////////////////////////
    
    private void StartParticles() {
      if (!animationLoopEnabled) {
        animationLoopEnabled = true;
        // Stops any earlier chain so that only one AnimationLoop is tracked in loopCoroutine.
        if (loopCoroutine != null) {
          StopCoroutine(loopCoroutine);
        }
        loopCoroutine = StartCoroutine(AnimationLoop());
      }
    }
    
    #endregion
    #region Coroutines ///////////////////////////////////////////////////////
    
    /// <summary>
    /// One pass tilts the object to -10 degrees and raises it 10 units over 0.3 s. It then starts
    /// Rotation, starts Scale 0.1 s later, waits loopTime and starts the next pass as a new
    /// coroutine. With the default loopTime of 2, passes begin 2.4 s apart.
    /// </summary>
    private System.Collections.IEnumerator AnimationLoop() {
      if (!animationLoopEnabled) {
        yield break;
      }
      
      LeanTween.rotateZ(gameObject, -10f, 0.3f);
      LeanTween.moveAnchoredY(rectTransform, rectTransform.anchoredPosition.y + 10f, 0.3f);
      
      yield return new WaitForSeconds(0.3f);
      rotationCoroutine = StartCoroutine(Rotation());

      yield return new WaitForSeconds(0.1f);
      scaleCoroutine = StartCoroutine(Scale());
      
      yield return new WaitForSeconds(loopTime);
      loopCoroutine = StartCoroutine(AnimationLoop());
    }

    private System.Collections.IEnumerator Rotation() {
      // Springs the object back to y 0 rather than to the y it had before the lift. The rotation
      // then settles from 5 to -2 to 0 degrees over 0.35 s.
      LeanTween.moveAnchoredY(rectTransform, 0f, 0.2f).setEaseSpring();
      LeanTween.rotateZ(gameObject, 5f, 0.2f);

      yield return new WaitForSeconds(0.2f);
      LeanTween.rotateZ(gameObject, -2f, 0.1f);

      yield return new WaitForSeconds(0.1f);
      LeanTween.rotateZ(gameObject, 0f, 0.05f);

      yield return new WaitForSeconds(0.05f);
    }

    private System.Collections.IEnumerator Scale() {
      // A 0.2 s pulse to 110% and back to normal size on x and y.
      LeanTween.scale(rectTransform, new Vector3(1.1f, 1.1f, 1f), 0.1f);

      yield return new WaitForSeconds(0.1f);
      LeanTween.scale(rectTransform, new Vector3(1f, 1f, 1f), 0.1f);
    }
    
    #endregion
    #region Modificators /////////////////////////////////////////////////////

    /// <summary>
    /// The comparisons depend on the declared order of the State enum. States up to Availability
    /// show the weak slider, and states up to Busy show the lock background and hide the default
    /// background and the description.
    /// </summary>
    private void ValidateViews() {
      weakSlider.gameObject.SetActive(currentState <= BoostButtonController.State.Availability);
      defaultSlider.gameObject.SetActive(!weakSlider.gameObject.activeSelf);
      
      lockBackground.SetActive(currentState <= BoostButtonController.State.Busy);
      defaultBackground.SetActive(!lockBackground.activeSelf);
      description.SetActive(!lockBackground.activeSelf);
    }
    
    #endregion
    
  }
  
}
