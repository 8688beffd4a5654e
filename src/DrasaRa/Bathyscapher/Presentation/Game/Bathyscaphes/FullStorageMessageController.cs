/*
 * Pop-up that scales in on Show and hides about one second after the most recent Show. Each Show
 * resets the timer to 1 s, so repeated calls keep it up. Update counts the timer down and calls
 * Hide once it reaches zero. Hide scales the pop-up out and deactivates the object when that tween
 * completes.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    [RequireComponent(typeof(CanvasGroup))]
    public class FullStorageMessageController : MonoBehaviour
    {
        [SerializeField]
        private Transform animatedTransform;
        
        private CanvasGroup _group;

        private float timer;

        private CanvasGroup Group => _group ?? (_group = GetComponent<CanvasGroup>());

        private void Awake()
        {
            // A fresh instance has timer 0, so the pop-up starts hidden unless Show has already
            // set the timer.
            if (timer <= 0)
            {
                gameObject.SetActive(false);
            }            
        }

        private void OnDestroy()
        {
            LeanTween.cancel(animatedTransform.gameObject);
        }
        
        public void Show()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                // Collapsing to zero width and height on activation makes the scale-in grow from
                // nothing.
                animatedTransform.localScale = Vector3.forward;
            }

            LeanTween.cancel(animatedTransform.gameObject);
            LeanTween.scale(animatedTransform.gameObject, Vector3.one, 0.2f).setEaseOutExpo();
            timer = 1f;
        }

        private void Update()
        {
            if (timer <= 0)
            {
                return;
            }

            timer -= Time.deltaTime;
            
            // Update returns early once timer is at or below zero, so Hide runs only once per
            // countdown.
            if (timer > 0)
            {
                return;
            }
            
            Hide();
        }

        private void Hide()
        {
            LeanTween.cancel(animatedTransform.gameObject);
            LeanTween.scale(animatedTransform.gameObject, Vector3.forward, 0.2f).setEaseInExpo().setOnComplete(() => 
            {
                gameObject.SetActive(false);
            });
        }
    }
}
