/*
 * Plays the scheme's idle animation. The four part images start pushed apart by their offsets,
 * spring back together after delayTime, and then flash their material colour one part at a time in
 * a loop. The loop runs through LeanTween delayed calls on this object, and animationEnabled gates
 * each step. StopAnimation ends the loop by clearing the flag and cancelling tweens, and
 * StartAnimation resumes it only if it had been stopped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    public class SchemeAnimationController : MonoBehaviour
    {
        [SerializeField] private float holdXOffset = 10f;
        [SerializeField] private float engineXOffset = -10f;
        [SerializeField] private float harvesterYOffset = 10f;
        [SerializeField] private float boosterYOffset = -10f;
        
        [SerializeField] private float betweenTime = 1f;
        [SerializeField] private float flashingTime = .2f;
        
        [SerializeField] private float delayTime = 1f;
        [SerializeField] private float uniteTime = .4f;

        [SerializeField] private RectTransform hold;
        [SerializeField] private RectTransform engine;
        [SerializeField] private RectTransform harvester;
        [SerializeField] private RectTransform booster;
        [SerializeField] private Color whiteColor;
        
        
        /// <summary>
        /// This order fixes the flashing cycle: harvester, engine, booster, hold.
        /// </summary>
        private List<Image> details = new List<Image>();
        
        /// <summary>
        /// LoopAnimation advances this index before using it, so the first flash lands on index 1,
        /// the engine.
        /// </summary>
        private int currentDetail;
        
        private bool animationEnabled;
        
        
        private void Start()
        {
            this.animationEnabled = true;
            
            this.details.Add(this.harvester.GetComponent<Image>());
            this.details.Add(this.engine.GetComponent<Image>());
            this.details.Add(this.booster.GetComponent<Image>());
            this.details.Add(this.hold.GetComponent<Image>());

            // Each part is displaced here, and ShowConnectionAnimation moves it back by the same
            // amount.
            this.hold.anchoredPosition += new Vector2(this.holdXOffset, 0);
            this.engine.anchoredPosition += new Vector2(this.engineXOffset, 0);
            this.harvester.anchoredPosition += new Vector2(0, this.harvesterYOffset);
            this.booster.anchoredPosition += new Vector2(0, this.boosterYOffset);

            // Start sets animationEnabled itself, so a StartAnimation call made before any
            // StopAnimation returns without doing anything.
            LeanTween.delayedCall(this.gameObject, this.delayTime, this.ShowConnectionAnimation);
        }

        private void OnDestroy()
        {
            this.StopAnimation();
        }

        public void StartAnimation()
        {
            // While already running, returning here prevents a second loop from starting in
            // parallel.
            if(this.animationEnabled)
                return;
            
            this.animationEnabled = true;
            this.LoopAnimation();
        }

        public void StopAnimation()
        {
            this.animationEnabled = false;
            foreach (var detail in this.details)
            {
                LeanTween.cancel(detail.gameObject);
            }
            // Cancels the tweens and delayed calls on this object, the loop's next call included.
            LeanTween.cancel(this.gameObject);
        }
        
        private void ShowConnectionAnimation()
        {
            // Each target is the current position minus the offset, which returns the part to
            // where it stood before Start displaced it.
            LeanTween.moveAnchoredX(this.hold, this.hold.anchoredPosition.x - this.holdXOffset, this.uniteTime)
                .setEaseSpring();
            
            LeanTween.moveAnchoredX(this.engine, this.engine.anchoredPosition.x - this.engineXOffset, this.uniteTime)
                .setEaseSpring();
            
            LeanTween.moveAnchoredY(this.harvester, this.harvester.anchoredPosition.y - this.harvesterYOffset, this.uniteTime)
                .setEaseSpring();
            
            LeanTween.moveAnchoredY(this.booster, this.booster.anchoredPosition.y - this.boosterYOffset, this.uniteTime)
                .setEaseSpring();
            
            // Begins the flashing loop after betweenTime.
            LeanTween.delayedCall(this.gameObject, this.betweenTime, this.LoopAnimation);
        }
        
        private void LoopAnimation()
        {
            if(!this.animationEnabled)
                return;
            
            this.currentDetail++;
            // Wraps around the list, so with four parts the index cycles 1, 2, 3, 0, 1 and so on.
            this.currentDetail %= this.details.Count;

            var sequence = LeanTween.sequence(true);
            // Only a part whose Image colour equals white flashes. For any other part only the
            // wait is appended, and the loop moves on.
            if (this.details[this.currentDetail].color == Color.white)
            {
                // Two tweens of flashingTime each, black to whiteColor and back, applied through
                // UpdateColor.
                sequence.append(LeanTween.value(this.gameObject, this.UpdateColor, Color.black, this.whiteColor, this.flashingTime));
                sequence.append(LeanTween.value(this.gameObject, this.UpdateColor, this.whiteColor, Color.black, this.flashingTime));   
            }       
            // The loop schedules itself at the end of the sequence, so each step is a flash
            // followed by a betweenTime wait.
            sequence.append(LeanTween.delayedCall(this.gameObject, this.betweenTime, this.LoopAnimation));
        }

        private void UpdateColor(Color color)
        {
            // Writes the shader property named _Paint on the current part's material.
            this.details[this.currentDetail].material.SetColor("_Paint", color);
        }
    }
}
