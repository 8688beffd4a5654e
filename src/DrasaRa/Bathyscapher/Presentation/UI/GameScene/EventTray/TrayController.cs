/*
 * Keeps a vertical stack of tray items. Awake gets the item builder, takes the "game" atlas and
 * creates the effect and rockfall checkers, which call back into the show and hide methods. It
 * also subscribes to the per-second timer, whose ticks refresh every shown item's description. New
 * items come from the builder and are placed at itemPosition + itemOffset * index, and showedItems
 * keeps them in display order. Hiding removes the matching items and slides the later ones up. A
 * hidden item is destroyed through ReturnItem once its slide-out ends, and OnDestroy releases the
 * subscriptions and checkers.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using System;
using System.Collections.Generic;
using TorroLor;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using UnityEngine;
using Zenject;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.EventTray {
  [RequireComponent(typeof(RectTransform), typeof(TrayItemBuilder))]
  public class TrayController : MonoBehaviour {
    #region SerializeFields & Fields
    
    [SerializeField] private Vector2 itemPosition = Vector2.zero;
    /// <summary>
    /// Each slot sits one offset below the last. With the default (0,-40), index 2 sits at
    /// itemPosition + (0,-80).
    /// </summary>
    [SerializeField] private Vector2 itemOffset = new Vector2(0, -40);
    
    private RectTransform rectTransform;
    private TrayItemBuilder itemBuilder;
    private LinkedList<TrayItem> showedItems = new LinkedList<TrayItem>();
    private EffectsChecker effectsChecker;
    private TrayChecker trayChecker;
    private GlobalDiscreteTimer timer;
    private Atlas atlas;
    private IGamingManager gaming;
    /// <summary>
    /// Makes Init do nothing once the object has been destroyed.
    /// </summary>
    private bool destroyed;

    private IDisposable subscription;

    #endregion
    #region Injects

    [Inject]
    private void Inject(IGamingManager gaming, GlobalDiscreteTimer timer) {
      this.gaming = gaming;
      this.timer = timer;
    }

    #endregion
    #region Unity Lifecircle

    private void Awake() {
      rectTransform = GetComponent<RectTransform>();
      itemBuilder = GetComponent<TrayItemBuilder>();
      atlas = UICache.Instance.TakeAtlas("game");

      Init();
    }

    private void OnDestroy() {
      destroyed = true;
      RxUtils.SafeUnsubscribe(ref subscription);
      effectsChecker?.Dispose();
      trayChecker?.Dispose();
    }

    #endregion
    #region Public Methods

    public void ShowInTray(ItemType type) {
      TrayItem item = itemBuilder.TakeItem(type);
      PrepareItem(item);
    }

    public void HideItem(ItemType type) {
      HideItem(item => item != null && item.Type == type);
    }
    
    public void ShowEffectInTray(Effect effect) {
      EffectTrayItem item = itemBuilder.TakeItem(ItemType.Effect) as EffectTrayItem;
      // TakeItem returns null when no Effect prefab exists, and the cast returns null when that
      // prefab is not an EffectTrayItem.
      if (item == null) {
        return;
      }
      item.Effect = effect;
      PrepareItem(item);
    }

    public void HideEffectItem(Effect effect) {
      HideItem(item => {
        EffectTrayItem effectItem = item as EffectTrayItem;
        // Matches by reference to the Effect the item was bound to.
        return effectItem != null && effectItem.Effect == effect && item.Type == ItemType.Effect;
      });
    }

    /// <summary>
    /// Called by TrayItem when its hide slide completes.
    /// </summary>
    public void ReturnItem(TrayItem item) {
      if (item != null) {
        Destroy(item.gameObject);
      }
    }

    #endregion
    #region Private Methods

    private void Init() {
      if (destroyed) {
        return;
      }
      
      itemBuilder.atlas = atlas;
      effectsChecker = new EffectsChecker(this, gaming.State.EffectProcessor);
      trayChecker = new TrayChecker(this, gaming);
      itemBuilder.tray = this;
      
      subscription = timer.OnSecondPassed.Subscribe(Tick);
    }
    
    /// <summary>
    /// The next node is read before UpdateDescription is called, so the walk continues even if the
    /// current node is removed from the list during the call.
    /// </summary>
    private void Tick(Null @null) {
      var node = showedItems.First;
      var nextNode = node;
      while (nextNode != null) {
        node = nextNode;
        nextNode = node.Next;
        node.Value.UpdateDescription();
      }
    }

    private void PrepareItem(TrayItem item) {
      item.RectTransform.SetParent(rectTransform);
      // The slot is taken from Count before the item is added. With two items showing, the new one
      // goes to index 2.
      item.RectTransform.anchoredPosition = CalculatePositionForIndex(showedItems.Count);
      item.gameObject.SetActive(true);
      showedItems.AddLast(item);
      item.Show();
    }

    /// <summary>
    /// Removes every matching item, not just the first. index tracks each item's new slot and is
    /// stepped back after each removal, and every item after a removal slides into its new slot.
    /// For A, B, C with B matching, A stays at 0, B is hidden, and C moves from slot 2 to slot 1
    /// over 0.3 s.
    /// </summary>
    private void HideItem(Func<TrayItem, bool> itemChecker) {
      if (itemChecker == null) {
        return;
      }

      bool needResort = false;
      int index = -1;

      var node = showedItems.First;
      var nextNode = node;
      while (nextNode != null) {
        node = nextNode;
        nextNode = node.Next;
        index++;

        TrayItem item = node.Value;
        if (needResort) {
          // Cancels any slide still running on the item so that it cannot fight the new move.
          LeanTween.cancel(item.gameObject);
          LeanTween.moveAnchored(item.RectTransform, CalculatePositionForIndex(index), 0.3f)
              .setEaseInOutQuad();
        }
        
        if (!itemChecker(item)) {
          continue;
        }
        
        item.Hide();
        showedItems.Remove(node);
        needResort = true;
        index--;
      }
    }

    private Vector2 CalculatePositionForIndex(int index) {
      return itemPosition + itemOffset * index;
    }
    
    #endregion
  }
}
