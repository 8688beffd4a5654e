/*
 * Plays a two-stage chest opening. First the closed doors shrink to zero width and fade out while
 * the info and keys panels fade. Then, 0.05s later, the opened-door images fade in and grow back
 * to the width captured in Awake with an overshoot ease. The chest is shifted when it is wider
 * than this object, and onSuccess fires 0.1s into the second stage. Awake must run first so the
 * opened doors start invisible and zero-width, and OnDestroy cancels the tweens on every animated
 * object.
 */
using TorroLor;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
    public class ChestOpenAnimation : MonoBehaviour
    {
        [SerializeField] private Image leftDoor;
        [SerializeField] private Image rightDoor;

        [SerializeField] private Image leftOpenedDoor;
        [SerializeField] private Image rightOpenedDoor;

        [SerializeField] private RectTransform keys;
        [SerializeField] private RectTransform contentInformation;
        [SerializeField] private RectTransform chest;
        
        /// <summary>
        /// Width the opened doors grow back to; captured from the laid-out rect before Awake
        /// collapses them.
        /// </summary>
        private   float         openDoorWidth;

        private RectTransform rectTransform;
        private RectTransform RectTransform
        {
            get
            {
                return rectTransform ?? (rectTransform = GetComponent<RectTransform>());
            }
        }
        private void Awake()
        {
            leftOpenedDoor.color  = new Color(1,1,1,0);
            rightOpenedDoor.color = new Color(1,1,1,0);
            // Read before sizeDelta is zeroed on the next line; reading it afterwards would give
            // 0.
            openDoorWidth = leftOpenedDoor.rectTransform.rect.width;
            leftOpenedDoor.rectTransform.sizeDelta  = new Vector2(0,leftOpenedDoor.rectTransform.sizeDelta.y);
            rightOpenedDoor.rectTransform.sizeDelta = new Vector2(0,rightOpenedDoor.rectTransform.sizeDelta.y);
        }

        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            LeanTween.cancel(leftDoor.gameObject);
            LeanTween.cancel(rightDoor.gameObject);
            LeanTween.cancel(leftOpenedDoor.gameObject);
            LeanTween.cancel(rightOpenedDoor.gameObject);
            LeanTween.cancel(keys);
            LeanTween.cancel(contentInformation.gameObject);
            LeanTween.cancel(chest.gameObject);
        }

        public void OpenAtStartup(Block onSuccess)
        {
            // Hides both panels at once, so the fade-out tweens in Open start from 0 and show
            // nothing.
            contentInformation.GetComponent<CanvasGroup>().alpha   = 0;
            keys.GetComponent<CanvasGroup>().alpha                 = 0;
            Open(onSuccess);
        }

        public void Open(Block onSuccess)
        {
            LeanTween.size(leftDoor.rectTransform, new Vector2(0,leftDoor.rectTransform.sizeDelta.y), 0.1f);
            LeanTween.size(rightDoor.rectTransform, new Vector2(0,rightDoor.rectTransform.sizeDelta.y), 0.1f);
            
            LeanTween.alphaGraphic(leftDoor, 0, 0.1f);
            LeanTween.alphaGraphic(rightDoor, 0, 0.1f);
            LeanTween.alphaCanvas(contentInformation.GetComponent<CanvasGroup>(), 0, 0.2f);
            LeanTween.alphaCanvas(keys.GetComponent<CanvasGroup>(), 0, 0.2f);
            // The 0.05s delay starts the second stage while the 0.1s door tweens are still
            // running.
            LeanTween.delayedCall(gameObject, 0.05f, () =>
                                                     {
                                                         OpenPart2(onSuccess);
                                                     });
        }

        private void OpenPart2(Block onSuccess)
        {
            // A chest 1200 wide inside a 1000-wide rect moves to anchored x 100 over 0.2s.
            if (chest.sizeDelta.x > RectTransform.rect.width)
            {
                LeanTween.moveAnchoredX(chest, (chest.sizeDelta.x - RectTransform.rect.width) / 2, 0.2f);
            }
            LeanTween.alphaGraphic(leftOpenedDoor, 1, 0.1f);
            LeanTween.alphaGraphic(rightOpenedDoor, 1, 0.1f);
            
            LeanTween.size(leftOpenedDoor.rectTransform, new Vector2(openDoorWidth,leftOpenedDoor.rectTransform.sizeDelta.y) ,0.2f).setEaseOutBack();
            LeanTween.size(rightOpenedDoor.rectTransform,new Vector2(openDoorWidth,rightOpenedDoor.rectTransform.sizeDelta.y) ,0.2f).setEaseOutBack();
            // onSuccess runs after 0.1s, before the 0.2s grow tweens finish.
            LeanTween.delayedCall(gameObject, 0.1f, () =>
                                                    {
                                                        DelegateUtils.SafeInvoke(onSuccess);
                                                    });
        }

    }
}
