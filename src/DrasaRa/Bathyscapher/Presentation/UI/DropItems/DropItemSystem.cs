/*
 * Animates batches of drop icons (currencies, resources, flags, details) that burst out around a
 * world position on a UI canvas, drift down, then fly to a receiver. DropItem maps the world
 * position into this rect's local space and picks a receiver. It takes pooled views, limited by a
 * shared in-flight count, and AnimateViews runs three parallel LeanTween sequences per view for
 * movement, scale and alpha. At the end of the movement sequence the view returns to the pool and
 * the receiver is notified.
 */
using System;
using System.Collections.Generic;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.ViewModel;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems {
    public class DropItemSystem : MonoBehaviour {
        /// <summary>
        /// Limit on items in flight across all drops. With 12 in flight, a request for 5 gets
        /// Min(5, 15 - 12) = 3 views, and the rest are not shown.
        /// </summary>
        private const int maxItems = 15;
        /// <summary>
        /// Default stagger between items of one batch, used when the drop data's PauseBetweenItems
        /// is -1.
        /// </summary>
        private const float pauseBetweenItems = 0.1f;

        private const float appearTime = 0.3f;
        private const float halfAppearTime = appearTime / 2;
        private const float disappearTime = 0.6f;
        private const float halfDisappearTime = disappearTime / 2;
        private const float alphaDisappearTime = 0.03f;

        [Header("Sprites"), SerializeField]
        private string softCurrencySpriteName;

        [SerializeField]
        private string hardCurrencySpriteName;

        [SerializeField]
        private float separationRadius = 50.0f;

        [SerializeField]
        private float minPauseMoveSpeed = 10.0f;

        [SerializeField]
        private float maxPauseMoveSpeed = 15.0f;

        [SerializeField]
        private string recipeSpriteName;

        [SerializeField]
        private string backdropSpriteName;

        [SerializeField]
        private string flagSpriteName;

        [SerializeField]
        private float recipeAlpha = 0.3f;

        /// <summary>
        /// Number of views currently animating. It is raised per view in AnimateViews, lowered in
        /// ItemDelievered, and checked against maxItems in TakeItemsArray.
        /// </summary>
        private int amountItems = 0;
        private Atlas atlas = null;
        private Camera targetCamera = null;
        private RectTransform rectTransform = null;
        private ResourceIconContainer resourceIconContainer = null;

        /// <summary>
        /// Searched front to back by GetDropReceiver, so the most recently registered receiver for
        /// a drop type wins.
        /// </summary>
        private readonly LinkedList<DropItemReceiver> receivers = 
            new LinkedList<DropItemReceiver>();
        
        /// <summary>
        /// Views handed back after delivery, reused in FIFO order before any new GameObject is
        /// built.
        /// </summary>
        private readonly Queue<ItemView> itemsPool =
            new Queue<ItemView>();

        /// <summary>
        /// Every LTSeq started here that has not reached its last step; each sequence removes
        /// itself there.
        /// </summary>
        private readonly HashSet<LTSeq> runningSequences = new HashSet<LTSeq>();

        [Inject]
        private void Inject (ResourceIconContainer resourceIconContainer) {
            this.resourceIconContainer = resourceIconContainer;
        }

        /// <summary>
        /// Caches the canvas camera used for all screen and local conversions, this object's rect
        /// as the space the items live in, and the "game" atlas. DropItem does nothing while the
        /// atlas is null.
        /// </summary>
        private void Awake () {
            Canvas canvas = GetComponentInParent<Canvas>();
            targetCamera = canvas.worldCamera;
            rectTransform = GetComponent<RectTransform>();
            atlas = UICache.Instance.TakeAtlas("game");
        }
        
        private void OnDestroy () {
            // Resets a snapshot array rather than enumerating the set itself, then clears the set,
            // so no tracked sequence keeps running after this object is gone.
            LTSeq[] seqs = new LTSeq[runningSequences.Count];
            runningSequences.CopyTo(seqs);
            foreach (LTSeq seq in seqs) {
                seq.reset();
            }
            
            runningSequences.Clear();
        }

        /// <summary>
        /// A caller-supplied receiver overrides the lookup by drop type. If both are null, the
        /// items still animate, fly to the local origin and notify nobody.
        /// </summary>
        public void DropItem (DropItemData dropItem, DropItemReceiver receiver = null) {
            if (dropItem == null || atlas == null) {
                return;
            }
            
            Vector2 startPos = WorldToTargetLocalPoint(dropItem.GlobalPos, dropItem.TargetCamera);
            receiver = receiver ?? GetDropReceiver(dropItem.DropType);

            ItemView[] views = TakeItemsArray(dropItem);
            if (views == null) {
                return;   
            }

            AnimateViews(views, startPos, receiver, dropItem);
        }

        public void RegisterReceiver (DropItemReceiver receiver) {
            if (receiver == null) { return; }
            // Removing first keeps the list free of duplicates and moves a re-registered receiver
            // to the front.
            receivers.Remove(receiver);
            receivers.AddFirst(receiver);
        }

        public void UnregisterReceiver (DropItemReceiver receiver) {
            receivers.Remove(receiver);
        }

        private void AnimateViews (ItemView[] views, Vector2 startPos, DropItemReceiver receiver, DropItemData dropItem) {
            for (int i = 0; i < views.Length; i++) {
                amountItems++;
                
                ItemView itemView = views[i];
                
                // The item starts at the drop point with x and y scale zero (Vector3.forward is
                // 0,0,1), so it stays invisible until the scale sequence grows it.
                itemView.rectTransform.localPosition = startPos;
                itemView.rectTransform.localScale = Vector3.forward;

                // Pooled views keep the colors and overlays of their last use, so every case sets
                // them again. Recipes show a faded main image under the front overlay.
                if (dropItem.DropType == DropItemType.Detail) {
                    if (((DetailDropItemData)dropItem).isRecipe) {
                        itemView.mainImage.color = new Color(1.0f, 1.0f, 1.0f, recipeAlpha);
                        itemView.frontImage.gameObject.SetActive(true);
                    }
                    else {
                        itemView.mainImage.color = Color.white;
                        itemView.frontImage.gameObject.SetActive(false);
                    }
                }
                else {
                    itemView.mainImage.color = Color.white;
                }
                
                itemView.canvasGroup.alpha = 0.0f;
                // In the drop data, a separation radius of 0 and a pause of -1 mean this
                // component's defaults are used.
                float sepRadius = dropItem.SeparationRadius == 0.0f ? separationRadius : dropItem.SeparationRadius;
                
                Vector2 p0 = itemView.rectTransform.anchoredPosition + UnityEngine.Random.insideUnitCircle * sepRadius;
                float finalPause = dropItem.PauseBetweenItems == -1.0f ? pauseBetweenItems : dropItem.PauseBetweenItems;
                float pause = finalPause * i;
                float p2Time = 0.2f;
                // Since pause is finalPause * i, p2Pause comes out as 0.2 + finalPause * n for
                // every item. With n = 3 and a pause of 0.1, it is 0.5 s, so all items drift
                // equally long and leave for the receiver 0.1 s apart: item 0 at 0.8 s and item 2
                // at 1.0 s.
                float p2Pause = p2Time + finalPause * (views.Length - i) + pause;
                // Fall distance is p2Pause times a random speed. For example, 0.5 s at 10 to 15
                // gives 5 to 7.5 units.
                float p2 = p2Pause * UnityEngine.Random.Range(minPauseMoveSpeed, maxPauseMoveSpeed);
                
                LTSeq moveSeq = LeanTween.sequence(true);
                runningSequences.Add(moveSeq);
                moveSeq.append(pause);
                moveSeq.append(LeanTween.moveAnchored(itemView.rectTransform, p0, appearTime));
                moveSeq.append(LeanTween.moveAnchoredY(itemView.rectTransform, p0.y - p2, p2Pause));
                // The receiver position is read only when the fly starts, so a receiver that moved
                // meanwhile is still reached. The fly tween starts from a callback, and the next
                // wait of disappearTime lets it finish before delivery.
                moveSeq.append(() => {
                    if (itemView.gameObject == null) {
                        return;
                    }
                    
                    LeanTween.moveLocal(itemView.gameObject, CalculateReceiverPos(receiver), disappearTime).setEaseInExpo();
                });
                moveSeq.append(disappearTime);
                moveSeq.append(() => {
                    ItemDelievered(itemView, receiver);
                });
                moveSeq.append(() => {
                    RemoveSequence(moveSeq);    
                } );
                
                LTSeq scaleSeq = LeanTween.sequence(true);
                runningSequences.Add(scaleSeq);
                scaleSeq.append(pause);
                Vector3 scale = Vector3.one;
                if (dropItem is ResourceDropItemData){
                    // Resource drops grow to their own Scale in x and y instead of 1.
                    scale = new Vector3( (dropItem as ResourceDropItemData).Scale,(dropItem as ResourceDropItemData).Scale ,1);
                }
                scaleSeq.append(LeanTween.scale(itemView.rectTransform, scale, halfAppearTime));
                scaleSeq.append(
                    () => { 
                        RemoveSequence(scaleSeq); 
                    }
                );
                                
                LTSeq alphaSeq = LeanTween.sequence(true);
                runningSequences.Add(alphaSeq);
                alphaSeq.append(pause);
 
                if (dropItem.DropType != DropItemType.Detail) {
                    alphaSeq.append(LeanTween.alphaCanvas(itemView.canvasGroup, 1.0f, halfAppearTime));
                }
                else {
                    float show = ((DetailDropItemData)dropItem).isRecipe ? 0.7f : 1.0f;
                    alphaSeq.append(LeanTween.alphaCanvas(itemView.canvasGroup, show, halfAppearTime));
                }
                // The hold makes the alpha timeline match the movement: pause + 0.15 + (p2Pause +
                // 0.15 + 0.57) + 0.03 equals pause + 0.3 + p2Pause + 0.6. That is the landing
                // moment, so the 0.03 s fade ends with delivery.
                alphaSeq.append(p2Pause + halfAppearTime + (disappearTime - alphaDisappearTime));
                alphaSeq.append(LeanTween.alphaCanvas(itemView.canvasGroup, 0.0f, alphaDisappearTime));
                alphaSeq.append(() => {
                    RemoveSequence(alphaSeq);
                });
            }
        }

        private void RemoveSequence (LTSeq seq) {
            runningSequences.Remove(seq);
        }

        private void ItemDelievered (ItemView itemView, DropItemReceiver receiver) {
            // The slot is released before the GameObject check, so it is freed even when the
            // view's object is gone.
            amountItems --;
            itemsPool.Enqueue(itemView);
            if (itemView.gameObject == null)
            {
                return;
            }
            itemView.gameObject.SetActive(false);

            if (receiver != null) {
                receiver.ItemDelievered();
            }
        }

        private DropItemReceiver GetDropReceiver (DropItemType type) {
            foreach (DropItemReceiver receiver in receivers) {
                if (receiver.DropType != type) {
                    continue;
                }
                
                return receiver;
            }

            return null;
        }

        /// <summary>
        /// Receivers give either a screen point or a world point. World points go through the
        /// canvas camera first, and both end in this rect's local space. A null receiver gives the
        /// local origin.
        /// </summary>
        private Vector2 CalculateReceiverPos (DropItemReceiver receiver) {
            if (receiver == null) {
                return Vector2.zero;
            }
            
            Vector2 pos = receiver.DropPosition;

            if (!receiver.DropPositionIsScreenPoint) {
                pos = WorldToScreenPoint(pos, targetCamera);
            }

            return ScreenToLocalPoint(pos);
        }

        private Vector2 WorldToTargetLocalPoint (Vector3 globalPos, Camera camera) {
            Vector2 local = WorldToScreenPoint(globalPos, camera);
            return ScreenToLocalPoint(local);
        }

        /// <summary>
        /// A null camera falls back to the canvas camera, so drop data without its own camera uses
        /// the UI camera.
        /// </summary>
        private Vector2 WorldToScreenPoint (Vector2 pos, Camera camera) {
            if (camera == null) {
                camera = targetCamera;
            }

            return RectTransformUtility.WorldToScreenPoint(camera, pos);
        }

        private Vector2 ScreenToLocalPoint (Vector2 pos) {
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pos, targetCamera, out local);
            return local;
        }

        private ItemView[] TakeItemsArray (DropItemData itemData) {
            // A non-positive RandomItemsCount or a full limit yields null, and no view is taken.
            int amount = Mathf.Min(itemData.RandomItemsCount, maxItems - amountItems);
            if (amount <= 0) {
                return null;
            }

            ItemView[] views = new ItemView[amount];
            for (int i = 0; i < amount; i++) {
                views[i] = TakeItem(itemData);
            }

            return views;
        }

        /// <summary>
        /// A new view is built only when the pool is empty. Either way, sprites, overlays and size
        /// are set again for this drop.
        /// </summary>
        private ItemView TakeItem (DropItemData itemData) {
            ItemView item;
            
            if (itemsPool.Count == 0) {
                item = GenerateNewItem(itemData);
            }
            else {
                item = itemsPool.Dequeue();
            }

            item.gameObject.SetActive(true);
            
            Sprite sprite = TakeSprite(itemData);
            item.mainImage.sprite = sprite;
            
            if (itemData.DropType == DropItemType.Detail) {
                // For details, the root image shows the backdrop, the main image the detail's own
                // sprite, and the front the recipe overlay. The variable sprite now holds the
                // backdrop, so the size set below follows the backdrop.
                sprite = atlas[backdropSpriteName];
                item.backImage.sprite = sprite;
                item.mainImage.sprite = ((DetailDropItemData)itemData).sprite;
                item.frontImage.sprite = atlas[recipeSpriteName];
                
                if (!((DetailDropItemData)itemData).isRecipe) {
                    item.frontImage.enabled = false;
                }

                item.backImage.SetNativeSize();
                item.frontImage.SetNativeSize();
            }

            // Back and front overlays show only for details, so pooled views reused for other
            // types hide them.
            item.backImage.enabled = itemData.DropType == DropItemType.Detail;
            item.frontImage.enabled = itemData.DropType == DropItemType.Detail;
            item.mainImage.SetNativeSize();
            if (sprite != null) {
                // Size is the sprite's pixel size over pixelsPerUnit. For example, a 128 by 64
                // pixel sprite at 100 pixels per unit gives 1.28 by 0.64.
                item.rectTransform.sizeDelta = new Vector2(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit);
            }

            return item;
        }

        /// <summary>
        /// Builds an item under this rect. The root carries an Image, later used as backImage, and
        /// the CanvasGroup that fades the whole item. Main and Front are child images, and Front is
        /// parented second so it draws above Main.
        /// </summary>
        private ItemView GenerateNewItem (DropItemData itemData) {
            GameObject gameObject = new GameObject("Item");
            RectTransform itemTransform = gameObject.AddComponent<RectTransform>();
            itemTransform.SetParent(rectTransform);
            itemTransform.localScale = Vector3.one;
            Image itemImage = gameObject.AddComponent<Image>();
            CanvasGroup canvasGroup = gameObject.AddComponent<CanvasGroup>();
            
            GameObject mainImageGO = new GameObject("Main");
            RectTransform mainImageTransform = mainImageGO.AddComponent<RectTransform>();
            Image mainImage = mainImageGO.AddComponent<Image>();
            
            GameObject frontImageGO = new GameObject("Front");
            RectTransform frontImageTransform = frontImageGO.AddComponent<RectTransform>();
            Image frontImage = frontImageGO.AddComponent<Image>();

            mainImageTransform.SetParent(itemTransform);
            frontImageTransform.SetParent(itemTransform);

            return new ItemView(gameObject, itemTransform, mainImage, itemImage, frontImage, canvasGroup);
        }

        /// <summary>
        /// Currencies and flags come from the atlas by configured name. Resources take a random UI
        /// sprite from the icon container, or null if the id has no icons. Other types return null.
        /// </summary>
        private Sprite TakeSprite (DropItemData itemData) {
            if (atlas == null) {
                return null;
            }
            
            switch (itemData.DropType) {
                case DropItemType.SoftCurrency:
                    return atlas[softCurrencySpriteName];
                case DropItemType.HardCurrency:
                    return atlas[hardCurrencySpriteName];
                case DropItemType.Resource:
                    if (resourceIconContainer.TryGetResourceIcons(
                        ((ResourceDropItemData)itemData).resorceId,
                        out ResourceIconContainer.ResourceIcons icons)) {
                        return icons.GetRandomInUiSprite();
                    }
                    break;
                case DropItemType.Flag:
                    return atlas[flagSpriteName];
            }

            return null;
        }
        
        /// <summary>
        /// Holds the components of one pooled item. The constructor takes the images in main, back,
        /// front order.
        /// </summary>
        private class ItemView {
            public readonly GameObject gameObject;
            public readonly RectTransform rectTransform;
            public readonly Image frontImage;
            public readonly Image mainImage;
            public readonly Image backImage;
            public readonly CanvasGroup canvasGroup;

            public ItemView (GameObject gameObject, RectTransform rectTransform, Image mainImage, Image backImage, Image frontImage, CanvasGroup canvasGroup) {
                this.gameObject = gameObject;
                this.rectTransform = rectTransform;
                this.mainImage = mainImage;
                this.backImage = backImage;
                this.frontImage = frontImage;
                this.canvasGroup = canvasGroup;
            }
        }
    }
}
