/*
 * Caches the Image, Rigidbody2D and RectTransform of a falling storage resource icon in Awake and
 * exposes them with the resource id, so its members work only after Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI {
    public class StorageResourceBehaviour : MonoBehaviour {

        public Rigidbody2D Body { get; private set; }

        public RectTransform RectTransform => rectTransform;
        public Sprite Icon {
            get => image.sprite;
            set => image.sprite = value;
        }
        public int ResourceId { get; set; }

        private Image image;
        private RectTransform rectTransform;

        private void Awake() {
            image = GetComponent<Image>();
            Body = GetComponent<Rigidbody2D>();
            rectTransform = (RectTransform) transform;
        }
    }
}
