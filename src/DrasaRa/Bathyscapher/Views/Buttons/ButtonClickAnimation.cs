/*
 * Plays a press animation on a Button. On click it plays a tap sound, locks the button and runs a
 * LeanTween sequence. The sequence dips the root, swaps the root for a spinning valve, pops a
 * completion mark and then hides it again. FinishAnimation, the last step, restores the root and
 * the button's saved interactable state and raises OnAnimationFinished. OnDestroy cancels the
 * tweens on the involved objects and resets any running sequence.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TorroLor;
using UniRx;
using Zenject;
using DrasaRa.Bathyscapher.Audio;

namespace DrasaRa.Bathyscapher.Views.Buttons
{
    [RequireComponent(typeof(Button))]
    public class ButtonClickAnimation : MonoBehaviour
    {
        [SerializeField]
        private bool active = true;

        [SerializeField]
        private RectTransform root;
        [SerializeField]
        private CanvasGroup valveCanvas;
        [SerializeField]
        private RectTransform valve;
        [SerializeField]
        private RectTransform complete;

        private SoundManager soundManager;
        private LTSeq currentSequence;
        private Button button;
        private CanvasGroup rootCanvas;
        
        /// <summary>
        /// True from the click until FinishAnimation runs, and exposed as IsAvtive.
        /// </summary>
        private bool isActive = false;
        
        private UniRx.Subject<Null> onAnimationFinished = new UniRx.Subject<Null>();
        
        #region Properties
        
        public bool IsAvtive
        {
            get { return isActive; }
        }
        
        /// <summary>
        /// Holds the interactable state to restore after the animation, so setting it during the
        /// animation changes what FinishAnimation applies.
        /// </summary>
        public bool Interactable { get; set; }

        public IObservable<Null> OnAnimationFinished
        {
            get { return onAnimationFinished; }
        }
        
        #endregion
        
        [Inject]
        void Inject (SoundManager soundManager)
        {
            this.soundManager = soundManager;
        }
        
        void Awake()
        {
            rootCanvas = root.GetComponent<CanvasGroup>();

            // The valve starts transparent and the completion mark scaled to zero in x and y, so
            // neither shows before a click.
            valveCanvas.alpha = 0f;
            complete.localScale = new Vector3(0f, 0f, 1f);

            button = GetComponent<Button>();

            button.OnClickAsObservable().Subscribe(_ => OnClick()).AddTo(this);
            
            Interactable = button.interactable;
        }
        
        void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            LeanTween.cancel(rootCanvas.gameObject);
            LeanTween.cancel(valveCanvas.gameObject);
            
            if (currentSequence != null)
                currentSequence.reset();
        }

        void OnClick()
        {
            if (!active)
                return;

            // A gray CurrencyButton gets no sound and no animation.
            if ((button is CurrencyButton) && (button as CurrencyButton).IsGray)
                return;
            
            soundManager.Play(TypesOfSound.Tap);
            
            // The current interactable state is saved before the button is locked, which blocks
            // further clicks until the animation ends.
            Interactable = button.interactable;
            button.interactable = false;
            isActive = true;
            
            valveCanvas.alpha = 0f;
            valveCanvas.transform.localScale = Vector3.one;
            
            complete.localScale = new Vector3(0f, 0f, 1f);
            
            valveCanvas.gameObject.SetActive(true);
            complete.gameObject.SetActive(true);
            
            // Resetting an unfinished sequence keeps two sequences from driving the same objects.
            if (currentSequence != null)
                currentSequence.reset();
            
            currentSequence = LeanTween.sequence(true);

            currentSequence.append(LeanTween.moveAnchoredY(root, -5f, 0.1f));
            
            // This step fires instantly, so its 0.1-second tweens run alongside the start of the
            // valve spin. The check skips them if root has been destroyed.
            currentSequence.append(() => 
            {
                if (!root)
                    return;
                
                LeanTween.moveAnchoredY(root, 0f, 0.1f);
                LeanTween.alphaCanvas(rootCanvas, 0f, 0.1f);
                LeanTween.alphaCanvas(valveCanvas, 1f, 0.1f);
            });
            
            // The valve makes one full turn over one second. With the other steps (0.1, 0.1, 0.2,
            // 0.3 and 0.2 seconds), the whole animation lasts about 1.9 seconds.
            currentSequence.append(LeanTween.rotateAroundLocal(valve.gameObject, new Vector3(0f, 0f, -1f), 360f, 1f).setEaseOutBack());
            
            currentSequence.append(LeanTween.scale(valveCanvas.gameObject, new Vector3(0f, 0f, 1f), 0.1f));
            
            currentSequence.append(LeanTween.scale(complete.gameObject, new Vector3(1f, 1f, 1f), 0.2f).setEaseOutBack());
            
            // Holds the completion mark at full size for 0.3 seconds before it shrinks.
            currentSequence.append(0.3f);
            
            currentSequence.append(LeanTween.scale(complete.gameObject, new Vector3(0f, 0f, 1f), 0.2f));

            currentSequence.append(FinishAnimation);
        }

        void FinishAnimation() 
        {
            currentSequence = null;
            
            // Unity's destroyed-object check: if the root canvas is gone, the button state is not
            // restored and no event is raised.
            if (!rootCanvas)
                return;
            
            LeanTween.alphaCanvas(rootCanvas, 1f, 0.1f);
            
            button.interactable = Interactable;
            isActive = false;
            
            onAnimationFinished.OnNext(null);
        }
    }
}
