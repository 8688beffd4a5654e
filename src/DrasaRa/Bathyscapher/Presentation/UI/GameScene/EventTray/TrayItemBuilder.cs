/*
 * Creates tray items from prefabs. TakeItem instantiates the first prefab whose Type matches,
 * hands it the tray and atlas that TrayController.Init assigned, and returns null when no prefab
 * matches. Every call creates a new instance, and the tray destroys it after it hides.
 */
using System.Collections.Generic;
using TorroLor.Resolutor;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.EventTray {
  public class TrayItemBuilder : MonoBehaviour {
    [SerializeField] private List<TrayItem> itemPrefabs = new List<TrayItem>();
    /// <summary>
    /// Set by TrayController.Init, so items taken before Init have a null tray.
    /// </summary>
    [System.NonSerialized] public TrayController tray;
    [System.NonSerialized] public Atlas atlas;

    public TrayItem TakeItem(ItemType type) {
      foreach (TrayItem item in itemPrefabs) {
        if (item.Type == type) {
          TrayItem item2 = Instantiate(item);
          item2.tray = tray;
          item2.atlas = atlas;
          return item2;
        }
      }

      return null;
    }
  }
}
