/*
 * Base tray entry. Show slides its inner root in from the left and Hide slides it back out, after
 * which the tray is asked to return the item. Awake records the root's resting position and
 * derives the hidden position from it. Subclasses override UpdateDescription, which the tray calls
 * every second.
 */
using UnityEngine;
using UnityEngine.UI;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using System;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Gaming;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.EventTray {
  [RequireComponent(typeof(RectTransform))]
  public class TrayItem : MonoBehaviour {
    
    public Atlas atlas;
    [NonSerialized] public TrayController tray;
    [SerializeField] protected Image iconImage;
    [SerializeField] protected Text descriptionText;
    [SerializeField] private RectTransform root;
    [SerializeField] private ItemType type;
    private RectTransform rectTransform;
    private Effect effect;
    private Vector2 rootShowedPos;
    private Vector2 rootHidedPos;

    /// <summary>
    /// Fetched on first use and cached.
    /// </summary>
    public RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
    public ItemType Type => type;

    #region Unity Lifecycle //////////////////////////////////////////////
    
    protected virtual void Awake() {
      rootShowedPos = root.anchoredPosition;
      rootHidedPos = rootShowedPos;
      // Only x changes: a root 300 wide hides at x = -300 with its y kept.
      rootHidedPos.x = -root.rect.width;
    }

    #endregion
    #region Methods //////////////////////////////////////////////////////

    public void Show() {
      root.anchoredPosition = rootHidedPos;
      LeanTween.moveAnchored(root, rootShowedPos, 0.2f)
               .setEaseInOutQuad();
    }

    public void Hide() {
      // Cancelling first stops a Show slide that is still running from overriding the exit.
      LeanTween.cancel(root.gameObject);
      LeanTween.moveAnchored(root, rootHidedPos, 0.2f)
               .setEaseInOutQuad()
               .setOnComplete(Hided);
    }

    public virtual void UpdateDescription() {
    }
    
    private void Hided() {
      // Without a tray, the item stays hidden and is not destroyed.
      if (tray == null) {
        return;
      }
      
      tray.ReturnItem(this);
    }

    #endregion
    
  }
  
}
